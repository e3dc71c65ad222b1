/// <summary>
/// Unique stat buff that keeps StatBuff's stat behaviour but shows the shared food icon and food
/// header.
/// </summary>
[FactoryObject("FoodXP", 18)]
public class FoodXPBuff : StatBuff
{
    public FoodXPBuff(string name, int id): base(name, id)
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
}
