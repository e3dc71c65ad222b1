/// <summary>
/// The contract only reads the cooldown length and the shared ID.
/// </summary>
public interface ICooldownable
{

	//Cooldowntime of object in seconds
	float CooldownTime
	{
		get;
	}

	//Shared cooldown id
	string SharedCooldownID
	{
		get;
	}

}
