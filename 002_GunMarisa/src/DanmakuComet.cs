/*
 * A splitting star shot that moves itself each tick instead of using the game's projectile code.
 * SpawnSetup reads the start cell, heading and shooter from CompDanmakuSource. Tick then steps the
 * exact position along the heading plus a small random offset, moves the thing's cell to follow,
 * leaves trail motes and a fleck line, and calls DamageCloseThings. Once the pre-move distance
 * from the start cell passes 13, it spawns six TH_Comet_b fragments in its cell with headings
 * spread around its own and destroys itself. It also disappears on leaving the map or on hitting
 * the first pawn other than its shooter or an impassable building.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace GunMarisa
{
    [StaticConstructorOnStartup]
    public class DanmakuComet: ThingWithComps
    {
        #region Private Fields

        /// <summary>
        /// Never assigned, so it stays Vector3.zero; its cell (0,0,0) equals the
        /// default lastIntPosition, which the first damage check relies on.
        /// </summary>
        private Vector3 unsetPosition;
        private static Material material = MaterialPool.MatFrom("Weapons/Bullet/Bullet_MagicBlast", ShaderDatabase.Transparent, MapMaterialRenderQueues.Tornado);
        private Vector3 lastPosition;
        private IntVec3 lastIntPosition;

        /// <summary>
        /// Distance moved per tick, chosen once between 0.5 and 0.8 cells.
        /// </summary>
        private float real;
        /// <summary>
        /// Exact position on the map plane, with y holding the map z; drawing, trails and the cell
        /// all follow it.
        /// </summary>
        private Vector2 realPosition;
        private Vector2 core;
        private Vector2 root;
        float fixedRadius;

        /// <summary>
        /// angle is a random whole-degree offset and angle2 the launch heading from the source
        /// comp; the shot moves along their sum.
        /// </summary>
        float angle;
        float angle2;

        private float direction;
        private Sustainer sustainer;
        private float rotationAngle = 0;
        private int tick = 0;
        #endregion Private Fields

        #region Public Properties

        public override Vector2 DrawSize => new Vector2(100, 100);


        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Saves the exact position, source points, step length and both angles; on reload
        /// SpawnSetup skips its setup, so these saved values are what the shot resumes with.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref realPosition, "realPosition");
            Scribe_Values.Look(ref root, "root");
            Scribe_Values.Look(ref core, "core");
            Scribe_Values.Look(ref direction, "direction");
            Scribe_Values.Look(ref fixedRadius, "fixedRadius");
            Scribe_Values.Look(ref angle2, "angle2");
            Scribe_Values.Look(ref angle, "angle");
            Scribe_Values.Look(ref real, "real");
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            if (!respawningAfterLoad)
            {
                root = this.TryGetComp<CompDanmakuSource>().root.ToVector2();
                core = this.TryGetComp<CompDanmakuSource>().core.ToVector2();
                Vector3 spawnCenter = base.Position.ToVector3Shifted();

                realPosition = new Vector2(spawnCenter.x, spawnCenter.z);
                real = UnityEngine.Random.Range(0.5f, 0.8f);
                direction = realPosition.AngleTo(root) + 90;
                fixedRadius = Vector2.Distance(realPosition, root);
                // The integer overload gives a whole number from -15 to 14 degrees.
                angle = UnityEngine.Random.Range(-15, 15);
                angle2 = this.TryGetComp<CompDanmakuSource>().angle;

            }
        }

        protected override void Tick()
        {
            if (!Spawned)
            {
            }
            else
            {
                sustainer?.Maintain();
                lastPosition = new Vector3(realPosition.x, 0, realPosition.y);
                tick++;
                rotationAngle += 30;
                // Measured before this tick's move, so the split test below lags one step behind
                // the position.
                fixedRadius = Vector2.Distance(realPosition, root);
                // For real 0.6 and a summed heading of 90 the step is (0, 0.6), so 13 cells from
                // the root are passed after about 22 ticks.
                realPosition += new Vector2(Mathf.Cos(((angle2 + angle) * Mathf.PI) / 180) * real, Mathf.Sin(((angle2 + angle) * Mathf.PI) / 180) * real);

                IntVec3 intPosition = new Vector3(realPosition.x, 0, realPosition.y).ToIntVec3();

                if (fixedRadius > 13)
                {

                    // Fragments start in the comet's current cell with that cell as their root, so
                    // their own distances count from the split point; each gets this comet's
                    // shooter.
                    for (int i = 0; i < 6; i++)
                    {
                        Thing thing = ThingMaker.MakeThing(ThingDefOf.TH_Comet_b);
                        thing.TryGetComp<CompDanmakuSource>().core = Position;
                        thing.TryGetComp<CompDanmakuSource>().root = Position;
                        // Picks a heading within 15 degrees either side of the comet's own.
                        thing.TryGetComp<CompDanmakuSource>().angle = UnityEngine.Random.Range(angle2 + angle + 15, angle2 + angle - 15);
                        thing.TryGetComp<CompDanmakuSource>().pawn = this.TryGetComp<CompDanmakuSource>().pawn;

                        GenSpawn.Spawn(thing, Position, Map);
                    }

                    Destroy();

                }
                else if (intPosition.InBounds(Map))
                {
                    // The cell follows the exact position so map queries and DamageCloseThings see
                    // where the shot is now.
                    Position = intPosition;
                    if (lastPosition != unsetPosition)
                    {


                        SpawnTrailMote();
                        // Draws the tail from the new point back to the previous one.
                        FleckMaker.ConnectingLine(new Vector3(realPosition.x, 0, realPosition.y), lastPosition, FleckDefOf.MRS_Tail, Map, 0.3f);
                        Position = intPosition;
                        DamageCloseThings();
                    }
                }
                else
                {
                    // Leaving the map bounds ends the shot.
                    Destroy();
                }

            }
        }
        /// <summary>
        /// Spawns one spark drawn at random from the three trail defs, jittered up to one cell in x
        /// and z around the draw position at overhead altitude, scaled 0 to 0.4 and spinning in
        /// place with no velocity.
        /// </summary>
        void SpawnTrailMote()
        {
            List<ThingDef> cometSprites = new List<ThingDef>
                {
                    ThingDefOf.Mote_StarTail,
                    ThingDefOf.Mote_StarTaila,
                    ThingDefOf.Mote_StarTailb

                };

            Vector3 moteDrawPos = base.DrawPos;
            moteDrawPos.y = AltitudeLayer.MoteOverhead.AltitudeFor();

            moteDrawPos.x = UnityEngine.Random.Range(moteDrawPos.x - 1f, moteDrawPos.x + 1f);
            moteDrawPos.z = UnityEngine.Random.Range(moteDrawPos.z - 1f, moteDrawPos.z + 1f);
            // The integer overload excludes 3, so the index is 0, 1 or 2.
            int index = UnityEngine.Random.Range(0, 3);
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(cometSprites[index]);
            mote.Scale = UnityEngine.Random.Range(0f, 0.4f);
            mote.rotationRate = 45f;
            mote.exactPosition = moteDrawPos;
            mote.SetVelocity(0, 0);
            GenSpawn.Spawn(mote, Position, Map);


        }

        /// <summary>
        /// Ignores drawLoc and draws a 2x2 plane at the exact position, turned by rotationAngle so
        /// the 30-degree step per tick makes it spin.
        /// </summary>
        protected override void DrawAt(Vector3 drawLoc, bool flip = false)
        {
            Matrix4x4 matrix = default(Matrix4x4);
            Quaternion quat = Quaternion.Euler(0f, rotationAngle, 0f);
            matrix.SetTRS(new Vector3(realPosition.x, 15, realPosition.y), quat, Vector3.one);

            Graphics.DrawMesh(MeshPool.GridPlane(new Vector2(2, 2)), matrix, material, 5);
        }

        /// <summary>
        /// 每帧对路径上第一个非同源单位或不可通行建筑施加伤害，并销毁自身。
        /// </summary>
        void DamageCloseThings()
		{


            // These start as the current cell's occupants; if the sweep below runs they are
            // overwritten cell by cell and end with the last cell walked.
            Pawn pawn = Position.GetFirstPawn(Map);
            Building building = Position.GetFirstBuilding(Map);
            // Skipped while lastIntPosition is still the default cell (0,0,0), as on the first
            // call, so no sweep runs from the map corner.
            if (lastIntPosition != unsetPosition.ToIntVec3())
            {


                if (lastIntPosition != Position)
                {
                    // Walks the Bresenham line from the last cell to this one so a fast step
                    // cannot skip a target; in each cell a pawn is checked before a building.
                    foreach (IntVec3 cell in GenSight.BresenhamCellsBetween(lastIntPosition.x, lastIntPosition.z, Position.x, Position.z))
                    {
                        pawn = cell.GetFirstPawn(Map);
                        building = cell.GetFirstBuilding(Map);
                        if (pawn != null && pawn != this.TryGetComp<CompDanmakuSource>().pawn)
                        {


                            pawn.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 35f, 0f, angle, this));
							Destroy();
							return;
                        }
                        if (building != null && building.def.passability == Traversability.Impassable)
                        {
                            building.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 35f, 0f, angle, this));
							Destroy();
							return;
						}
                    }

                }
				// Destroy here has no return, so lastIntPosition below is still updated.
				if (pawn != null && pawn != this.TryGetComp<CompDanmakuSource>().pawn)
				{


					pawn.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 35f, 0f, angle, this));
					Destroy();
				}
				else if (building != null && building.def.passability == Traversability.Impassable)
				{
					building.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 35f, 0f, angle, this));
					Destroy();
				}
			}
            // Start of the next tick's sweep.
            lastIntPosition = Position;
        }
        #endregion Public Methods
    }
}
