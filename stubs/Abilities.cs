/*
 * Stand-in for the game host's targets, abilities, thoughts and comp bases the mods derive from.
 * Casting an ability runs each of its effect comps' Apply; effecters it maintains are cleaned up
 * when their ticks run out. Only the members the mods and the start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Verse
{
    /// <summary>
    /// A thing or a cell. Compared with null, a target is the empty one, so `!= null` is true for
    /// a found thing or cell and false for Invalid.
    /// </summary>
    public struct LocalTargetInfo
    {
        readonly Thing thing;
        readonly IntVec3 cell;
        public LocalTargetInfo(Thing thing) { this.thing = thing; cell = IntVec3.Invalid; }
        public LocalTargetInfo(IntVec3 cell) { thing = null; this.cell = cell; }
        public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);
        public Thing Thing => thing;
        public Pawn Pawn => thing as Pawn;
        public bool HasThing => thing != null;
        public bool IsValid => thing != null || cell.IsValid;
        public IntVec3 Cell => thing != null ? thing.Position : cell;
        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo(t);
        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
        public static bool operator ==(LocalTargetInfo a, LocalTargetInfo b) => a.thing == b.thing && a.cell == b.cell;
        public static bool operator !=(LocalTargetInfo a, LocalTargetInfo b) => !(a == b);
        public override bool Equals(object o) => o is LocalTargetInfo t && t == this;
        public override int GetHashCode() => HashCode.Combine(thing, cell);
        public override string ToString() => thing?.ToString() ?? cell.ToString();
    }
}

namespace RimWorld
{
    public class AbilityDef : Def
    {
        public List<AbilityCompProperties> comps = new List<AbilityCompProperties>();
    }

    public class AbilityCompProperties
    {
        public Type compClass;
    }

    public class CompProperties_AbilityEffect : AbilityCompProperties { }
    public class CompProperties_AbilityEffectWithDuration : CompProperties_AbilityEffect { }

    public class CompProperties_AbilityGiveHediff : CompProperties_AbilityEffectWithDuration
    {
        public HediffDef hediffDef;
        public bool applyToSelf;
        public bool onlyApplyToSelf;
        public bool applyToTarget = true;
        public bool ignoreSelf;
    }

    public class CompProperties_AbilityTeleport : CompProperties_AbilityEffect { }

    public enum AbilityEffectDestination { None, Selected }

    public class Ability
    {
        public Pawn pawn;
        public AbilityDef def;
        public List<AbilityComp> comps = new List<AbilityComp>();
        public readonly List<(Effecter effecter, IntVec3 cell, int ticksLeft)> maintainedEffecters = new List<(Effecter, IntVec3, int)>();

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            foreach (AbilityCompProperties props in def.comps)
            {
                var comp = (AbilityComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            foreach (CompAbilityEffect comp in comps.OfType<CompAbilityEffect>()) comp.Apply(target, dest);
            return true;
        }

        public void AddEffecterToMaintain(Effecter eff, IntVec3 pos, int ticks) => maintainedEffecters.Add((eff, pos, ticks));

        public void AbilityTick()
        {
            for (int i = maintainedEffecters.Count - 1; i >= 0; i--)
            {
                var (effecter, cell, ticksLeft) = maintainedEffecters[i];
                if (ticksLeft <= 1)
                {
                    effecter.Cleanup();
                    maintainedEffecters.RemoveAt(i);
                }
                else maintainedEffecters[i] = (effecter, cell, ticksLeft - 1);
            }
        }
    }

    public class Pawn_AbilityTracker
    {
        readonly Pawn pawn;
        public List<Ability> abilities = new List<Ability>();
        public Pawn_AbilityTracker(Pawn pawn) => this.pawn = pawn;
        public void GainAbility(AbilityDef def) => abilities.Add(new Ability(pawn, def));
        public void AbilitiesTick() => abilities.ForEach(a => a.AbilityTick());
    }

    public class AbilityComp
    {
        public Ability parent;
        public AbilityCompProperties props;
    }

    public class CompAbilityEffect : AbilityComp
    {
        public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;
        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
        public virtual bool AICanTargetNow(LocalTargetInfo target) => false;
    }

    public class CompAbilityEffect_WithDuration : CompAbilityEffect { }

    public class ThoughtDef : Def
    {
        public Type workerClass;
        ThoughtWorker worker;
        public ThoughtWorker Worker => worker ??= (ThoughtWorker)Activator.CreateInstance(workerClass);
    }

    public struct ThoughtState
    {
        public bool Active;
        public static implicit operator ThoughtState(bool active) => new ThoughtState { Active = active };
    }

    public class ThoughtWorker
    {
        /// <summary>Whether pawn has this social thought toward other now.</summary>
        public ThoughtState CurrentSocialState(Pawn pawn, Pawn other) => CurrentSocialStateInternal(pawn, other);
        protected virtual ThoughtState CurrentSocialStateInternal(Pawn pawn, Pawn other) => false;
    }

    public class CompProperties_Rechargeable : CompProperties { }

    public class CompNeuralSupercharger : ThingComp
    {
        public enum AutoUseMode { RestPeriod }
    }

    public static class ForbidUtility
    {
        /// <summary>
        /// Ignores the pawn and returns the flag alone. The game's IsForbidden also weighs the
        /// pawn, for instance its faction.
        /// </summary>
        public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbidden;
        public static void SetForbidden(this Thing t, bool value) => t.forbidden = value;
    }
}
