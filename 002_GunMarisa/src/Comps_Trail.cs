/*
 * Leaves a trail behind a moving thing. Every spawnIntervalTicks ticks it drops a randomly placed
 * star mote near the parent and draws a tail line from the parent's draw position back to where it
 * was at the previous spawn. lastPosition starts at the spawn draw position and is refreshed after
 * each spawn.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace GunMarisa;
// 粒子特效组件
public class CompTrailEffect : ThingComp
{
    public CompProperties_TrailEffect Props => (CompProperties_TrailEffect)props;
    // 粒子生成计数器
    private int tickCounter = 0;

    // 上一坐标保存
    private Vector3 lastPosition;
    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        this.lastPosition = this.parent.DrawPos;
    }
    public override void CompTick()
    {
        base.CompTick();
        if (this.parent.Map == null || !this.parent.Spawned) return;

        // 计时器逻辑
        tickCounter++;
        // The counter increments first, so with the default interval of 3, motes appear on ticks
        // 3, 6, 9 and so on after spawning.
        if (tickCounter < Props.spawnIntervalTicks) return;

        // 重置计时器
        tickCounter = 0;

        // 生成粒子特效
        SpawnTrailMote();

        // 坐标校正优化（防止快速跳跃）
        if (Vector3.Distance(this.lastPosition, this.parent.DrawPos) > 0.01f)
        {
            this.lastPosition = this.parent.DrawPos;

        }
    }

    private void SpawnTrailMote()
    {
        // 创建彗星纹理列表
        var cometSprites = new List<ThingDef>()
        {
            ThingDefOf.Mote_StarTail, ThingDefOf.Mote_StarTaila, ThingDefOf.Mote_StarTailb
        };

        // 根据当前位置动态调整坐标（例如树冰彗星的随机偏移）
        Vector3 moteDrawPos = this.parent.DrawPos;
        moteDrawPos.y = AltitudeLayer.Projectile.AltitudeFor();
        moteDrawPos.x = UnityEngine.Random.Range(moteDrawPos.x - 1, moteDrawPos.x + 1);
        moteDrawPos.z = UnityEngine.Random.Range(moteDrawPos.z - 1, moteDrawPos.z + 1);
        // The integer Range excludes the upper bound, giving index 0, 1 or 2.
        int index = UnityEngine.Random.Range(0, 3);
        // 创建并生成光效
        var mote = (MoteThrown)ThingMaker.MakeThing(cometSprites[index]);
        // Random scale from 0 to 0.6.
        mote.Scale = UnityEngine.Random.Range(0f, 0.6f);
        mote.rotationRate = 45f;
        mote.exactPosition = moteDrawPos;
        mote.SetVelocity(0f, 0f);

        FleckMaker.ConnectingLine(this.parent.DrawPos, this.lastPosition, FleckDefOf.MRS_Tail, this.parent.Map, 0.3f);
        GenSpawn.Spawn(mote, this.parent.Position, this.parent.Map);
    }
}

// 配置类
public class CompProperties_TrailEffect : CompProperties
{
    public int spawnIntervalTicks = 3;
    public ThingDef moteDef;
    public float scale = 1f;                         // 粒子缩放
    public float rotationRate = 0f;                  // 旋转速率
    public CompProperties_TrailEffect() => compClass = typeof(CompTrailEffect);
}
