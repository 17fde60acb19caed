/*
 * Tries to resurrect the pawn each time it dies with this hediff, after the base death handling
 * has run.
 */
using RimWorld;
using Verse;

namespace PRIVONIX_PengLaiMedicine;

public class Hediff_PengLaiMedicineDeadless : HediffWithComps
{
    public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
    {
        base.Notify_PawnDied(dinfo, culprit);
        if (pawn.Dead)
        {
            ResurrectionUtility.TryResurrect(pawn);
        }
    }
}
