/// <summary>
/// Level is a ushort while the XP values are uints, so received XP is never negative.
/// </summary>
public interface ILevelable
{

	//current level
	ushort Level
	{
		get;
	}


	//remaining to level up
	uint RemainingXP
	{
		get;
	}

	//amount of xp max till next level up
	uint XPForLevelUp
	{
		get;
	}


	//receive xp
	void receiveXP(uint xp);

}
