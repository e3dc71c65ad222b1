/*
 * Keeps inactive GameObjects in lists keyed by an integer id so callers can reuse them instead of
 * creating new ones. AddObject detaches and stores objects, up to 300 per id, and stamps the id
 * with the current real time. TryGetObject takes out the oldest stored object. OnUpdate destroys
 * objects of ids left idle for a configured time, a limited number per frame, and m_counter tracks
 * the total held for a periodic log line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Manager("ObjectPooling Manager")]
public class ObjectPoolingManager : BaseManager<ObjectPoolingManager>
{
	private Dictionary<int, List<GameObject>> m_idPoolList;
    private Dictionary<int, float> m_timings;
    private int m_counter;
    private float m_counterTime;

    public override void OnAwake()
	{
		m_idPoolList = new Dictionary<int, List<GameObject>>();
        m_timings = new Dictionary<int, float>();
    }

    public override void OnUpdate()
    {
        foreach(int key in m_timings.Keys)
        {
            // Idle time counts from the last AddObject for the key; taking objects out does not
            // refresh it.
            if (Time.realtimeSinceStartup - m_timings[key] >= CGlobals.BIOMES_TIME_TO_UNLOAD_CACHE_GROUP)
            {
                GameObject go;
                for (int i = 0; i < CGlobals.BIOMES_CACHE_GROUP_UNLOAD_PER_FRAME; ++i)
                {
                    // Once the pool is empty, its timing entry is dropped and the update returns
                    // at once, leaving the foreach over the changed dictionary. The counter log is
                    // skipped for that frame.
                    if (!TryGetObject(key, out go))
                    {
                        m_timings.Remove(key);
                        return;
                    }
                    GameObject.Destroy(go);
                }
            }
        }
        m_counterTime += SGTimeManager.Instance.DeltaTime;
        if (m_counterTime > 10 && m_counter > 0)
        {
            m_counterTime = 0;
            Debug.Log("[ObjectPoolingManager] Caching " + m_counter + " objects at the moment.");
        }
    }

    public void Reset()
    {
        m_idPoolList.Clear();
        m_timings.Clear();
        m_counter = 0;
    }

    public bool TryGetObject(int id, out GameObject go)
    {
        go = null;
        List<GameObject> pool;
        if (!m_idPoolList.TryGetValue(id, out pool))
        {
            return false;
        }
        if (pool.Count > 0)
        {
            // Takes from the front, so the object pooled earliest is reused first.
            go = pool[0];
            --m_counter;
            pool.RemoveAt(0);
        }
        if (pool.Count == 0)
        {
            // Removes empty lists so that m_idPoolList only holds ids that still have objects.
            m_idPoolList.Remove(id);
        }
        if (go == null)
        {
            return false;
        }
        return true;
    }

    public void AddObject(int id, GameObject go)
    {
        if (go == null)
        {
            return;
        }
        List<GameObject> pool;
        if (!m_idPoolList.TryGetValue(id, out pool))
        {
            pool = new List<GameObject>();
            m_idPoolList.Add(id, pool);
        }

        m_timings[id] = Time.realtimeSinceStartup;
        // Caps each id at 300 objects; any extra object is destroyed instead of pooled.
        if (pool.Count < 300)
        {
            pool.Add(go);
            ++m_counter;
            // Detaches the object so that destroying its former parent in Unity does not also
            // destroy the pooled object.
            go.transform.parent = null;
        }
        else
        {
            GameObject.Destroy(go);
        }
    }
}
