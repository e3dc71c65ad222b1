/*
 * Timed buff that applies one modifier to one stat of its holder. OnInit reads the stat type and
 * amount from the skill parameters and caches the skill's icon and name. Activation attaches the
 * modifier, and deactivation detaches the same instance. The same fields feed the tooltips and a
 * token round-trip that saves and restores the buff.
 */
using System;

[FactoryObject("Stat", 6)]
public class StatBuff : BaseBuff
{
    private ModifiableStat m_modifiableStat;
    private StatModifierBase m_statModifier;

    protected float myValue;
    private string myIconID;
    private string myName;
    protected EStatType myStatType;

	public StatBuff(string name, int id): base(name, id)
	{
	}

	public override string IconID
	{
        get { return myIconID; }
	}

    /// <summary>
    /// Override point for the modifier type; the base builds a StatModifierBaseAdd from the value.
    /// </summary>
    protected virtual StatModifierBase getStatModifier(float value)
    {
        return new StatModifierBaseAdd(value);
    }

    protected override bool OnInit(SerializableDataHolder parameter)
    {
        myIconID = mySkill.IconID;
        myName = mySkill.getName();

        SerializableDataHolder.DependentFloat stat = parameter.getNextDFloat();
        if(stat == null)
        {
            return false;
        }
        // The parameter carries the enum as a float: a FinalValue of 4.0, or 4.7 after truncation,
        // maps to enum value 4.
        myStatType = (EStatType)(int)stat.FinalValue;

        SerializableDataHolder.DependentFloat value = parameter.getNextDFloat();
        if(value == null)
        {
            return false;
        }
        myValue = value.FinalValue;

        return true;
    }

    protected override void OnActivateEffect()
    {
        m_modifiableStat = myLiving.getStat(myStatType) as ModifiableStat;
        m_statModifier = getStatModifier(myValue);
        m_modifiableStat.addModifier(m_statModifier, true);
    }
    protected override void OnDeactivateEffect()
    {
        m_modifiableStat.removeModifier(m_statModifier, true);
    }

    public override string getSkillTooltipLine()
    {
        // Placeholders in order: duration, localized stat name, value, and a percent sign only for
        // percentage stats.
        return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "AddStat.DescSelf" : "AddStat.Desc"), Duration, UIManager.GetLngInterface(myStatType.ToString()), myValue, StatHelper.isPercentageStat(myStatType) ? "%" : string.Empty);
    }
    public override string getTooltipHeader()
    {
        return myName;
    }
    public override string getTooltipLine()
    {
        return CUtils.Format(UIManager.GetLngSkills("Stat.Desc"), UIManager.GetLngInterface(myStatType.ToString()), myValue, StatHelper.isPercentageStat(myStatType) ? "%" : string.Empty);
    }

    public override BuffDataToken SerializeBuffData()
    {
        // Packs the icon ID and the name into one string joined by "||", which DeserializeBuffData
        // splits again.
        return new BuffDataToken((int)myStatType, myValue, myIconID + "||" + myName);
    }

    public override void DeserializeBuffData(BuffDataToken token)
    {
        myStatType = (EStatType)token.intData;
        myValue = token.floatData;

        // Missing pieces fall back to empty strings instead of failing.
        string[] tempString = token.stringData.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
        myIconID = tempString.Length > 0 ? tempString[0] : string.Empty;
        myName = tempString.Length > 1 ? tempString[1] : string.Empty;
    }
}
