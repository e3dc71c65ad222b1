/// <summary>
/// Stackable effect on Attackspeed that uses a StatModifierBaseRem sized to the stack count,
/// updates it as stacks change and removes it on deactivation.
/// </summary>
[FactoryObject("Slowness", 15)]
public class SlownessDebuff : BaseStackableBuff
{
    private StatModifierBase m_modifier;
    private ModifiableStat m_modStat;

	public SlownessDebuff(string name, int id): base(name, id)
	{
	}

	protected override void OnActivateStackableEffect()
    {
        m_modStat = myLiving.getStat(EStatType.Attackspeed) as ModifiableStat;
        m_modifier = new StatModifierBaseRem(CurrentStacks, true);
        m_modStat.addModifier(m_modifier, true);
    }
    protected override void OnStackUpdate()
    {
        // Adjusts the stored instance in place.
        m_modifier.Value = CurrentStacks;
    }
    protected override void OnDeactivateStackableEffect()
    {
        m_modStat.removeModifier(m_modifier, true);
    }
}
