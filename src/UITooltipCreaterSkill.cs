/*
 * Builds a skill tooltip from a LivingSkill: its name, level and XP progress, then a requirement
 * or cost row for each property that applies, then the skill's own tooltip lines and hints.
 */
using TMPro;
using UnityEngine;

public class UITooltipCreaterSkill : UITooltipCreaterBase
{
    public override void prepareTooltip(LivingSkill skill)
    {
        Color descriptionColor = new Color(0.665f, 0.665f, 0.665f, 1.00f);

        AddTitle(skill.getName(), RarityHelper.getColorFromRarity(skill.getRarity(), 1.00f));
        // XPProgress is printed as a whole percentage, e.g. 0.456 gives 46%.
        AddTwoColumns(CUtils.Format(UIManager.GetLngInterface("LevelValue"), skill.Level), CUtils.Format("{0:0%}", skill.XPProgress));

        AddSpacer();
        
        // Each row appears only when it applies: a needed weapon or offhand type other than None,
        // more than one target, or a cost, cooldown or cast time above 0.
        if (skill.NeededMainhandType != EWeaponType.None)           AddTwoColumns(UIManager.GetLngInterface("Tooltip.NeedMainhand"), UIManager.GetLngInterface(skill.NeededMainhandType.ToString()));
        if (skill.NeededOffhandType != EOffhandType.None)           AddTwoColumns(UIManager.GetLngInterface("Tooltip.NeedOffhand"), UIManager.GetLngInterface(skill.NeededOffhandType.ToString()));
        if (skill.MaxTargets > 1)                                   AddTwoColumns(UIManager.GetLngInterface("Tooltip.MaxTargets"), skill.MaxTargets.ToString());
        if (skill.CostHealth > 0f)                                  AddTwoColumns(UIManager.GetLngInterface("Tooltip.CostHealth"), "<color=red>" + skill.CostHealth + "</color>");
        if (skill.CostStamina > 0f)                                 AddTwoColumns(UIManager.GetLngInterface("Tooltip.CostStamina"), "<color=yellow>" + skill.CostStamina + "</color>");
        if (skill.CostAdrenaline > 0f)                              AddTwoColumns(UIManager.GetLngInterface("Tooltip.CostAdrenaline"), "<color=orange>" + skill.CostAdrenaline + "</color>");
        if (skill.CostFocus > 0f)                                   AddTwoColumns(UIManager.GetLngInterface("Tooltip.CostFocus"), "<color=green>" + skill.CostFocus + "</color>");
        if (skill.CostMana > 0f)                                    AddTwoColumns(UIManager.GetLngInterface("Tooltip.CostMana"), "<color=#53beee>" + skill.CostMana + "</color>");
        if (skill.CooldownTime > 0f)                                AddTwoColumns(UIManager.GetLngInterface("Tooltip.Cooldown"), skill.CooldownTime.ToString() + "s");
        // A cast time also adds the preparation hint below its row.
        if (skill.CastTime > 0f)
        {
            AddTwoColumns(UIManager.GetLngInterface("Tooltip.Preparation"), skill.CastTime.ToString() + "s");
            AddSpacer();
            AddDescription(UIManager.GetLngInterface("Tooltip.PreparationHint"), descriptionColor);
        }

        AddSpacer();

        // The no-crystals warning shows only when UsedPowerCrystals is exactly 0.
        if (skill.UsedPowerCrystals == 0)
        {
            AddLine(UIManager.GetLngInterface("Tooltip.NoPowerCrystals"), Color.yellow);
        }

        AddSpacer();

        var lines = skill.getTooltipLines();

        // Null or empty lines from getTooltipLines are skipped rather than drawn as blank rows.
        foreach (var item in lines)
        {
            if (string.IsNullOrEmpty(item))
                continue;

            AddLine(item, Color.white);
        }

        // The skill hint is added only for skills with a positive XPGain.
        if (skill.XPGain > 0)
        {
            AddSpacer();
            AddDescription(UIManager.GetLngInterface("Tooltip.SkillHint"), descriptionColor);
        }
    }
}
