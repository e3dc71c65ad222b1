/*
 * Editor marker for a mob spawn: a specific mob or category, chance, stage, difficulty, and mobs
 * spawned.
 */
using UnityEngine;

public class RoomMobSpawn : MonoBehaviour 
{
    public bool SpecificMob;
    public string MobID = string.Empty;
    public int CategoryID = -1;
    [Range(0, 1)]
    public float SpawnChance = 1;
    public EMobStage MobStage;
    [Range(0, 10)]
    public float Difficulty;

    [HideInInspector]
    public Mob[] SpawnedMobs;
}
