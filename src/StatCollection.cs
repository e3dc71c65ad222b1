/*
 * Maps each EStatType to one stat object. The subclass's initStats creates its stats first. Each
 * enum value still missing then gets a plain BaseStat and a warning. Vital stats are also listed
 * so they can be frozen or unfrozen together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class StatCollection
{
    private Dictionary<EStatType, BaseStat> m_statDict;

    private List<VitalStat> m_vitalStats;

    protected abstract void initStats();

    protected StatCollection()
    {
        m_statDict = new Dictionary<EStatType, BaseStat>();
        m_vitalStats = new List<VitalStat>();

        // Runs from the base constructor, so a subclass's initStats executes before that
        // subclass's constructor body.
        initStats();
        createRemainingStats();
    }

    void createRemainingStats()
    {
        var enumValues = Enum.GetValues(typeof(EStatType));
        foreach (EStatType statType in enumValues)
        {
            if (getStat(statType) == null)
            {
                Debug.LogWarning("StatCollection need to create missing stat [" + statType + "] ...");
                createStat<BaseStat>(statType);
            }
        }
    }


    /// <summary>
    /// Returns null when the type has no stat.
    /// </summary>
    public BaseStat getStat(EStatType statType)
    {
        BaseStat retVal;
        m_statDict.TryGetValue(statType, out retVal);
        return retVal;
    }

	/// <summary>
	/// Returns null both for a missing stat and for a stat that is not a T.
	/// </summary>
	public T getStat<T>(EStatType statType) where T : BaseStat
	{
		return getStat(statType) as T;
    }

    protected T createStat<T>(EStatType statType) where T : BaseStat
    {
        var newStat = Activator.CreateInstance<T>();
        // A duplicate is logged, then Dictionary.Add throws ArgumentException, so the second stat
        // is never stored.
        if (m_statDict.ContainsKey(statType))
        {
            Debug.LogError("Duplicate stat: " + statType);
        }
        m_statDict.Add(statType, newStat);

        if (newStat is VitalStat)
        {
            m_vitalStats.Add(newStat as VitalStat);
        }

        return newStat;
    }

    public void FreezeVitalStats()
    {
        foreach (var st in m_vitalStats)
            st.Freezed = true;
    }

    public void UnfreezeVitalStats()
    {
        foreach (var st in m_vitalStats)
            st.Freezed = false;
    }
}
