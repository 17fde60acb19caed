/*
 * Moves a projectile thing in a straight line away from its launch cell, spins its drawn sprite,
 * leaves star motes and a tail line behind it, and damages the first pawn other than the launcher,
 * or the first impassable building, that it crosses. SpawnSetup reads the launch data once from
 * the thing's CompDanmakuSource. Each Tick then advances a float position by a fixed step,
 * destroys the thing once it is more than 10 cells out or off the map, and calls DamageCloseThings
 * to check the cells it passed. The grid Position follows the float realPosition by rounding, and
 * DrawAt renders from the float value.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using static UnityEngine.Random;
using Verse.Sound;

namespace GunMarisa;
public class DanmakuComet_b : ThingWithComps
{
    private Vector3 unsetPosition;
    /// <summary>
    /// Float position at the start of the current tick, before the step; it is the far end of the
    /// tail line.
    /// </summary>
    private Vector3 lastPosition;
    /// <summary>
    /// Grid cell at the end of the previous DamageCloseThings call, where the next cell sweep
    /// starts.
    /// </summary>
    private IntVec3 lastIntPosition;
    private float real;
    /// <summary>
    /// Exact map position as (x, z).
    /// </summary>
    private Vector2 realPosition;
    private Vector2 core;
    /// <summary>
    /// Launch cell; the distance from it decides when the comet expires.
    /// </summary>
    private Vector2 root;
    private float fixedRadius;
    /// <summary>
    /// Random heading offset. Range(-30, 30) takes integer arguments, so the upper bound is
    /// excluded and the value is a whole number of degrees from -30 to 29.
    /// </summary>
    private float angle;
    /// <summary>
    /// Base heading in degrees, set by the verb; it is added to angle to give the travel direction.
    /// </summary>
    private float angle2;
    private float direction;

    /// <summary>
    /// Spin of the drawn sprite. It grows by 20 degrees per tick, so one full turn takes 18 ticks.
    /// </summary>
    private float rotationAngle = 0f;
    
    // 计数器
    private int tick = 0;
    // 预制体
    private static Material material = MaterialPool.MatFrom("Weapons/Bullet/Bullet_MagicBlast", ShaderDatabase.Transparent, MapMaterialRenderQueues.Tornado);
    public override Vector2 DrawSize => new Vector2(100, 100);
    /// <summary>
    /// Saves the float position, the root and core cells, the radius, the base heading and the
    /// heading offset so a reloaded comet resumes from them.
    /// </summary>
    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref realPosition, "realPosition", default(Vector2));
        Scribe_Values.Look(ref root, "root", default(Vector2));
        Scribe_Values.Look(ref core, "core", default(Vector2));
        Scribe_Values.Look(ref direction, "direction", 0f);
        Scribe_Values.Look(ref fixedRadius, "fixedRadius", 0f);
        Scribe_Values.Look(ref angle2, "angle2", 0f);
        Scribe_Values.Look(ref angle, "angle", 0f);
    }
    public override void SpawnSetup(Map map, bool respawningAfterLoad)
    {
        base.SpawnSetup(map, respawningAfterLoad);
        // On reload the saved values stand; running the setup again would reroll the random
        // offset.
        if (respawningAfterLoad) return;
        // 确定初始先决条件
        // 确定生成点和中心点，确定轨迹种类，初始角度，轨迹范围，轨迹速度
        root = this.TryGetComp<CompDanmakuSource>().root.ToVector2();
        core = this.TryGetComp<CompDanmakuSource>().core.ToVector2();
        Vector3 spawnCenter = this.Position.ToVector3Shifted();
        // Starts from the centre of the spawn cell. The verb spawns the thing on the root cell, so
        // the start is about 0.7 cells from root.
        realPosition = new Vector2(spawnCenter.x, spawnCenter.z);
        real = Range(0.5f, 0.8f);
        direction = Vector2Utility.AngleTo(realPosition, root) + 90;
        fixedRadius = Vector2.Distance(realPosition, root);
        angle = Range(-30, 30);
        angle2 = this.TryGetComp<CompDanmakuSource>().angle;

    }

    private Sustainer sustainer;

    protected override void Tick()
    {
        if (!Spawned)
        {
            return;
        }

        sustainer?.Maintain();
        // Keep the pre-step position for the tail line drawn after the move.
        lastPosition = new Vector3(realPosition.x, 0f, realPosition.y);
        // Emit a star mote on ticks 0, 5, 10 and so on.
        if (tick % 5 == 0)
        {
            if (lastPosition != unsetPosition)
            {
                SpawnTrailMote();
            }
        }
        tick++;
        rotationAngle += 20f;
        // The distance is measured before this tick's step. At 0.15 cells per tick, a straight
        // 10-cell run takes about 67 ticks.
        fixedRadius = Vector2.Distance(realPosition, root);
        // Step 0.15 cells along angle + angle2 degrees. For example, a heading of 90 gives (cos
        // 90, sin 90) * 0.15 = (0, 0.15), a move along z.
        realPosition += new Vector2(Mathf.Cos((angle + angle2) * Mathf.PI / 180) * 0.15f, Mathf.Sin((angle + angle2) * Mathf.PI / 180) * 0.15f);
        IntVec3 intPosition = new Vector3(realPosition.x, 0f, realPosition.y).ToIntVec3();
        if (fixedRadius > 10f)
        {
            this.Destroy(DestroyMode.Vanish);
            return;
        }

        // Leaving the map destroys the comet before Position is set to an out-of-bounds cell.
        if (intPosition.InBounds(base.Map))
        {
            base.Position = intPosition;
            if (lastPosition != unsetPosition)
            {
                // Tail line covering the 0.15-cell segment travelled this tick.
                FleckMaker.ConnectingLine(new Vector3(realPosition.x, 0f, realPosition.y), lastPosition, FleckDefOf.MRS_Tail, base.Map, .3f);
                base.Position = intPosition;
                DamageCloseThings();           
            }
        }
        else
        {
            this.Destroy(DestroyMode.Vanish);
        }
    }
    /// <summary>
    /// Drops one stationary star mote within one cell of the comet on x and z. It uses one of three
    /// sprites and a random scale up to 0.3.
    /// </summary>
    private void SpawnTrailMote()
    {
        // 创建彗星纹理列表
        var cometSprites = new List<ThingDef>()
        {
            ThingDefOf.Mote_StarTail, ThingDefOf.Mote_StarTaila, ThingDefOf.Mote_StarTailb
        };

        // 根据当前位置动态调整坐标（例如树冰彗星的随机偏移）
        Vector3 moteDrawPos = this.DrawPos;
        moteDrawPos.y = AltitudeLayer.Projectile.AltitudeFor();
        moteDrawPos.x = UnityEngine.Random.Range(moteDrawPos.x - 1, moteDrawPos.x + 1);
        moteDrawPos.z = UnityEngine.Random.Range(moteDrawPos.z - 1, moteDrawPos.z + 1);
        // The integer Range excludes the upper bound, so index is 0, 1 or 2.
        int index = UnityEngine.Random.Range(0, 3);
        // 创建并生成光效
        var mote = (MoteThrown)ThingMaker.MakeThing(cometSprites[index]);
        mote.Scale = UnityEngine.Random.Range(0f, 0.3f);
        mote.rotationRate = 45f;
        mote.exactPosition = moteDrawPos;
        mote.SetVelocity(0f, 0f);
        GenSpawn.Spawn(mote, this.Position, this.Map);
    }
    /// <summary>
    /// Ignores drawLoc and draws a 1x1 plane at realPosition, turned by rotationAngle about the
    /// vertical axis. The sprite therefore glides smoothly while Position jumps from cell to cell.
    /// </summary>
    protected override void DrawAt(Vector3 drawLoc, bool flip = false)
    { 
        Matrix4x4 matrix;
        Quaternion quaternion = Quaternion.Euler(0f, this.rotationAngle, 0f);
        matrix = default;
        matrix.SetTRS(new Vector3(this.realPosition.x, 15f, this.realPosition.y), quaternion, Vector3.one);
        Graphics.DrawMesh(MeshPool.GridPlane(new Vector2(1f, 1f)), matrix, DanmakuComet_b.material, 5);
    }
    /// <summary>
    /// The first pawn other than the launcher, or the first impassable building, takes 11
    /// MagicalR360 damage, and the comet is destroyed.
    /// </summary>
    private void DamageCloseThings()
    {
        Pawn fpawn = base.Position.GetFirstPawn(base.Map);
        Building fbuilding = base.Position.GetFirstBuilding(base.Map);
        if (lastIntPosition != unsetPosition.ToIntVec3())
        {
            // When the cell has changed, walk the line of cells from the previous cell to the
            // current one so no crossed cell goes unchecked. The walk stops at the first hit.
            if (lastIntPosition != Position)
            {
                foreach (IntVec3 intVec3 in GenSight.BresenhamCellsBetween(lastIntPosition.x, lastIntPosition.z, base.Position.x, base.Position.z))
                {
                    fpawn = intVec3.GetFirstPawn(base.Map);
                    fbuilding = intVec3.GetFirstBuilding(base.Map);
                    if (fpawn != null && fpawn != this.TryGetComp<CompDanmakuSource>().pawn)
                    {
                        fpawn.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 11, 0, angle, this));
                        this.Destroy(DestroyMode.Vanish);
                        break;
                    }
                    else if (fbuilding != null && fbuilding.def.passability == Traversability.Impassable)
                    {
                        fbuilding.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 11, 0, angle, this));
                        this.Destroy(DestroyMode.Vanish);
                        break;
                    }
                }
                // A hit during the sweep has already destroyed the comet; returning here keeps it
                // from damaging a second target.
                if (Destroyed)
                {
                    return;
                }
            }
            // Without a sweep, these hold the current cell's occupants; after a full sweep, they
            // hold those of the last cell walked.
            if (fpawn != null && fpawn != this.TryGetComp<CompDanmakuSource>().pawn)
            {
                fpawn.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 11, 0, angle, this));
                this.Destroy(DestroyMode.Vanish);
            }
            else if (fbuilding != null && fbuilding.def.passability == Traversability.Impassable)
            {
                fbuilding.TakeDamage(new DamageInfo(DamageDefOf.MagicalR360, 11, 0, angle, this));
                this.Destroy(DestroyMode.Vanish);
            }
        }
        // The next sweep starts from this cell.
        lastIntPosition = base.Position;
    }
}
