/*
 * Stand-in for the game host's weapons: equippable comps with their verbs, shoot lines, shot
 * reports with cover, forced and wild misses, and projectiles that fly to their destination and
 * damage what they hit. Only the members the mods and the start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RimWorld;
using Verse;

namespace Verse
{
    [Flags]
    public enum ProjectileHitFlags { None = 0, IntendedTarget = 1, NonTargetPawns = 2, NonTargetWorld = 4, All = -1 }

    public class VerbProperties
    {
        public Type verbClass;
        public ThingDef defaultProjectile;
        public float forcedMissRadius;
        public bool canGoWild = true;
        public bool stopBurstWithoutLos = true;
        public float ForcedMissRadius => forcedMissRadius;
        public float GetForceMissFactorFor(Thing equipment, Pawn caster) => 1f;
    }

    /// <summary>Holds the verb of a weapon; the pawn holding it is the verb's caster.</summary>
    public class CompEquippable : ThingComp
    {
        Verb primaryVerb;
        public Pawn Holder;

        public Verb PrimaryVerb
        {
            get
            {
                if (primaryVerb == null)
                {
                    VerbProperties verbProps = parent.def.Verbs[0];
                    primaryVerb = (Verb)Activator.CreateInstance(verbProps.verbClass);
                    primaryVerb.verbProps = verbProps;
                    primaryVerb.EquipmentSource = parent;
                }
                primaryVerb.caster = Holder;
                return primaryVerb;
            }
        }

        public override void Notify_Equipped(Pawn pawn) => Holder = pawn;
    }

    public abstract class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public LocalTargetInfo currentTarget;
        public int lastShotTick = -999999;
        public bool canHitNonTargetPawnsNow = true;
        public bool preventFriendlyFire;
        public ThingWithComps EquipmentSource { get; internal set; }

        protected abstract bool TryCastShot();

        /// <summary>Fires at once: there is no warm-up or burst here.</summary>
        public bool TryStartCastOn(LocalTargetInfo target)
        {
            currentTarget = target;
            return TryCastShot();
        }

        /// <summary>The line from root to the target; false when an impassable thing stands between.</summary>
        public bool TryFindShootLineFromTo(IntVec3 root, LocalTargetInfo targ, out ShootLine resultingLine, bool ignoreRange = false)
        {
            resultingLine = new ShootLine(root, targ.Cell);
            List<IntVec3> cells = GenSight.BresenhamCellsBetween(root.x, root.z, targ.Cell.x, targ.Cell.z);
            return cells.Skip(1).Take(cells.Count - 2).All(c => c.Walkable(caster.Map));
        }
    }

    public abstract class Verb_LaunchProjectile : Verb
    {
        public virtual ThingDef Projectile => verbProps.defaultProjectile;

        /// <summary>A random cell in bounds within the radius of the target.</summary>
        protected IntVec3 GetForcedMissTarget(float forcedMissRadius)
        {
            int r = (int)forcedMissRadius;
            IntVec3 cell;
            do cell = currentTarget.Cell + new IntVec3(Rand.RangeInclusive(-r, r), 0, Rand.RangeInclusive(-r, r));
            while (!cell.InBounds(caster.Map) || (cell - currentTarget.Cell).LengthHorizontal > forcedMissRadius);
            return cell;
        }
    }

    public static class VerbUtility
    {
        /// <summary>A forced miss can stray at most half the distance to the target.</summary>
        public static float CalculateAdjustedForcedMiss(float forcedMiss, IntVec3 vector) => Mathf.Min(forcedMiss, vector.LengthHorizontal / 2f);
    }

    public struct ShootLine
    {
        public IntVec3 Source, Dest;
        public ShootLine(IntVec3 source, IntVec3 dest) { Source = source; Dest = dest; }

        /// <summary>Moves the destination to a neighbouring cell in bounds.</summary>
        public void ChangeDestToMissWild(float aimOnChance, bool flyOverhead, Map map)
        {
            IntVec3 cell;
            do cell = Dest + new IntVec3(Rand.RangeInclusive(-1, 1), 0, Rand.RangeInclusive(-1, 1));
            while (cell == Dest || !cell.InBounds(map));
            Dest = cell;
        }
    }

    public struct ShotReport
    {
        List<Thing> covers;
        float aim;

        /// <summary>
        /// Aim grows with the caster's Shooting skill, sure at 20. Cover is any partly filling
        /// thing next to the target on the caster's side.
        /// </summary>
        public static ShotReport HitReportFor(Thing caster, Verb verb, LocalTargetInfo target)
        {
            int level = (caster as Pawn)?.skills.GetSkill(SkillDefOf.Shooting).GetLevel() ?? 10;
            IntVec3 toCaster = caster.Position - target.Cell;
            var covers = new List<Thing>();
            for (int dx = -1; dx <= 1; dx++)
                for (int dz = -1; dz <= 1; dz++)
                {
                    var cell = new IntVec3(target.Cell.x + dx, 0, target.Cell.z + dz);
                    if ((dx != 0 || dz != 0) && dx * toCaster.x + dz * toCaster.z > 0 && cell.InBounds(caster.Map))
                        covers.AddRange(cell.GetThingList(caster.Map).Where(t => t.def.Fillage == FillCategory.Partial));
                }
            return new ShotReport { covers = covers, aim = Mathf.Clamp01(0.5f + level * 0.025f) };
        }

        public float AimOnTargetChance_IgnoringPosture => aim;
        public float AimOnTargetChance_StandardTarget => aim;
        public float PassCoverChance => covers.Aggregate(1f, (chance, c) => chance * (1f - c.def.fillPercent));
        public Thing GetRandomCoverToMissInto() => covers.Count == 0 ? null : covers.RandomElement();
    }

    public class Projectile : ThingWithComps
    {
        public DamageDef damageDefOverride;
        public List<ExtraDamage> extraDamages;
        Vector3 origin, destination;
        LocalTargetInfo usedTarget;
        ProjectileHitFlags hitFlags;
        Thing launcher;
        int ticksToImpact = -1, startingTicksToImpact;

        Vector3 ExactPosition => Vector3.Lerp(origin, destination, 1f - (float)ticksToImpact / startingTicksToImpact);
        public override Vector3 DrawPos => ticksToImpact < 0 ? base.DrawPos : ExactPosition;

        public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, bool preventFriendlyFire = false, Thing equipment = null, ThingDef targetCoverDef = null)
        {
            this.launcher = launcher;
            this.origin = origin;
            this.usedTarget = usedTarget;
            this.hitFlags = hitFlags;
            destination = usedTarget.Cell.ToVector3Shifted();
            startingTicksToImpact = ticksToImpact = Math.Max(1, Mathf.CeilToInt((destination - origin).magnitude * 100f / def.projectile.speed));
        }

        /// <summary>Flies from origin to destination; an unlaunched projectile stays where it is.</summary>
        protected override void Tick()
        {
            base.Tick();
            if (ticksToImpact < 0) return;
            ticksToImpact--;
            Position = ExactPosition.ToIntVec3();
            if (ticksToImpact == 0) Impact();
        }

        /// <summary>
        /// Hits the used target when it stands in the last cell, else the first pawn or filling
        /// thing there that the hit flags allow, and is gone.
        /// </summary>
        void Impact()
        {
            Thing hit = usedTarget.HasThing && usedTarget.Thing.Spawned && usedTarget.Thing.Position == Position
                ? usedTarget.Thing
                : Position.GetThingList(Map).FirstOrDefault(t => t != launcher && (t is Pawn
                    ? (hitFlags & ProjectileHitFlags.NonTargetPawns) != 0
                    : t.def.Fillage != FillCategory.None && (hitFlags & ProjectileHitFlags.NonTargetWorld) != 0));
            hit?.TakeDamage(new DamageInfo(damageDefOverride ?? def.projectile.damageDef, def.projectile.damageAmountBase, 0f, -1f, launcher));
            Destroy();
        }
    }
}

namespace RimWorld
{
    public class ExtraDamage
    {
        public DamageDef def;
        public float amount;
    }

    public class WeaponTraitDef : Def
    {
        public DamageDef damageDefOverride;
        public List<ExtraDamage> extraDamages;
    }

    public class CompUniqueWeapon : ThingComp
    {
        public List<WeaponTraitDef> TraitsListForReading = new List<WeaponTraitDef>();
    }

    public class CompChangeableProjectile : ThingComp
    {
        public int loadedCount;
        public void Notify_ProjectileLaunched() => loadedCount = Math.Max(0, loadedCount - 1);
    }

    public class CompApparelVerbOwner_Charged : ThingComp
    {
        public int remainingCharges;
        public void UsedOnce() => remainingCharges = Math.Max(0, remainingCharges - 1);
    }

    public class CompMannable : ThingComp
    {
        public Pawn ManningPawn;
    }
}
