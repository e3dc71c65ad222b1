/*
 * Recover-over-time buff marked unique, whose header comes from the FoodRecover.Name text instead
 * of the skill name.
 */
using UnityEngine.UI;

[FactoryObject("FoodRecoverOverTime", 17)]
public class FoodRecoverOverTimeBuff : RecoverOverTimeBuff
{
	public FoodRecoverOverTimeBuff(string name, int id) : base(name, id) {}

	public override bool IsUniqueBuff
	{
		get
		{
			return true;
		}
	}
	public override string getTooltipHeader()
	{
		return UIManager.GetLngSkills("FoodRecover.Name");
	}
}
