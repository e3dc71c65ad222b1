/// <summary>
/// Food stat buff that treats Strength as a placeholder for the damage stat. On activation, a
/// player's Strength entry is swapped for the main damage stat of the player's class and skill
/// tree. While the type is still Strength, the tooltips show a generic damage-stat label instead of
/// a stat name. Any other stat type falls through to StatBuff unchanged.
/// </summary>
[FactoryObject("Food", 7)]
public class FoodBuff : StatBuff
{
	public FoodBuff(string name, int id): base(name, id)
	{
	}

	public override bool IsUniqueBuff
	{
        get { return true; }
	}

	public override string IconID
	{
        get { return "BuffFood"; }
	}

	public override string getTooltipHeader()
	{
        return UIManager.GetLngSkills("FoodBuff.Name");
	}

    protected override void OnActivateEffect()
    {
        if(myStatType == EStatType.Strength)
        {
            Player player = myLiving as Player;
            if(player != null)
            {
                // The swap must come before base activation, which looks up the stat by
                // myStatType. After the swap, the Strength tooltip branches no longer match for
                // this player.
                myStatType = ClassHelper.getMainDamageStat(player.PlayerClass, player.Skilltree);
            }
        }

        base.OnActivateEffect();
    }

    public override string getSkillTooltipLine()
    {
        if(myStatType == EStatType.Strength)
        {
            return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "AddStat.DescSelf" : "AddStat.Desc"), Duration, UIManager.GetLngSkills("AddStat.DamageStat"), myValue, StatHelper.isPercentageStat(myStatType) ? "%" : string.Empty);
        }

        return base.getSkillTooltipLine();
    }

    public override string getTooltipLine()
    {
        if (myStatType == EStatType.Strength)
        {
            return CUtils.Format(UIManager.GetLngSkills("Stat.Desc"), UIManager.GetLngSkills("Stat.DamageStat"), myValue, StatHelper.isPercentageStat(myStatType) ? "%" : string.Empty);
        }

        return base.getTooltipLine();
    }
}
