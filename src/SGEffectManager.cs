/*
 * Spawns named visual effects and recycles them. A prefab is loaded through SGDataManager the
 * first time its name is used and kept in m_prefabList. Finished effects that carry a
 * BaseEffectReseter come back through DestroyMe, are switched off and stored per name in an
 * EffectCache, and the next SpawnEffectAt for that name reuses one instead of instantiating.
 * m_effectList tracks spawned effects so Reset can return or destroy them all, and on the server
 * the Send methods also tell clients over Bolt to spawn the same effect.
 */
using UnityEngine;
using System.Collections.Generic;

[Manager("Effect Manager")]
public sealed class SGEffectManager : BaseManager<SGEffectManager>
{
	/// <summary>
	/// Spawned effects; slots whose object Unity has destroyed compare equal to null and are
	/// refilled before the list grows.
	/// </summary>
	List<GameObject> m_effectList;
	Dictionary<string, GameObject> m_prefabList;
	/// <summary>
	/// Pools of deactivated instances, keyed by the name stored in each BaseEffectReseter.myEffect.
	/// </summary>
	Dictionary<string, EffectCache> m_cacheList;

	/// <summary>
	/// Holder that pooled instances are reparented under; DontDestroyOnLoad keeps it and its
	/// children across scene loads.
	/// </summary>
	Transform m_mainParent;
	
	public SGEffectManager() { }

	public override void OnAwake()
	{
		m_prefabList = new Dictionary<string, GameObject>();
		m_effectList = new List<GameObject>();
		m_cacheList = new Dictionary<string, EffectCache>();

		if (m_mainParent == null)
		{
			m_mainParent = new GameObject("_EffectHolder").transform;
			m_mainParent.position = Vector3.zero;
			GameObject.DontDestroyOnLoad(m_mainParent.gameObject);
		}
	}

	public GameObject SendEffectCreationToAll(string effect, Vector3 position, Vector3 forward)
	{
		return SendEffectCreationToAll(effect, 0.0f, position, forward, null, false);
	}

	public GameObject SendEffectCreationToAll(string effect, Vector3 position, Vector3 forward, BoltEntity entity)
	{
		return SendEffectCreationToAll(effect, 0.0f, position, forward, entity, false);
	}

	public GameObject SendEffectCreationToAll(string effect, Vector3 position, Vector3 forward, BoltEntity entity, bool setParent)
	{
		return SendEffectCreationToAll(effect, 0.0f, position, forward, entity, setParent);
	}

	public GameObject SendEffectCreationToAll(string effect, float time, Vector3 position, Vector3 forward)
	{
		return SendEffectCreationToAll(effect, time, position, forward, null, false);
	}

	public GameObject SendEffectCreationToAll(string effect, float time, Vector3 position, Vector3 forward, BoltEntity entity)
	{
		return SendEffectCreationToAll(effect, time, position, forward, entity, false);
	}

	public GameObject SendEffectCreationToAll(string effect, float time, Vector3 position, Vector3 forward, BoltEntity entity, bool setParent)
	{
		// Clients only receive the event, so a call on a client returns null and spawns nothing
		// locally.
		if (GameVars.Session.IsClient) { return null; }

		// Without an entity the event goes to all clients; with one, it goes through the entity to
		// everyone except its owner and controller.
		var evt = (entity == null) ? EventSpawnEffect.Create(Bolt.GlobalTargets.AllClients) : EventSpawnEffect.Create(entity, Bolt.EntityTargets.EveryoneExceptOwnerAndController);
		evt.Position = position;
		evt.Effect = effect;
		evt.Forward = forward;
		evt.SetParent = setParent;
		evt.Time = time;
		evt.Send();

        // The sender spawns its own copy, parented to the entity only when an entity is given and
        // setParent is true.
        return SpawnEffectAt(effect, time, position, (entity != null && setParent ? entity.transform : null), Quaternion.LookRotation(forward));
    }

