/// <summary>
/// Stackable effect that adds the stack count to the Attackspeed stat through one modifier, which
/// is updated in place as stacks change and removed on deactivation.
/// </summary>
[FactoryObject("Quickness", 14)]
public class QuicknessDebuff : BaseStackableBuff
{
    private StatModifierBase m_modifier;
    private ModifiableStat m_modStat;

	public QuicknessDebuff(string name, int id): base(name, id)
	{
	}

	protected override void OnActivateStackableEffect()
    {
        m_modStat = myLiving.getStat(EStatType.Attackspeed) as ModifiableStat;
        // Stored so this exact instance can be updated and later removed.
        m_modifier = new StatModifierBaseAdd(CurrentStacks, true);
        m_modStat.addModifier(m_modifier, true);
    }
    protected override void OnStackUpdate()
    {
        m_modifier.Value = CurrentStacks;
    }
    protected override void OnDeactivateStackableEffect()
    {
        m_modStat.removeModifier(m_modifier, true);
    }
}
