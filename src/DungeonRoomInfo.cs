/*
 * Copy of a room's editor settings taken from a DungeonRoomInfoMB. It answers entrance and door
 * queries for a room placed with a given rotation by handing the stored values and Size to CUtils
 * rotation helpers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DungeonRoomInfo
{
    public string ID;
    public bool IsEntranceRoom;
    public bool IsNormalRoom;
    public bool IsEndRoom;
    public Index2D Size;
    Vector2 m_entrancePosition;
    EDirection m_entranceDirection;
    Index2D[] m_doorList;

    public GameObject RoomPrefab;

    public DungeonRoomInfo(DungeonRoomInfoMB driMB)
    {
        ID = driMB.gameObject.name;
        IsEntranceRoom = driMB.IsEntranceRoom;
        IsNormalRoom = driMB.IsNormalRoom;
        IsEndRoom = driMB.IsEndRoom;
        Size = new Index2D(driMB.SizeX, driMB.SizeY);
        m_entrancePosition = driMB.EntrancePosition;
        m_entranceDirection = driMB.EntranceDirection;
        // Doors go into a new array, so shuffling here leaves the component's DoorList untouched.
        m_doorList = new Index2D[driMB.DoorList.Length];
        for (int i = 0; i < m_doorList.Length; i++)
            m_doorList[i] = new Index2D(driMB.DoorList[i]);
    }

    public Vector2 getEntrancePosition(int rotation)
    {
        return CUtils.TransformPointWithRotation(m_entrancePosition, Size, rotation);
    }

    public EDirection getEntranceDirection(int rotation)
    {
        return CUtils.TransformDirectionWithRotation(m_entranceDirection, rotation);
    }

    public IEnumerable<Index2D> getDoorList(int rotation)
    {
        // Lazy: each enumeration applies the rotation again and follows the array's current order,
        // so any earlier shuffle is reflected.
        foreach (Index2D ind in m_doorList)
            yield return CUtils.TransformPointWithRotation(ind, Size, rotation);
    }

    public void shuffleDoorList(System.Random rnd)
    {
        // Hands the same array that getDoorList reads, along with rnd, to CUtils.Shuffle.
        CUtils.Shuffle(m_doorList, rnd);
    }
}
