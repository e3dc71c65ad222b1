/*
 * Stackable effect that adds a CritDamage modifier equal to the stack count, keeps its value in
 * step with the stacks, and removes that same modifier instance on deactivation.
 */
using UnityEngine;

[FactoryObject("Fury", 11)]
public class FuryDebuff : BaseStackableBuff
{
    private StatModifierBase m_modifier;
    private ModifiableStat m_modStat;

	public FuryDebuff(string name, int id): base(name, id)
	{
	}

    protected override void OnActivateStackableEffect()
    {
        m_modStat = myLiving.getStat(EStatType.CritDamage) as ModifiableStat;
        m_modifier = new StatModifierBaseAdd(CurrentStacks, true);
        m_modStat.addModifier(m_modifier, true);
    }
    protected override void OnStackUpdate()
    {
        m_modifier.Value = CurrentStacks;
    }
    protected override void OnDeactivateStackableEffect()
    {
        // Relies on the fields set at activation.
        m_modStat.removeModifier(m_modifier, true);
    }
}
