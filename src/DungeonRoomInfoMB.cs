/*
 * Inspector data for one dungeon room; RoomInfo builds a fresh DungeonRoomInfo copy on each read.
 */
using UnityEngine;

public class DungeonRoomInfoMB : MonoBehaviour
{
    public bool IsEntranceRoom;
    public bool IsNormalRoom;
    public bool IsEndRoom;
    public int SizeX;
    public int SizeY;
    public Vector2 EntrancePosition;
    public EDirection EntranceDirection;
    public Vector2[] DoorList;

    public DungeonRoomInfo RoomInfo { get { return new DungeonRoomInfo(this); } }
}
