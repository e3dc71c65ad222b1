/*
 * Base component initialised by the dungeon with an ID, the owning dungeon, a room rotation and a
 * saved state byte, which then hands off to the subclass OnInit.
 */
using UnityEngine;
using System;

public abstract class RoomInitObject : MonoBehaviour
{
    public EventHandler OnStateChanged;

    public string UniqueID;

    protected DungeonGeneratorBase myDungeon;
    protected float myRoomRotation;
    byte m_myState;
    public byte MyState
    {
        get
        {
            return m_myState;
        }
        set
        {
            m_myState = value;
            if(OnStateChanged != null)
                OnStateChanged(this, null);
        }
    }

    protected RoomInitObject()
    {

    }


    public virtual void Init(string uniqueID, DungeonGeneratorBase dungeon, float roomRotation, byte state)
    {
        UniqueID = uniqueID;
        myDungeon = dungeon;
        myRoomRotation = roomRotation;
        // Writes the field directly, so the initial state does not raise OnStateChanged.
        m_myState = state;
        OnInit();
    }

    protected abstract void OnInit();
}
