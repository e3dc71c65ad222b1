/*
 * Represents an item dropped into the world. It flies on a ballistic arc to a target point, then
 * bobs and spins, and becomes collectable once a one-second timer expires. InitDrop sets up local
 * drops, while networked drops use InitSharedDropServer on the host and InitSharedDropClient on
 * clients, sharing fields through the attached MultiplayerSharedDropEntity. Collectors are told
 * about the drop through region enter and exit. Collection goes through DropManager, whose answer
 * either plays the pickup effect or restarts the timer.
 */
using UnityEngine;
public class WorldDrop : WorldObject {
	
	public float HeightDifference = 1f;
	public float TranslateSpeed = 1f;
	private float m_hdiff = 1f;
	public float RotationSpeed = 1f;
	
	public string PickupEffect;
	
	public int DropID;
	public string PrefabID;
	private bool m_autoCollect;
	public bool ShowRarityEffect;
	private float m_height;
	private float m_startHeight;
	private float m_rotation;
	
	public Transform ParentTransform;
	protected Transform myItemTransform;
	
	/// <summary>
	/// Counts down in in-game time. While it is positive, the collider stays off and Collect
	/// refuses; when it reaches zero, the drop snaps onto its target.
	/// </summary>
	private float m_waitUntilCollectingTimer = 0;
	
	private Collider m_myCollider;
	private MultiplayerSharedDropEntity m_myDropEntity;
	
	public bool isSharedDrop {
		get {
			return m_myDropEntity != null;
		}
	}
	
	protected override void EntityAwake () {
		base.EntityAwake ();
		m_myDropEntity = GetComponent<MultiplayerSharedDropEntity>();
		markToReceiveUpdates();
		m_myCollider = GetComponent<Collider>();
		m_myCollider.enabled = false;
		IsInvulnerable = true;
		m_onGround = false;
		
		// Random.value lies in [0, 1], so each drop spins at 100% to 120% of the configured speed.
		RotationSpeed *= (1f + 0.2f*Random.value);
	}
	
	private bool m_updating = false;
	private float m_speedUpwards;
	private Vector2 m_speedSideways;
	private Vector3 m_myTarget;
	private bool m_onGround;
	
	public override void EntityUpdate ()
	{
		if (m_waitUntilCollectingTimer > 0) {
			m_waitUntilCollectingTimer -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
			if (m_waitUntilCollectingTimer <= 0) {
				m_myCollider.enabled = true;
				m_onGround = true;
				myTransform.position = m_myTarget;
			}
		}
		// m_height ping-pongs between 0 and 2 x HeightDifference. With HeightDifference and
		// TranslateSpeed both at 1, it rises for two seconds and then falls for two.
		m_height += m_hdiff * TranslateSpeed * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
		if (m_height > 2f*HeightDifference) {
			m_height = 2f*HeightDifference;
			m_hdiff = -1;
		}
		if (m_height < 0) {
			m_height = 0;
			m_hdiff = 1;
		}
		
		m_rotation += RotationSpeed * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
		m_rotation %= 360f;
		
		ParentTransform.rotation = Quaternion.Euler(0, m_rotation, 0);
		if (myItemTransform != null) {
			// The bob is added to m_startHeight, which is the model's ground offset, so the model
			// never sinks below that offset.
			myItemTransform.localPosition = new Vector3(myItemTransform.localPosition.x, m_height+m_startHeight, myItemTransform.localPosition.z);
			
		}
		
		// Only drops set up through internInit fly. Client copies of shared drops leave m_updating
		// false.
		if (!m_updating) {
			return;
		}
		if (!m_myCollider.enabled && !m_onGround) {
			
			// Explicit integration: the position moves with the current velocity first, then
			// gravity is added to the vertical speed for the next frame.
			myTransform.position = new Vector3(myTransform.position.x + m_speedSideways.x * BaseManager<SGTimeManager>.Instance.IngameDeltaTime,
			                                   myTransform.position.y + m_speedUpwards * BaseManager<SGTimeManager>.Instance.IngameDeltaTime,
			                                   myTransform.position.z + m_speedSideways.y * BaseManager<SGTimeManager>.Instance.IngameDeltaTime);
			m_speedUpwards += UnityEngine.Physics.gravity.y * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
		}
		
	}
	
