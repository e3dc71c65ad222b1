/*
 * Spawns liquid objects by type, loading one prefab per enum member lazily on first use from
 * "Liquids/" plus the member name, and reusing pooled objects before instantiating new ones.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Liquids {
	public enum Prefabs {
		Water = 1,
		Poison = 2,
		Lava = 3,
		Schoko = 4,
		Plasma = 5,
		Honey = 6,
	}

	static Dictionary<Prefabs, GameObject> m_liquidPrefabs;
	static void initPrefabs() {
		m_liquidPrefabs = new Dictionary<Prefabs, GameObject>();
		var names = System.Enum.GetNames(typeof(Prefabs));
		var values = System.Enum.GetValues(typeof(Prefabs)) as Prefabs[];
		for (int i = 0; i < names.Length; i++) {
			m_liquidPrefabs.Add(values[i], SGDataManager.Instance.LoadPrefabObjects("Liquids/" + names[i]));
		}
	}

	public static GameObject spawnLiquidAt(Vector3 position, Prefabs prefab) {
		if (m_liquidPrefabs == null)
			initPrefabs();
		if (m_liquidPrefabs[prefab] == null) {
			Debug.LogWarning("Tried to spawn unknown liquid '" + prefab.ToString() + "'.");
			return null;
		}
		GameObject go;
		// Pool keys are the negated enum value, e.g. Lava uses -3.
		if (ObjectPoolingManager.Instance.TryGetObject(-(int)prefab, out go) == false) {
			go = (GameObject)GameObject.Instantiate(m_liquidPrefabs[prefab]);
		}
		// The object is placed 0.85 above the given position.
		go.transform.position = new Vector3(position.x, position.y + 0.75f + 0.1f, position.z);
		return go;
	}
}
