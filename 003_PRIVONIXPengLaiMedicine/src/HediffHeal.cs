/*
 * Two hediff components that keep curing the pawn's worst health condition. One shortens its
 * interval as harmful hediffs pile up, and the other cures every second tick. Each keeps its own
 * tick counter and does nothing on a dead pawn.
 */
using System;
using Verse;

namespace PRIVONIX_PengLaiMedicine;

public class HediffCompProperties_PengLaiMedicineHeal : HediffCompProperties
{
    public HediffCompProperties_PengLaiMedicineHeal()
    {
        compClass = typeof(HediffComp_PengLaiMedicineHeal);
    }
}

public class HediffComp_PengLaiMedicineHeal : HediffComp
{
    public int tick;

    public HediffCompProperties_PengLaiMedicineHeal Props => (HediffCompProperties_PengLaiMedicineHeal)props;

    public override void CompPostTick(ref float severityAdjustment)
    {
        int badCount = 0;
        var hediffs = Pawn.health.hediffSet.hediffs;
        for (var i = 0; i < hediffs.Count; i++)
        {
            if (hediffs[i].def.isBad)
            {
                badCount++;
            }
        }
        // Each harmful hediff takes 250 ticks off the interval, so 4 of them give 1500, and 10 or
        // more would reach zero or below and are clamped to every tick.
        var interval = 2500 - badCount * 250;
        if (interval <= 0)
        {
            interval = 1;
        }
        // The counter starts at 0, so the first tick cures, and because the interval follows the
        // current hediff count, the gap between cures shifts as conditions change.
        if (tick % interval == 0 && !Pawn.Dead)
        {
            HealthUtility.FixWorstHealthCondition(Pawn, Array.Empty<HediffDef>());
        }
        tick++;
    }
}

public class HediffCompProperties_Heal : HediffCompProperties
{
    public HediffCompProperties_Heal()
    {
        compClass = typeof(HediffComp_Heal);
    }
}

public class HediffComp_Heal : HediffComp
{
    public int tick;

    public HediffCompProperties_Heal Props => (HediffCompProperties_Heal)props;

    public override void CompPostTick(ref float severityAdjustment)
    {
        if (tick % 2 == 0 && !Pawn.Dead)
        {
            HealthUtility.FixWorstHealthCondition(Pawn, Array.Empty<HediffDef>());
        }
        tick++;
    }
}
