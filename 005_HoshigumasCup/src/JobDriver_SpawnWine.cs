/*
 * Runs the SpawnWine job ordered from the cup's menu, with the cup as target A and the drink as
 * target B. The pawn reserves both, walks to the drink and picks it up, carries it to the cup, and
 * the cup takes the drink and gives back JunmaiDaiGinjoShu on its own cell.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace HoshigumasCup
{
    public class JobDriver_SpawnWine : JobDriver
    {
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return pawn.Reserve(job.targetA, job, errorOnFailed) && pawn.Reserve(job.targetB, job, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.OnCell);
            yield return Toils_Haul.StartCarryThing(TargetIndex.B);
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
            Toil exchange = new Toil();
            exchange.initAction = delegate
            {
                pawn.carryTracker.DestroyCarriedThing();
                GenSpawn.Spawn(HoshigumasCup.ThingDefOf.JunmaiDaiGinjoShu, TargetA.Cell, Map);
            };
            yield return exchange;
        }

        /// <summary>
        /// The report is the jobString of the cup's CompProperties_Exchange.
        /// </summary>
        public override string GetReport()
        {
            return ((CompProperties_Exchange)TargetThingA.TryGetComp<CompExchange>().props).jobString;
        }
    }
}