	public void TryDestroyMe() {
		// Clients must not destroy shared drops; EntityDestroy removes those through BoltNetwork
		// on the server.
		if (GameVars.Session.IsClient && isSharedDrop) {
			return;
		}
		DestroyMe();
	}
	
	protected override void EntityDestroy ()
	{
		// Local drops destroy their own GameObject. Shared drops are removed with BoltNetwork only
		// on the server or in singleplayer, and clients do nothing here.
		if (!isSharedDrop) {
			if (this != null && gameObject != null) {
				GameObject.Destroy(gameObject);
			}
		} else if (GameVars.Session.IsServerOrSingleplayer) {
			BoltNetwork.Destroy(gameObject);
		}
	}
	
	public void InitSharedDropServer(string prefabId, int id, EItemRarity rarity, Vector3 target) {
		if (GameVars.Session.IsClient) {
			return;
		}
		internInit(prefabId, id, rarity, target, false);
		// Copies the set-up values into the network entity, where InitSharedDropClient reads them
		// to rebuild the preview.
		m_myDropEntity.DropID = id;
		m_myDropEntity.PrefabID = prefabId;
		m_myDropEntity.Rarity = rarity;
	}
	
	public void InitSharedDropClient() {
		if (!GameVars.Session.IsClient) {
			return;
		}
		// Removes any previous preview before building one from the replicated prefab and rarity.
		if (myItemTransform != null) {
			Destroy((myItemTransform as Transform).gameObject);
		}
		DropID = m_myDropEntity.DropID;
		setPreviewObject(m_myDropEntity.PrefabID, m_myDropEntity.Rarity);
	}

	public void InitDrop(string prefabId, int id, EItemRarity rarity, Vector3 target, bool autoCollect) {
		internInit(prefabId, id, rarity, target, autoCollect);
	}
	
	private void internInit(string prefabId, int id, EItemRarity rarity, Vector3 target, bool autoCollect) {
		m_updating = true;
		PrefabID = prefabId;
		DropID = id;
		m_autoCollect = autoCollect;
		setGOName("Drop <#"+id+"x "+PrefabID+">");
		setPreviewObject(PrefabID, rarity);
		m_myTarget = target;
		// Speeds are chosen so the drop reaches the target after exactly 1 second, the same as the
		// collect timer. The divisions are by that flight time, CGlobals.DROP_FALL_TIME.
		m_speedSideways = new Vector2((m_myTarget.x - myTransform.position.x)/CGlobals.DROP_FALL_TIME,
		                               (m_myTarget.z - myTransform.position.z)/CGlobals.DROP_FALL_TIME);
		// Solves targetY = startY + v*T + g*T*T/2 for v. With T of 1, gravity.y of -9.81 and start
		// and target at the same height, v comes out as 4.905 upward.
		m_speedUpwards = (m_myTarget.y - myTransform.position.y - 0.5f*Physics.gravity.y*CGlobals.DROP_FALL_TIME*CGlobals.DROP_FALL_TIME)/CGlobals.DROP_FALL_TIME;
	}
	
