/*
 * Exposes the hediff def the teleport ability drains, bound by RimWorld's DefOf loader.
 */
using RimWorld;
using Verse;

namespace PRIVONIX_KoishiTeleport {
    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef TheLiberationOfTheId;
        static HediffDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(HediffDefOf));
        }
    }
}
