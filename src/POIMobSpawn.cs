using UnityEngine;

public class POIMobSpawn : MonoBehaviour {

	public bool SpecificMob;
	public string UniqueMobID = string.Empty; //e.g. to spawn a boss at a special place, also use a bossroom for this!
	/// <summary>
	/// Empty means a random mob is chosen.
	/// </summary>
	public string MobID = string.Empty;  //set this to Badger to force to spawn a badger instead of a random mob
	public EMobStage MobStage;
	[Range(0, 10)]
	public float Difficulty;
	[Range(0, 1f)]
	public float SpawnChance = 1; //Chance this mob will spawn
	/// <summary>
	/// Filled at runtime with the mobs that were spawned. Not shown in the inspector.
	/// </summary>
	[HideInInspector] public Mob[] SpawnedMobs = null;
}
