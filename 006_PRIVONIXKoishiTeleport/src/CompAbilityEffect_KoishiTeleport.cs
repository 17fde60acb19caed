/*
 * Moves the casting pawn onto the target cell, with skip effecters held 60 ticks at its old spot
 * and at the target. Apply overwrites dest with the caster. If the target is another pawn,
 * PawnVitalChecker supplies a breathing-pathway part to cut, the pawn is killed and the caster's
 * hediff severity drops by one. Non-player casters may AI-target any pawn.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace PRIVONIX_KoishiTeleport
{
    public class CompAbilityEffect_KoishiTeleport : CompAbilityEffect
    {
        public new CompProperties_AbilityTeleport Props => (CompProperties_AbilityTeleport)props;

        public AbilityEffectDestination destination;

        public LocalTargetInfo GetDestination(LocalTargetInfo target)
        {
            return target;

        }

        /// <summary>
        /// Returns the first non-missing part tagged as a breathing pathway, or null if the body
        /// has none left.
        /// </summary>
        internal static BodyPartRecord PawnVitalChecker(Pawn pawny)
        {
            foreach (BodyPartRecord bodyPartRecord in pawny.health.hediffSet.GetNotMissingParts())
            {
                if (bodyPartRecord.def.tags.Contains(BodyPartTagDefOf.BreathingPathway))
                {
                    return bodyPartRecord;
                }
            }
            return null;
        }


        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            base.Apply(target, dest);
            var position = GetDestination(target);
            // The caster replaces the given destination, so the caster is what gets moved and
            // where the entry effect plays.
            dest = parent.pawn;
            if (position.IsValid)
            {
                if (target != null)
                {
                    Pawn pawn = this.parent.pawn;
                    Effecter arrivalEffect = EffecterDefOf.Skip_EntryNoDelay.Spawn(dest.Thing, pawn.Map);
                    this.parent.AddEffecterToMaintain(arrivalEffect, dest.Thing.Position, 60);
                    Effecter exitEffect = EffecterDefOf.Skip_Exit.Spawn(position.Cell, pawn.Map);
                    this.parent.AddEffecterToMaintain(exitEffect, position.Cell, 60);

                    // The caster moves only after both effecters are spawned, so the entry effect
                    // stays at its former cell.
                    dest.Thing.Position = target.Cell;

                    var pawny = target.Thing as Pawn;

                    if (pawny != null && pawny != parent.pawn)
                    {
                        BodyPartRecord bodyPartRecord = PawnVitalChecker(pawny);
                        // The 99999 armor penetration lets this one-point cut reach the chosen
                        // part through any armor.
                        pawny.TakeDamage(new DamageInfo(DamageDefOf.Cut, 1f, 99999, -1f, pawny, bodyPartRecord));
                        pawny.Kill(new DamageInfo(DamageDefOf.Cut, 1, 99999, -1f, parent.pawn));
                        parent.pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.TheLiberationOfTheId).Severity += -1f;
                    }
                }
            }
        }

        protected virtual bool TryResist(Pawn pawn)
        {
            return false;
        }

        public override bool AICanTargetNow(LocalTargetInfo target)
        {
            return parent.pawn.Faction != Faction.OfPlayer && target.Pawn != null;
        }
    }
}
