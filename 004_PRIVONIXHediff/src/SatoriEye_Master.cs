/*
 * Supplies a social thought that a pawn feels toward anyone carrying the first eye hediff, unless
 * the pawn itself carries the second eye, which overrides it. The eye definitions are looked up by
 * field name.
 */
using RimWorld;
using Verse;

namespace PRIVONIX_Hediff
{
    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef SatorisEye;
        public static HediffDef KoishisEye;

        static HediffDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(HediffDefOf));
        }
    }
    public class SatoriEye_Master : ThoughtWorker
    {
        protected override ThoughtState CurrentSocialStateInternal(Pawn pawn, Pawn other)
        {
            // Checked before the other pawn, so carrying this eye blocks the thought even toward a
            // carrier of the first eye.
            if (pawn.health.hediffSet.HasHediff(HediffDefOf.KoishisEye)) 
            {
                // The bool converts to an inactive or active thought state.
                return false;
            }

            if (other.health.hediffSet.HasHediff(HediffDefOf.SatorisEye))
            {
                return true;
            }

            return false;
        }
    }
}
