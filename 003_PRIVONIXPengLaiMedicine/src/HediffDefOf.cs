/*
 * Static handle to a hediff definition, bound by name through RimWorld's DefOf mechanism.
 */
using RimWorld;
using Verse;

namespace PRIVONIX_PengLaiMedicine;

[DefOf]
public static class HediffDefOf
{
    static HediffDefOf()
    {
        DefOfHelper.EnsureInitializedInCtor(typeof(HediffDefOf));
    }

    public static HediffDef FabledAbodeImmortals;
}
