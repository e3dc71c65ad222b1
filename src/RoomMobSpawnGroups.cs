/*
 * Per-category spawn caps for a room, plus the boss group's ID.
 */
using UnityEngine;

public class RoomMobSpawnGroups : MonoBehaviour
{
    public int[] MaxSpawnsPerCategory;
    public int IDForBossGroup = -1;
}
