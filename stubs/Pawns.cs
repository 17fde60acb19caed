/*
 * Stand-in for the game host's pawns: health with a small body and hediffs, damage, death and
 * resurrection, skills, equipment, factions, explosions and the healing helper. Only the members
 * the mods and the start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public Pawn_HealthTracker health;
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();
        public Pawn_EquipmentTracker equipment;
        public Pawn_JobTracker jobs;
        public Pawn_AbilityTracker abilities;
        public Pawn_CarryTracker carryTracker = new Pawn_CarryTracker();
        public Pawn_PathFollower pather;
        Faction faction;

        public Pawn()
        {
            health = new Pawn_HealthTracker(this);
            equipment = new Pawn_EquipmentTracker(this);
            jobs = new Pawn_JobTracker(this);
            abilities = new Pawn_AbilityTracker(this);
            pather = new Pawn_PathFollower(this);
        }

        public Faction Faction => faction;
        public void SetFaction(Faction newFaction) => faction = newFaction;
        public bool Dead => health.Dead;
        public Job CurJob => jobs.curJob;
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null) => health.Kill(dinfo, exactCulprit);

        /// <summary>The damage's injury goes on the part hit, or on a random part, with severity = amount.</summary>
        public override void TakeDamage(DamageInfo dinfo)
        {
            BodyPartRecord part = dinfo.HitPart ?? health.hediffSet.GetNotMissingParts().ToList().RandomElement();
            health.AddHediff(dinfo.Def.hediff, part).Severity = dinfo.Amount;
        }

        protected override void Tick()
        {
            base.Tick();
            pather.PatherTick();
            health.HealthTick();
            jobs.JobTrackerTick();
            abilities.AbilitiesTick();
        }
    }

    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
    }

    public struct DamageInfo
    {
        public DamageDef Def;
        public float Amount, ArmorPenetration, Angle;
        public Thing Instigator;
        public BodyPartRecord HitPart;

        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null)
        {
            Def = def;
            Amount = amount;
            ArmorPenetration = armorPenetration;
            Angle = angle;
            Instigator = instigator;
            HitPart = hitPart;
        }
    }

    public class BodyPartRecord
    {
        public BodyPartDef def;
        public override string ToString() => def.defName;
    }

    public class Pawn_HealthTracker
    {
        readonly Pawn pawn;
        public HediffSet hediffSet;
        public bool Dead;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
            hediffSet = new HediffSet { pawn = pawn };
        }

        /// <summary>Makes the hediff of the def's class, runs its PostMake (and so its comps' CompPostMake), and adds it.</summary>
        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Part = part;
            hediff.Severity = def.initialSeverity;
            // The new hediff is always appended here, where the game may merge it into a matching
            // hediff already on the pawn.
            hediffSet.hediffs.Add(hediff);
            hediff.PostMake();
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        /// <summary>
        /// Death here only sets the flag, ends the job and notifies hediffs; the pawn stays spawned
        /// and keeps ticking, unlike the game, which despawns it and leaves a corpse.
        /// </summary>
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit)
        {
            if (Dead) return;
            Dead = true;
            pawn.jobs.EndCurrentJob();
            foreach (Hediff hediff in hediffSet.hediffs.ToList()) hediff.Notify_PawnDied(dinfo, exactCulprit);
        }

        public void HealthTick()
        {
            foreach (Hediff hediff in hediffSet.hediffs.ToList()) hediff.Tick();
        }
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();

        /// <summary>
        /// mustBeVisible is ignored in this stub, so hidden hediffs are found too, unlike the game,
        /// which skips hediffs that are not visible when it is true.
        /// </summary>
        public Hediff GetFirstHediffOfDef(HediffDef def, bool mustBeVisible = false) => hediffs.FirstOrDefault(h => h.def == def);
        public bool HasHediff(HediffDef def, bool mustBeVisible = false) => GetFirstHediffOfDef(def) != null;

        /// <summary>The body is one part for each body part def loaded; none goes missing here.</summary>
        public IEnumerable<BodyPartRecord> GetNotMissingParts() =>
            parts ??= DefDatabase<BodyPartDef>.AllDefs.Select(d => new BodyPartRecord { def = d }).ToList();

        List<BodyPartRecord> parts;
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public BodyPartRecord Part;
        public virtual float Severity { get; set; }
        public virtual void PostMake() { }
        public virtual void Tick() { }
        public virtual void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null) { }
        public override string ToString() => $"{def.defName} {Severity:0.##}" + (Part != null ? $" on {Part}" : "");
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        public override void PostMake()
        {
            foreach (HediffCompProperties props in def.comps)
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
            foreach (HediffComp comp in comps) comp.CompPostMake();
        }

        public override void Tick()
        {
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps) comp.CompPostTick(ref severityAdjustment);
            Severity += severityAdjustment;
        }
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;
        public Pawn Pawn => parent.pawn;
        public virtual void CompPostMake() { }
        public virtual void CompPostTick(ref float severityAdjustment) { }
    }

    public static class HealthUtility
    {
        /// <summary>Removes the most severe harmful hediff that is not of an ignored def.</summary>
        public static void FixWorstHealthCondition(Pawn pawn, params HediffDef[] hediffDefsToIgnore)
        {
            // The stub picks purely by highest severity, while the game weighs kinds of condition
            // in a fixed priority order instead.
            Hediff worst = pawn.health.hediffSet.hediffs
                .Where(h => h.def.isBad && !hediffDefsToIgnore.Contains(h.def))
                .OrderByDescending(h => h.Severity).FirstOrDefault();
            if (worst != null) pawn.health.RemoveHediff(worst);
        }
    }

    public static class GenExplosion
    {
        /// <summary>Damages every spawned thing within the radius of the center with the given def and amount.</summary>
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator, int damAmount = -1)
        {
            // A damAmount of -1 is passed on as -1 here, where the game uses the damage def's
            // default amount; every thing in the radius is hit at once, with no line-of-sight
            // check.
            foreach (Thing thing in map.spawnedThings.ToList())
                if ((thing.Position - center).LengthHorizontal <= radius)
                    thing.TakeDamage(new DamageInfo(damType, damAmount, 0f, -1f, instigator));
        }
    }

    public class SkillRecord
    {
        public SkillDef def;
        public int Level;
        public int GetLevel(bool includeAptitudes = true) => Level;
    }

    public class Pawn_SkillTracker
    {
        readonly List<SkillRecord> skills = new List<SkillRecord>();

        public SkillRecord GetSkill(SkillDef def)
        {
            SkillRecord record = skills.FirstOrDefault(s => s.def == def);
            if (record == null) skills.Add(record = new SkillRecord { def = def });
            return record;
        }
    }

    public class Pawn_EquipmentTracker
    {
        readonly Pawn pawn;
        readonly List<ThingWithComps> equipment = new List<ThingWithComps>();
        public Pawn_EquipmentTracker(Pawn pawn) => this.pawn = pawn;
        public List<ThingWithComps> AllEquipmentListForReading => equipment;
        public ThingWithComps Primary => equipment.FirstOrDefault();
        public CompEquippable PrimaryEq => Primary?.GetComp<CompEquippable>();

        /// <summary>Takes the thing off the map into the pawn's hands and tells its comps.</summary>
        public void AddEquipment(ThingWithComps newEq)
        {
            if (newEq.Spawned) newEq.DeSpawn();
            equipment.Add(newEq);
            foreach (ThingComp comp in newEq.comps) comp.Notify_Equipped(pawn);
        }
    }
}

namespace RimWorld
{
    public static class ResurrectionUtility
    {
        /// <summary>Brings a dead pawn back to life; false when it is not dead.</summary>
        public static bool TryResurrect(Pawn pawn)
        {
            // Only the Dead flag is cleared in this stub; the game also brings the pawn back from
            // its corpse.
            if (!pawn.Dead) return false;
            pawn.health.Dead = false;
            return true;
        }
    }
}
