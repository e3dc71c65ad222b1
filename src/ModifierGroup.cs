/*
 * Keeps at most one modifier per stat type and lets callers add amounts into it. It attaches the
 * modifiers to a target StatCollection and moves them when the target changes. It passes false to
 * addModifier and removeModifier and refreshes stats only in sendUpdate. Stats cleared of
 * modifiers are queued, so a later update still refreshes them.
 */
using System;
using System.Collections.Generic;

public class ModifierGroup
{
    /// <summary>
    /// The T given in the first AddValue for a stat fixes that modifier's class; later calls with
    /// another T add into the existing one.
    /// </summary>
    private Dictionary<EStatType, StatModifierBase> m_allModifiers;
    /// <summary>
    /// Stat types whose modifiers were removed and still await a refresh; repeated Clear(false)
    /// calls can queue a type twice.
    /// </summary>
    private List<EStatType> m_StatsForNextUpdate;
    private StatCollection myCollection;

    public ModifierGroup()
    {
        m_allModifiers = new Dictionary<EStatType, StatModifierBase>();
        m_StatsForNextUpdate = new List<EStatType>();
    }

    public ModifierGroup(StatCollection target) : this()
	{
        myCollection = target;
    }
	
    public void AddValue<T>(EStatType stat, float value) where T : StatModifierBase
    {
        // Zero and negative amounts are ignored, so AddValue never lowers a modifier.
        if (value <= 0) 
            return;
        StatModifierBase v;
		if (m_allModifiers.TryGetValue(stat, out v))
        {
            // NoUpdate silences the modifier's OnValueChange for this increment; an existing 5
            // plus 3 becomes 8 with no event.
            v.NoUpdate = true;
            v.Value += value;
            v.NoUpdate = false;
        }
        else
        {
            // T needs a constructor taking one float; with no collection yet, the modifier waits
            // for ApplyModifier to attach it.
            v = (StatModifierBase)Activator.CreateInstance(typeof(T), value);
            if (myCollection != null)
            {
                myCollection.getStat<ModifiableStat>(stat).addModifier(v, false);
            }
            m_allModifiers.Add(stat, v);
        }
    }

    public void Clear()
    {
        Clear(true);
    }

    /// <summary>
    /// Detaches every modifier and queues its stat type. With update false, sendUpdate can refresh
    /// those stats later.
    /// </summary>
    public void Clear(bool update)
    {
        foreach (var m in m_allModifiers)
        {
            if (myCollection != null)
            {
                myCollection.getStat<ModifiableStat>(m.Key).removeModifier(m.Value, false);
            }
            m_StatsForNextUpdate.Add(m.Key);
        }
        m_allModifiers.Clear();
        if (update)
        {
            sendUpdate();
        }
    }

    /// <summary>
    /// Moves every modifier from the current collection to collection, and a null collection
    /// detaches them. The first update still targets the old collection and keeps the queue. The
    /// second runs against the new collection and empties the queue.
    /// </summary>
    public void ApplyModifier(StatCollection collection)
    {
        foreach (var m in m_allModifiers)
        {
            if (myCollection != null)
            {
                myCollection.getStat<ModifiableStat>(m.Key).removeModifier(m.Value, false);
            }
            if (collection != null)
            {
                collection.getStat<ModifiableStat>(m.Key).addModifier(m.Value, false);
            }
        }
        sendUpdate(false);

        myCollection = collection;

        sendUpdate();
    }

    public void sendUpdate()
    {
        sendUpdate(true);
    }

    /// <summary>
    /// Refreshes each stat that has a modifier and drops it from the queue so it is not refreshed
    /// twice, then refreshes the rest of the queue. With no collection it returns and leaves the
    /// queue intact.
    /// </summary>
    private void sendUpdate(bool clearUpdateList)
    {
        if (myCollection == null)
        {
            return;
        }
        foreach (var m in m_allModifiers)
        {
            myCollection.getStat<ModifiableStat>(m.Key).updateModifiers();
            m_StatsForNextUpdate.Remove(m.Key);
        }
        foreach (var s in m_StatsForNextUpdate)
        {
            myCollection.getStat<ModifiableStat>(s).updateModifiers();
        }
        
        if (clearUpdateList)
        {
            m_StatsForNextUpdate.Clear();
        }
    }
}
