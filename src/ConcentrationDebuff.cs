/// <summary>
/// Adds the current stack count to the living's crit chance as one additive modifier, updates it as
/// stacks change and removes it on deactivation.
/// </summary>
[FactoryObject("Concentration", 9)]
public class ConcentrationDebuff : BaseStackableBuff
{ 
	public ConcentrationDebuff(string name, int id) : base(name, id) {}

	StatModifierBase m_modifier;
	ModifiableStat m_modStat;

	protected override void OnActivateStackableEffect()
	{
		m_modStat = myLiving.getStat(EStatType.CritChance) as ModifiableStat;

		m_modifier = new StatModifierBaseAdd(CurrentStacks, true);
		m_modStat.addModifier(m_modifier, true);
	}

	protected override void OnStackUpdate()
	{
		// Changes the existing modifier in place; it exists only after activation.
		m_modifier.Value = CurrentStacks;
	}

	protected override void OnDeactivateStackableEffect()
	{
		m_modStat.removeModifier(m_modifier, true);
	}
}
