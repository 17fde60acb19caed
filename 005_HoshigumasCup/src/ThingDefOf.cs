/*
 * Binds two alcohol thing defs to loaded defs by field name; the cup's menu searches for
 * OniKillingWine through it.
 */
using JetBrains.Annotations;
using RimWorld;
using Verse;

namespace HoshigumasCup
{
    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef OniKillingWine;
        public static ThingDef JunmaiDaiGinjoShu;
        static ThingDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(ThingDefOf));
        }
    }
}
