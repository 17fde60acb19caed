/*
 * Fires according to the mode stored on the equipment's CompEquippableAbilityWithDifferentMode.
 * Mode 1 spawns one TH_Meteor thing and mode 2 spawns six TH_Comet things at the caster, each
 * carrying launch data in its CompDanmakuSource; both remove the spawned projectile. Mode 3
 * launches it using the standard forced-miss, wild-miss, cover and hit rules. Before branching,
 * TryCastShot checks the target's map, the projectile def and the line of sight, notifies the
 * equipment's comps, records the shot tick, and spawns the projectile with weapon trait damage
 * applied. The mode is read on every shot, so a switch takes effect on the next cast.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;//导入实现美观的颜色库和矢量库
using Verse.AI;

using Verse.Sound;

namespace GunMarisa;

public class Verb_SpawnDanmaku_GunMarisa : Verb_LaunchProjectile
{
    public int danmakuNumber = 1;

    /// <summary>
    /// Fire mode, read from the equipment's comp on each access; EquipmentSource must carry that
    /// comp.
    /// </summary>
    public virtual int shootMode
    {
        get
        {
            return this.EquipmentSource.TryGetComp<CompEquippableAbilityWithDifferentMode>().mode;
        }
    }

    protected override bool TryCastShot()
    {
        // A target thing on another map cannot be shot; returning false means no shot was taken.
        if (this.currentTarget.HasThing && this.currentTarget.Thing.Map != this.caster.Map)
        {
            return false;
        }
        ThingDef def = this.Projectile;
        if (def == null)
        {
            return false;
        }
        ShootLine shootLine;
        bool foundShootLine = this.TryFindShootLineFromTo(this.caster.Position, this.currentTarget, out shootLine, false);
        // With stopBurstWithoutLos set, a blocked line ends the shot; otherwise the shot goes on
        // with the line returned.
        if (this.verbProps.stopBurstWithoutLos && !foundShootLine)
        {
            return false;
        }
        if (this.EquipmentSource != null)
        {
            CompChangeableProjectile comp = this.EquipmentSource.GetComp<CompChangeableProjectile>();
            if (comp != null)
            {
                comp.Notify_ProjectileLaunched();
            }
            CompApparelVerbOwner_Charged compCharged = this.EquipmentSource.GetComp<CompApparelVerbOwner_Charged>();
            if (compCharged != null)
            {
                // Uses up one charge of a charged verb owner.
                compCharged.UsedOnce();
            }
        }
        this.lastShotTick = Find.TickManager.TicksGame;
        // By default the caster is the instigator and the equipment the launcher. For a manned
        // turret, the manning pawn becomes the instigator and the turret the launcher.
        Thing instigator = this.caster;
        Thing launcher = this.EquipmentSource;
        CompMannable compMannable = this.caster.TryGetComp<CompMannable>();
        if (compMannable?.ManningPawn != null)
        {
            instigator = compMannable.ManningPawn;
            launcher = this.caster;
        }
        Vector3 drawPos = this.caster.DrawPos;
        Projectile projectile = (Projectile)GenSpawn.Spawn(def, shootLine.Source, this.caster.Map, WipeMode.Vanish);
        CompUniqueWeapon compUniqueWeapon;
        // For each unique weapon trait, a damage override replaces the previous one, so the last
        // trait with an override wins. Extra damages are appended, and the list is created on
        // first use.
        if (launcher.TryGetComp(out compUniqueWeapon))
        {
            foreach (WeaponTraitDef weaponTraitDef in compUniqueWeapon.TraitsListForReading)
            {
                if (weaponTraitDef.damageDefOverride != null)
                {
                    projectile.damageDefOverride = weaponTraitDef.damageDefOverride;
                }
                if (!weaponTraitDef.extraDamages.NullOrEmpty())
                {
                    if (projectile.extraDamages == null)
                    {
                        projectile.extraDamages = new List<ExtraDamage>();
                    }
                    projectile.extraDamages.AddRange(weaponTraitDef.extraDamages);
                }
            }
        }
        // Mode 1: one meteor, spawned on the caster's cell, with that cell as root and the target
        // cell as core.
        if (shootMode == 1)
        {
            projectile.Destroy(DestroyMode.Vanish);
            if (this.currentTarget.HasThing && this.currentTarget.Thing.Map != this.caster.Map)
            {
                return false;
            }
            Thing thing = ThingMaker.MakeThing(ThingDefOf.TH_Meteor, null);
            // These are set before GenSpawn.Spawn so they are in place when the thing's spawn code
            // runs.
            thing.TryGetComp<CompDanmakuSource>().core = this.currentTarget.Cell;
            thing.TryGetComp<CompDanmakuSource>().root = this.caster.Position;
            // Heading: the negated angle from the caster's cell to the target cell.
            thing.TryGetComp<CompDanmakuSource>().angle = -this.caster.Position.ToVector2().AngleTo(this.currentTarget.Cell.ToVector2());
            // Null when the caster is not a pawn.
            thing.TryGetComp<CompDanmakuSource>().pawn = this.caster as Pawn;
            GenSpawn.Spawn(thing, this.caster.Position, this.caster.Map);
            return true;
        }
        else if (shootMode == 2)
        {
            projectile.Destroy(DestroyMode.Vanish);
            if (this.currentTarget.HasThing && this.currentTarget.Thing.Map != this.caster.Map)
            {
                return false;
            }
            // All six things get identical data, so any spread among them has to come from the
            // spawned things themselves.
            for (int i = 0; i < 6; i++)
            {
                Thing thing = ThingMaker.MakeThing(ThingDefOf.TH_Comet, null);
                thing.TryGetComp<CompDanmakuSource>().core = this.currentTarget.Cell;
                thing.TryGetComp<CompDanmakuSource>().root = this.caster.Position;
                thing.TryGetComp<CompDanmakuSource>().angle = -this.caster.Position.ToVector2().AngleTo(this.currentTarget.Cell.ToVector2());
                thing.TryGetComp<CompDanmakuSource>().pawn = this.caster as Pawn;
                GenSpawn.Spawn(thing, this.caster.Position, this.caster.Map);
            }
            return true;
        }
        else if (shootMode == 3)
        {
            def = ThingDefOf.TH_Meteorolite;
            // A forced miss applies only when the miss radius exceeds 0.5. For a pawn instigator
            // the radius is scaled, then adjusted for the distance to the target.
            if (this.verbProps.ForcedMissRadius > 0.5f)
            {
                float missRadius = this.verbProps.ForcedMissRadius;
                if (instigator is Pawn pawn)
                {
                    missRadius *= this.verbProps.GetForceMissFactorFor(launcher, pawn);
                }
                float adjustedMissRadius = VerbUtility.CalculateAdjustedForcedMiss(missRadius, this.currentTarget.Cell - this.caster.Position);
                if (adjustedMissRadius > 0.5f)
                {
                    IntVec3 forcedMissTarget = base.GetForcedMissTarget(adjustedMissRadius);
                    // When the forced-miss cell differs from the target, the shot goes there. Half
                    // the time it may hit anything, otherwise only world objects, and non-target
                    // pawns are removed when they cannot be hit now.
                    if (forcedMissTarget != this.currentTarget.Cell)
                    {
                        ProjectileHitFlags missFlags = ProjectileHitFlags.NonTargetWorld;
                        if (Rand.Chance(0.5f))
                        {
                            missFlags = ProjectileHitFlags.All;
                        }
                        if (!this.canHitNonTargetPawnsNow)
                        {
                            missFlags &= ~ProjectileHitFlags.NonTargetPawns;
                        }
                        projectile.Launch(instigator, drawPos, forcedMissTarget, this.currentTarget, missFlags, this.preventFriendlyFire, launcher, null);
                        return true;
                    }
                }
            }
            ShotReport shotReport = ShotReport.HitReportFor(this.caster, this, this.currentTarget);
            Thing randomCoverToMissInto = shotReport.GetRandomCoverToMissInto();
            ThingDef targetCoverDef = randomCoverToMissInto?.def;
            // If the verb can go wild and the aim roll fails, the destination is moved off target.
            // The check tells ChangeDestToMissWild whether the projectile flies overhead.
            if (this.verbProps.canGoWild && !Rand.Chance(shotReport.AimOnTargetChance_IgnoringPosture))
            {
                bool hasProjectileProperties;
                if (projectile == null)
                {
                    hasProjectileProperties = false;
                }
                else
                {
                    hasProjectileProperties = (projectile.def?.projectile != null);
                }
                bool flyOverhead = hasProjectileProperties && projectile.def.projectile.flyOverhead;
                shootLine.ChangeDestToMissWild(shotReport.AimOnTargetChance_StandardTarget, flyOverhead, this.caster.Map);
                ProjectileHitFlags wildFlags = ProjectileHitFlags.NonTargetWorld;
                // Half the time, a wild shot may also hit non-target pawns.
                if (Rand.Chance(0.5f) && this.canHitNonTargetPawnsNow)
                {
                    wildFlags |= ProjectileHitFlags.NonTargetPawns;
                }
                projectile.Launch(instigator, drawPos, shootLine.Dest, this.currentTarget, wildFlags, this.preventFriendlyFire, launcher, targetCoverDef);
                return true;
            }
            // A target that can use cover and fails the pass-cover roll has the shot sent into a
            // random piece of cover.
            if (this.currentTarget.Thing != null && this.currentTarget.Thing.def.CanBenefitFromCover && !Rand.Chance(shotReport.PassCoverChance))
            {
                ProjectileHitFlags coverFlags = ProjectileHitFlags.NonTargetWorld;
                if (this.canHitNonTargetPawnsNow)
                {
                    coverFlags |= ProjectileHitFlags.NonTargetPawns;
                }
                projectile.Launch(instigator, drawPos, randomCoverToMissInto, this.currentTarget, coverFlags, this.preventFriendlyFire, launcher, targetCoverDef);
                return true;
            }
            // Direct hit on the intended target. Non-target pawns are added when allowed, and
            // world objects are added when aiming at a cell or at a thing that fills its cell
            // fully.
            ProjectileHitFlags hitFlags = ProjectileHitFlags.IntendedTarget;
            if (this.canHitNonTargetPawnsNow)
            {
                hitFlags |= ProjectileHitFlags.NonTargetPawns;
            }
            if (this.currentTarget.Thing == null || this.currentTarget.Thing.def.Fillage == FillCategory.Full)
            {
                hitFlags |= ProjectileHitFlags.NonTargetWorld;
            }
            // Aim at the thing itself when there is one, else at the end of the shoot line.
            if (this.currentTarget.Thing != null)
            {
                projectile.Launch(instigator, drawPos, this.currentTarget, this.currentTarget, hitFlags, this.preventFriendlyFire, launcher, targetCoverDef);
            }
            else
            {
                projectile.Launch(instigator, drawPos, shootLine.Dest, this.currentTarget, hitFlags, this.preventFriendlyFire, launcher, targetCoverDef);
            }
        }
        // Mode 3's direct hit and any mode outside 1 to 3 reach this point, and both report the
        // shot as taken.
        return true;
    }

}