	public void SendEffectCreationTo(BoltConnection to, string effect, Vector3 position, Vector3 forward)
	{
		if (!GameVars.Session.IsServerOrSingleplayer) { return; }

		// A non-null connection gets only the event, without Time or SetParent, and nothing spawns
		// here; a null one spawns locally instead.
		if (to != null)
		{
			var evt = EventSpawnEffect.Create(to);
			evt.Position = position;
			evt.Effect = effect;
			evt.Forward = forward;
			evt.Send();
		}
        else
        {
            SpawnEffectAt(effect, position, Quaternion.LookRotation(forward));
		}
	}

	/// <summary>
	/// These overloads default time to 0, parent to none, rotation to identity and speed to 1, and
	/// all reach the six-argument version.
	/// </summary>
	public GameObject SpawnEffectAt(string effect, Vector3 position)
	{
		return SpawnEffectAt(effect, 0.0f, position, null, Quaternion.identity, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Transform parent)
	{
		return SpawnEffectAt(effect, 0.0f, position, parent, Quaternion.identity, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Quaternion rotation)
	{
		return SpawnEffectAt(effect, 0.0f, position, null, rotation, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Transform parent, Quaternion rotation)
	{
		return SpawnEffectAt(effect, 0.0f, position, parent, rotation, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, float speed)
	{
		return SpawnEffectAt(effect, 0.0f, position, null, Quaternion.identity, speed);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Transform parent, float speed)
	{
		return SpawnEffectAt(effect, 0.0f, position, parent, Quaternion.identity, speed);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Quaternion rotation, float speed)
	{
		return SpawnEffectAt(effect, 0.0f, position, null, rotation, speed);
	}

	public GameObject SpawnEffectAt(string effect, Vector3 position, Transform parent, Quaternion rotation, float speed)
	{
		return SpawnEffectAt(effect, 0.0f, position, parent, rotation, speed);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position)
	{
		return SpawnEffectAt(effect, time, position, null, Quaternion.identity, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Transform parent)
	{
		return SpawnEffectAt(effect, time, position, parent, Quaternion.identity, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Quaternion rotation)
	{
		return SpawnEffectAt(effect, time, position, null, rotation, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Transform parent, Quaternion rotation)
	{
		return SpawnEffectAt(effect, time, position, parent, rotation, 1.0f);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, float speed)
	{
		return SpawnEffectAt(effect, time, position, null, Quaternion.identity, speed);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Transform parent, float speed)
	{
		return SpawnEffectAt(effect, time, position, parent, Quaternion.identity, speed);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Quaternion rotation, float speed)
	{
		return SpawnEffectAt(effect, time, position, null, rotation, speed);
	}

	public GameObject SpawnEffectAt(string effect, float time, Vector3 position, Transform parent, Quaternion rotation, float speed)
	{
		if (string.IsNullOrEmpty(effect)) { return null; }

		// The first use of a name loads its prefab; an unknown name logs an error, returns null
		// and is looked up again on the next call, because nothing is stored for it.
		if (!m_prefabList.ContainsKey(effect))
		{
			GameObject go = BaseManager<SGDataManager>.Instance.LoadPrefabEffects(effect);

			if (go == null)
			{
				Debug.LogError("Could not find effect '" + effect + "'");
				return null;
			}

			m_prefabList.Add(effect, go);
		}

		GameObject GOInstanciated = null;

		if(m_cacheList.ContainsKey(effect))
		{
			GOInstanciated = m_cacheList[effect].retrieveObject();
		}

		if (GOInstanciated == null)
		{
			// Instantiates at the world pose; SetParent then keeps that world pose under the
			// parent.
			GOInstanciated = (GameObject)GameObject.Instantiate(m_prefabList[effect], position, rotation);
			GOInstanciated.transform.SetParent(parent);
		}
		else
		{
			if(GOInstanciated.activeSelf)
			{
				Debug.LogError("Already active ... strange?!");
			}

			// A pooled instance is moved before SetActive(true), so it wakes at the new pose
			// rather than where it was released.
			GOInstanciated.transform.position = position;
			GOInstanciated.transform.rotation = rotation;
			GOInstanciated.transform.SetParent(parent);

			GOInstanciated.SetActive(true);
		}

		BaseEffectReseter ber = GOInstanciated.GetComponent<BaseEffectReseter>();
		if (ber != null)
		{
			// Records the name so DestroyMe later returns this instance to the right pool.
			ber.myEffect = effect;
		}

		// Fills the first empty slot before growing the list; both exits apply the same time and
		// speed.
		for (int i = 0; i < m_effectList.Count; i++)
		{
			if (m_effectList[i] == null)
			{
				m_effectList[i] = GOInstanciated;
				setEffectTime(GOInstanciated, time);
				setSimulationSpeed(GOInstanciated, speed);
				return GOInstanciated;
			}
		}

		m_effectList.Add(GOInstanciated);

		setEffectTime(GOInstanciated, time);

		setSimulationSpeed(GOInstanciated, speed);

		return GOInstanciated;
	}

	/// <summary>
	/// With a DestroyEffect component, time &gt; 0 sets Seconds (2.5 gives a 2.5 s life), and time
	/// 0 or less calls ResetTime. Effects without the component are left unchanged.
	/// </summary>
	private void setEffectTime(GameObject go, float time)
	{
		DestroyEffect de = go.GetComponent<DestroyEffect>();
		if (de == null) { return; }
		if (time > 0) { de.Seconds = time; }
		else { de.ResetTime(); }
	}

	/// <summary>
	/// Sets the speed multiplier on every ParticleSystem in the effect, children included: 1 is
	/// normal and 2 plays twice as fast.
	/// </summary>
	private void setSimulationSpeed(GameObject go, float speed)
	{
		//change speed
		ParticleSystem[] parts = go.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem part in parts)
		{
			var main = part.main;
			main.simulationSpeed = speed;
		}
	}


	//##################################################
	//#################### RESETTER ####################
	//##################################################

	public void Reset()
	{
		// Tracked effects with a BaseEffectReseter go back to their pool and the rest are
		// destroyed; DestroyMe is told not to remove them from the list, because this loop removes
		// index 0 itself.
		while (m_effectList.Count > 0)
		{
			if (m_effectList[0] != null)
			{
				BaseEffectReseter ber = m_effectList[0].GetComponent<BaseEffectReseter>();

				if (ber != null)
				{
					DestroyMe(ber, false);
				}
				else
				{
					GameObject.Destroy(m_effectList[0]);
				}
			}

			m_effectList.RemoveAt(0);
		}

		m_effectList.Clear();
	}

	public void DestroyMe(BaseEffectReseter ber)
	{
		DestroyMe(ber, true);
	}
	/// <summary>
	/// Resets the instance and deactivates it into the pool for its myEffect name, creating that
	/// pool on first use. It then parks the instance under the holder and, when remFromList is
	/// true, drops it from the tracked list.
	/// </summary>
	public void DestroyMe(BaseEffectReseter ber, bool remFromList)
	{
		//reset this object
		ber.ResetMe();


		//add to list of free
		if (!m_cacheList.ContainsKey(ber.myEffect))
		{
			m_cacheList.Add(ber.myEffect, new EffectCache());
		}
		m_cacheList[ber.myEffect].addCache(ber.gameObject);


		//move to general parent
		ber.transform.SetParent(m_mainParent);

		//remove from list
		if(remFromList)
			m_effectList.Remove(ber.gameObject);
	}

	//##################################################
	//#################### CLASSES #####################
	//##################################################

	private class EffectCache
	{
		/// <summary>
		/// Deactivated instances waiting for reuse, handed out oldest first; an empty pool returns
		/// null so a fresh copy is instantiated.
		/// </summary>
		List<GameObject> m_GOs;

		public EffectCache() { m_GOs = new List<GameObject>(); }
		
		public void addCache(GameObject GO)
		{
			m_GOs.Add(GO);

			GO.SetActive(false);
		}

		public GameObject retrieveObject()
		{
			if (m_GOs.Count <= 0) { return null; }

			GameObject GO = m_GOs[0];

			m_GOs.RemoveAt(0);

			return GO;
		}
	}
}
