/*
 * A piercing star shot that, like the comet, moves itself each tick along the launch heading from
 * CompDanmakuSource. It starts at the source root cell and speeds up from 0.4 to a cap of 0.8
 * cells per tick. It is destroyed once more than 48 cells from the root or off the map. Each pawn
 * it passes, other than the shooter, takes 40 damage once, tracked in hitpawns. The first
 * impassable building it meets takes 120 and removes the shot. The shooter's Shooting skill sets a
 * random deviation angle, which only feeds the damage angle.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace GunMarisa
{
    [StaticConstructorOnStartup]
    public class DanmakuMeteor : ThingWithComps
    {
        #region Private Fields

        private Vector3 unsetPosition;
        private static Material material = MaterialPool.MatFrom("Weapons/Bullet/Bullet_MagicBlast3", ShaderDatabase.Transparent, MapMaterialRenderQueues.Tornado);
        private Vector3 lastPosition;
        private IntVec3 lastIntPosition;

        private float real;
        private Vector2 realPosition;
        private Vector2 core;
        private Vector2 root;
        float fixedRadius;
        /// <summary>
        /// Largest deviation in degrees: 12 minus three times the square root of Shooting skill,
        /// floored at 0.
        /// </summary>
        public int Deviation;

        float angle;
        float angle2;
        /// <summary>
        /// Grows by 0.05 each tick and is added to real, so the acceleration itself rises.
        /// </summary>
        float speedExtra = 0;
        private float direction;
        private Sustainer sustainer;
        private float rotationAngle = 0;
        private int tick = 0;
        #endregion Private Fields

        #region Public Properties

        public override Vector2 DrawSize => new Vector2(100, 100);


        #endregion Public Properties

        #region Public Methods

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
            Scribe_Collections.Look(ref hitpawns, "hitpawns", LookMode.Reference);
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            if (!respawningAfterLoad)
            {
                root = this.TryGetComp<CompDanmakuSource>().root.ToVector2();
                // Moves the meteor onto the root cell, so flight begins at the source cell
                // wherever it was spawned.
                base.Position = this.TryGetComp<CompDanmakuSource>().root;
                core = this.TryGetComp<CompDanmakuSource>().core.ToVector2();
                Vector3 spawnCenter = base.Position.ToVector3Shifted();
                realPosition = new Vector2(spawnCenter.x, spawnCenter.z);
                // Starting step length; Tick raises it up to 0.8.
                real = 0.4f;
                direction = realPosition.AngleTo(root) + 90;
                fixedRadius = Vector2.Distance(realPosition, root);
                // Needs the comp's pawn to have skills. Skill 9 gives 12 - 9 = 3, skill 16 gives
                // 12 - 12 = 0, and skill 20 gives 12 - 13 = -1, which is clamped to 0 below.
                Deviation = 12 - (int)(3 * Math.Sqrt(this.TryGetComp<CompDanmakuSource>().pawn.skills.GetSkill(SkillDefOf.Shooting).GetLevel(true)));
                if (Deviation < 0)
                {
                    Deviation = 0;
                }
                // The shooter starts in the list, so it already counts as hit.
                this.hitpawns = new List<Pawn>
                {
                this.TryGetComp<CompDanmakuSource>().pawn
                };

                // The integer overload gives a whole number from -Deviation to Deviation - 1, or 0
                // when Deviation is 0. Tick does not add it to the heading; it only goes into
                // DamageInfo.
                angle = UnityEngine.Random.Range(-Deviation, Deviation);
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
                fixedRadius = Vector2.Distance(realPosition, root);
                lastPosition = new Vector3(realPosition.x, 0, realPosition.y);
                tick++;
                // From 0.4 the step grows to 0.45, 0.55 and 0.70, then 0.90 is capped to 0.8, so
                // full speed is reached on the fourth tick and held.
                speedExtra += 0.05f;
                real += speedExtra;
                if (real > 0.8)
                {
                    real = 0.8f;
                }
                rotationAngle += 45;
                // The heading is angle2 alone, in degrees, with cos feeding x and sin feeding z.
                realPosition +=new Vector2(Mathf.Cos(angle2 * Mathf.PI / 180) * real, Mathf.Sin(angle2 * Mathf.PI / 180) * real);
                
                IntVec3 intPosition = new Vector3(realPosition.x, 0, realPosition.y).ToIntVec3();

                // Uses the pre-move distance from the root; at full speed, 48 cells take about 60
                // ticks.
                if (fixedRadius > 48)
                {
                    Destroy();
                }
                else if (intPosition.InBounds(Map))
                {
                    Position = intPosition;
                    if (lastPosition != unsetPosition)
                    {


                        SpawnTrailMote();
                        FleckMaker.ConnectingLine(new Vector3(realPosition.x, 0, realPosition.y), lastPosition, FleckDefOf.MRS_Tail, Map, 0.3f);
                        Position = intPosition;
                        DamageCloseThings();
                    }
                }
                else
                {
                    Destroy();
                }

            }
        }
        /// <summary>
        /// Same trail as the comet's, but sparks scale up to 0.8.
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
            int index = UnityEngine.Random.Range(0, 3);
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(cometSprites[index]);
            mote.Scale = UnityEngine.Random.Range(0f, 0.8f);
            mote.rotationRate = 45f;
            mote.exactPosition = moteDrawPos;
            mote.SetVelocity(0, 0);
            GenSpawn.Spawn(mote, Position, Map);


        }

        /// <summary>
        /// Same spinning plane as the comet, drawn at height 14 and turned 45 degrees per tick.
        /// </summary>
        protected override void DrawAt(Vector3 drawLoc, bool flip = false)
        {
            Matrix4x4 matrix = default(Matrix4x4);
            Quaternion quat = Quaternion.Euler(0f, rotationAngle, 0f);
            matrix.SetTRS(new Vector3(realPosition.x, 14, realPosition.y), quat, Vector3.one);

            Graphics.DrawMesh(MeshPool.GridPlane(new Vector2(2, 2)), matrix, material, 5);
        }



        /// <summary>
        /// Pawns this shot has already damaged, starting with the shooter; each pawn is hurt at
        /// most once per flight.
        /// </summary>
        private List<Pawn> hitpawns;

        /// <summary>
        /// 每帧对格子内所有非同源使用者施加伤害，但是有重复扫描率问题。
        /// </summary>
        void DamageCloseThings()
		{
			// Skipped on the first call, while lastIntPosition still equals the default cell
			// (0,0,0) that unsetPosition rounds to.
			if (this.lastIntPosition != this.unsetPosition.ToIntVec3())
			{
				// The current cell is scanned first, so a wall here ends the shot before the cells
				// crossed since the last tick are checked.
				foreach (Thing thing in this.Position.GetThingList(this.Map).ToList())
				{
					if (thing is Pawn)
					{
						if (thing != this.TryGetComp<CompDanmakuSource>().pawn && hitpawns.Contains(thing) == false)
						{
							// Pierces: the pawn is damaged and recorded, and the scan goes on.
							thing.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 40f, 0f, this.angle, this));
							this.hitpawns.Add(thing as Pawn);
						}
					}
					else if (thing is Building)
					{
						if (thing.def.passability == Traversability.Impassable)
						{
							// A wall takes 120, three times a pawn hit, and the shot is removed in
							// Vanish mode.
							thing.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 120f, 0f, this.angle, this));
							this.Destroy(DestroyMode.Vanish);
							return;
						}
					}
				}
				if (lastIntPosition != Position)
				{
					if (lastIntPosition != unsetPosition.ToIntVec3())
					{
						// Sweeps each cell on the Bresenham line from the last cell to this one by
						// the same rules, so a fast step cannot jump past a target; hitpawns keeps
						// a pawn already hit, here or on earlier ticks, from being hurt twice.
						foreach (IntVec3 cell in GenSight.BresenhamCellsBetween(lastIntPosition.x, lastIntPosition.z, Position.x, Position.z))
						{
							foreach (Thing thing in cell.GetThingList(Map).ToList())
							{
								if (thing is Pawn)
								{
									if (thing != this.TryGetComp<CompDanmakuSource>().pawn && hitpawns.Contains(thing) == false)
									{
										thing.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 40f, 0f, this.angle, this));
										this.hitpawns.Add(thing as Pawn);
									}
								}
								else if (thing is Building)
								{
									if (thing.def.passability == Traversability.Impassable)
									{
										thing.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 120f, 0f, this.angle, this));
										this.Destroy(DestroyMode.Vanish);
										return;
									}
								}
							}
						}


					}
				}
             }
            // Start of the next tick's sweep.
            lastIntPosition = Position;


        }
        #endregion Public Methods
    }
}
