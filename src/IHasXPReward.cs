/// <summary>
/// XPAmount is a uint, and the aggroed players come back as an array.
/// </summary>
public interface IHasXPReward
{
	//Amount of xp
	uint XPAmount
	{
		get;
	}


	//Get all aggroed Player
	Player[] getAllAggroedPlayer();
}
