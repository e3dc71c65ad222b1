/// <summary>
/// SetSpawnPoint and Respawn take no arguments, so the implementer keeps the spawn point.
/// </summary>
public interface IRespawnable
{
	//Object is dead
	bool IsDead
	{
		get;
	}


	void SetSpawnPoint();

	void Respawn();

}
