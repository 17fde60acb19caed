/*
 * Binds the cup's job def, looked up by field name, for the menu options to start.
 */
using JetBrains.Annotations;
using RimWorld;
using Verse;

namespace HoshigumasCup
{
    [DefOf]
    public static class JobDefOf
    {
        public static JobDef SpawnWine;
        static JobDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(JobDefOf));
        }
    }
}
