/// <summary>
/// The requirement is a ushort, so it can never be negative.
/// </summary>
public interface ILevelDependent
{
	//Required level
	ushort LevelRequirement
	{
		get;
	}
}
