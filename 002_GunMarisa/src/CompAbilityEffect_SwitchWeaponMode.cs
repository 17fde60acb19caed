/*
 * Lets an ability cycle a weapon's fire mode. The equippable comp holds the mode, starting at 1,
 * and the ability effect advances it on every equipped GunMarisa of the chosen pawns, wrapping
 * from 3 back to 1. Which pawns are changed follows the self and target flags of the ability's
 * properties.
 */
using Verse;
using RimWorld;
using UnityEngine;
using Verse.AI;


namespace GunMarisa;

public class CompProperties_EquippableAbilityWithDifferentMode : CompProperties
{
    public AbilityDef abilityDef;

    public CompProperties_EquippableAbilityWithDifferentMode()
    {
        // Binds these properties to the comp class that holds the mode.
        compClass = typeof(CompEquippableAbilityWithDifferentMode);
    }
}
public class CompEquippableAbilityWithDifferentMode : CompEquippable
{
    /// <summary>
    /// Fire mode read by the verb on each shot; ApplyInner keeps it within 1 to 3.
    /// </summary>
    public int mode = 1;

    /// <summary>
    /// Hands the props' switch ability to the pawn that equips the weapon.
    /// </summary>
    public override void Notify_Equipped(Pawn pawn)
    {
        base.Notify_Equipped(pawn);
        pawn.abilities.GainAbility(((CompProperties_EquippableAbilityWithDifferentMode)props).abilityDef);
    }
}
public class CompAbilityEffect_SwitchWeaponMode : CompAbilityEffect_WithDuration
{
    private Game game;
    /// <summary>
    /// Reads props as CompProperties_AbilityGiveHediff to reuse its flags, so the ability's comp
    /// properties must be of that type.
    /// </summary>
    public new CompProperties_AbilityGiveHediff Props => (CompProperties_AbilityGiveHediff)this.props;
    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);

        // Nothing changes when ignoreSelf is set and the target is the caster.
        bool ignore = this.Props.ignoreSelf && target.Pawn == this.parent.pawn;
        if (!ignore)
        {
            bool applyToT = !this.Props.onlyApplyToSelf && this.Props.applyToTarget;
            if (applyToT)
            {
                this.ApplyInner(target.Pawn, this.parent.pawn);
            }

            bool applyToC = this.Props.applyToSelf || this.Props.onlyApplyToSelf;
            if (applyToC)
            {
                this.ApplyInner(this.parent.pawn, target.Pawn);
            }
        }
    }
    /// <summary>
    /// 让持有的武器切换到下一个模式（1到3循环）
    /// </summary>
    protected void ApplyInner(Pawn target, Pawn other)
    {
        for (int i = 0; i < target.equipment.AllEquipmentListForReading.Count; i++)
        {
            var equip = target.equipment.AllEquipmentListForReading[i];

            if(equip.def == ThingDefOf.GunMarisa)
            {
                // For example, 3 + 1 = 4 exceeds 3 and wraps to 1.
                equip.TryGetComp<CompEquippableAbilityWithDifferentMode>().mode += 1;
                if(equip.TryGetComp<CompEquippableAbilityWithDifferentMode>().mode > 3)
                {
                    equip.TryGetComp<CompEquippableAbilityWithDifferentMode>().mode = 1;
                }
            }
        }
    }
}