	private void setPreviewObject(string prefabID, EItemRarity rarity) {
		myItemTransform = Instantiate(getPrefab(prefabID)).transform;
		ModelOffset mo = myItemTransform.GetComponent<ModelOffset>();
		myItemTransform.SetParent(ParentTransform);
		if (mo != null) {
			myItemTransform.localPosition = mo.GroundOffset;
		} else {
			myItemTransform.localPosition = Vector3.zero;
		}
		
		myItemTransform.localScale = Vector3.one;
		
		// Every new preview restarts the one-second wait, and the next line turns the collider off
		// as a result.
		m_waitUntilCollectingTimer = 1f;
		m_myCollider.enabled = (m_waitUntilCollectingTimer <= 0);
		m_startHeight = myItemTransform.localPosition.y;
		
		if (ShowRarityEffect) {
			GameObject pSparkles = RarityHelper.getSparkleForRarity(rarity);
			if (pSparkles == null) {
			    Debug.LogError("Could not load sparkle for "+rarity+" :(");
			    return;
			}
			Transform t = Instantiate(pSparkles).transform;
			t.SetParent(myItemTransform);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
		}
	}
	
	protected override void OnRegionEnter (GameObject go) {
		WorldEntity we = go.GetComponent<WorldEntity>() as WorldEntity;
		IDropCollector idc = we as IDropCollector;
		// Auto-collect drops are taken at once. Other drops are only offered to the collector
		// until it leaves the region.
		if (idc != null && idc.canCollectDrops()) {
			if (m_autoCollect) {
				idc.collectWorldDrop(this);
			} else {
				idc.registerWorldDrop(this);
			}
		}
	}
	
	protected override void OnRegionExit (GameObject go) {
		if (m_autoCollect) {
			return;
		}
		WorldEntity we = go.GetComponent<WorldEntity>() as WorldEntity;
		IDropCollector idc = we as IDropCollector;
		if (idc != null) {
			idc.unregisterWorldDrop(this);
		}
	}
	
	public bool Collect() {
		// Refuses collection during the wait. Otherwise it switches the collider off so the drop
		// cannot be triggered again while DropManager answers.
		if (m_waitUntilCollectingTimer > 0) {
			return false;
		}
		m_myCollider.enabled = false;
		BaseManager<DropManager>.Instance.collectDrop(DropID, OnDropAnswer);
		return true;
	}
	
	
	public void ForceCollect() {
		// Bypasses the wait timer, but does nothing for shared drops.
		if (isSharedDrop) {
			return;
		}
		m_myCollider.enabled = false;
		BaseManager<DropManager>.Instance.collectDrop(DropID, OnDropAnswer);
	}
	
	public void TriggerCollectHandler() {
		m_myDropEntity.TriggerDropCollect();
	}
	
	public void OnSharedDropCollected() {
		OnDropAnswer(1);
	}
	
	private void OnDropAnswer(int result) {
		// An answer of 1 means success. Any other value restarts the timer, so after one second
		// the collider re-enables and the drop can be tried again.
		if (result == 1) {
			launchCollectEffect();
		} else {
			m_waitUntilCollectingTimer = 1;
		}
	}
	
	private void launchCollectEffect() {
		if (!string.IsNullOrEmpty(PickupEffect)) {
			BaseManager<SGEffectManager>.Instance.SpawnEffectAt(PickupEffect, myTransform.position, Quaternion.LookRotation(myTransform.forward));
		}
	}
	
	private GameObject getPrefab(string prefabID) {
		GameObject go = BaseManager<SGDataManager>.Instance.LoadPrefabItem(prefabID);
		// A missing item prefab falls back to the generic _Unknown prefab.
		if (go == null) {
			go = BaseManager<SGDataManager>.Instance.LoadPrefabItemGeneric("_Unknown");
		}
		return go;
	}

	public override void SetBoltScope(global::BoltConnection bc, bool b) {
		// Drops without a network entity ignore all Bolt scope, idle and freeze calls.
		if (m_myDropEntity == null) {
			return;
		}
		m_myDropEntity.entity.SetScope(bc, b);
	}
	
	public override void SetBoltIdle(BoltConnection bc, bool b) {
		if (m_myDropEntity == null) {
			return;
		}
		m_myDropEntity.entity.Idle(bc, b);
	}
	
	public override void SetBoltFreeze(bool b) {
		if (m_myDropEntity == null) {
			return;
		}
		m_myDropEntity.entity.Freeze(b);
	}
}
