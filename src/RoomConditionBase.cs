/*
 * Base for room conditions, with helpers that append every RoomEventBase component found on one or
 * several GameObjects to a caller's list.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class RoomConditionBase : RoomInitObject
{
    protected RoomConditionBase() { }

    protected void addBaseEventsToList(List<RoomEventBase> list, GameObject[] gos)
    {
        foreach (GameObject go in gos)
        {
            addBaseEventsToList(list, go);
        }
    }

    protected void addBaseEventsToList(List<RoomEventBase> list, GameObject go)
    {
        // Duplicates are not filtered, so calling twice adds the same events twice.
        var events = go.GetComponents<RoomEventBase>();
        foreach (var bEvent in events)
        {
            list.Add(bEvent);
        }
    }
}
