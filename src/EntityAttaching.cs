/*
 * On the server only, this component spawns a networked copy of an entity placed in the scene.
 * Awake removes the component on every peer that is not the server, then reads the prefab id and
 * the local WorldEntity. Start instantiates the Bolt entity at this transform and copies the
 * region and dungeon onto it. OnDestroy takes the networked copy down again.
 */
using Bolt;
using UnityEngine;

public class EntityAttaching : MonoBehaviour { // for Entities that are not created by the Server like NPCs or Monsters // dirty <3
	public GameObject EntityPrefab; // == m_prefabID
	private PrefabId m_prefabID;
	private BoltEntity m_boltEntity;
	private WorldEntity m_myEntity;

	#region UNITY INIT
	void Awake(){ // at spawn
		if (!GameVars.Session.IsServer) {
			Destroy (this);
			return;
		}
		m_prefabID = EntityPrefab.GetComponent<BoltEntity>().ModifySettings().prefabId;
		m_myEntity = GetComponent<WorldEntity>();
	}

	void Start () { // first frame after spawn
		m_boltEntity = BoltNetwork.Instantiate (m_prefabID, transform.position, transform.rotation);
		WorldEntity entity = m_boltEntity.gameObject.GetComponent<WorldEntity>();
		if (entity == null || m_myEntity == null) {
			Debug.LogError ("Wrong setup for " + gameObject.name + " :( [" + (entity != null).ToString () + ";" + (m_myEntity != null).ToString () + "]");
			return;
		}
		entity.setArea (m_myEntity.RegionID, m_myEntity.DungeonID);
	}
	#endregion

	#region UNITY TERMINATING
	void OnDestroy () {
		// m_boltEntity stays null when Start never ran, for example after Destroy(this) in Awake.
		if (GameVars.Session.IsServerOrSingleplayer && m_boltEntity != null && m_boltEntity.isAttached) {
			BoltNetwork.Destroy (m_boltEntity);
		}
	}
	#endregion
}
