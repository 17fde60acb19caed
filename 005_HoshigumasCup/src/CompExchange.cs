/*
 * Adds menu options for the cup when a colonist is selected. Each time the menu opens, it searches
 * the map for the closest reachable oni-killing wine and the closest reachable beer. For each kind
 * found, it offers an ordered SpawnWine job with the cup as first target and the drink as second.
 * If neither is found, it shows a disabled entry and stops.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.Sound;
using Verse.AI;
using UnityEngine;

namespace HoshigumasCup
{
    /// <summary>
    /// Settings read from the def; the constructor makes the game attach CompExchange to things
    /// that use these properties.
    /// </summary>
    public class CompProperties_Exchange : CompProperties_Rechargeable
    {
        [MustTranslate]
        public string jobString;
        public CompProperties_Exchange()
        {
            compClass = typeof(CompExchange);
        }
    }

    public class CompExchange : ThingComp
    {
        public bool allowGuests;

        public CompNeuralSupercharger.AutoUseMode autoUseMode = CompNeuralSupercharger.AutoUseMode.RestPeriod;

        private CompProperties_Exchange Props => (CompProperties_Exchange)props;

        private Effecter effecterCharged;

        /// <summary>
        /// Returns Invalid if the pawn is null or not spawned on a map, since the search needs its
        /// position and map. Otherwise it returns the nearest match within maxDistance that the
        /// pawn can path onto, that isn't forbidden to it and that it can reserve, or Invalid if
        /// there is none.
        /// </summary>
        public static LocalTargetInfo FindClosestThingToPawn(Pawn pawn, ThingRequest thingRequest, float maxDistance = 9999)
        {
            if ((pawn == null) || pawn.Map == null || !pawn.Spawned)
            {
                return LocalTargetInfo.Invalid;
            }

            var closestThingReachable = GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                thingRequest, PathEndMode.OnCell,
                TraverseParms.For(pawn),
                maxDistance,
                (Thing thing) => !thing.IsForbidden(pawn) && pawn.CanReserve(thing));

            return (closestThingReachable != null)
                ? new LocalTargetInfo(closestThingReachable)
                : LocalTargetInfo.Invalid;
        }

        /// <summary>
        /// A range of 99999 is larger than any distance on a map, so the search has no practical
        /// limit.
        /// </summary>
        public LocalTargetInfo FindWine(Pawn pawn, ThingDef thing)
        {
            return FindClosestThingToPawn(pawn, ThingRequest.ForDef(thing), 99999f);
        }

        public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
        {
            LocalTargetInfo oniKillingWine = FindWine(selPawn, HoshigumasCup.ThingDefOf.OniKillingWine);
            LocalTargetInfo beer = FindWine(selPawn, RimWorld.ThingDefOf.Beer);
            if (oniKillingWine != null)
            {
                yield return new FloatMenuOption("使用星熊杯（鬼杀酒）", delegate
                {
                    selPawn.jobs.TryTakeOrderedJob(JobMaker.MakeJob(HoshigumasCup.JobDefOf.SpawnWine, parent, oniKillingWine), JobTag.NoTag);
                });
            }

            if (beer != null)
            {
                yield return new FloatMenuOption("使用星熊杯（啤酒）", delegate
                {
                    selPawn.jobs.TryTakeOrderedJob(JobMaker.MakeJob(HoshigumasCup.JobDefOf.SpawnWine, parent, beer), JobTag.NoTag);
                });

            }
            if (beer == null && oniKillingWine == null)
            {
                yield return new FloatMenuOption("需要酒", null);
                yield break;
            }
            // Reached only when some alcohol was found. It adds a disabled entry while the pawn's
            // current job is SpawnWine on this cup.
            if (selPawn.CurJob!=null && selPawn.CurJob.def == HoshigumasCup.JobDefOf.SpawnWine && selPawn.CurJob.targetA.Thing == parent)
            {
                yield return new FloatMenuOption("正在使用" + parent, null);
                yield break;
            }
        }
    }
}
