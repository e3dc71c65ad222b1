/*
 * Models a harvestable resource where every accepted player hit generates drops and grants XP to
 * nearby players; the final hit is handled by the overridable OnLastHit. The resource type is
 * stored as the entity state. OnStateUpdate turns it into a model loaded from Resources/ and a
 * minimap icon that also depends on richness. OnDmgEvent filters damage, OnGotHit spends hits, and
 * registering on a chunk destroys the resource when that chunk unloads.
 */
using UnityEngine;
using System;

public class WorldResource : WorldObject, IDropDropper {
	
	public EventHandler OnHit;
	
	public Transform ResourceParent;
	
	
	
	protected ItemDropContainer myDropContainer;
	
	
	private byte m_hitsLeft;
	
	public byte HitsLeft {
		get {
			return m_hitsLeft;
		}
	}
	
	private ushort m_level;
	public override ushort Level {
		get {
			return m_level;
		}
	}
	public override void setLevel (ushort level) {
		m_level = level;
	}
	
	public void Init(ushort level, EWorldResourceType resType, byte maxHits, bool isRich) {
		setLevel(level);
		m_hitsLeft = maxHits;
		myDropContainer = WorldResourceHelper.getDropContainerFor(resType, isRich);
		m_hitEffect = WorldResourceHelper.getHitEffectFor(resType);
		m_destroyEffect = WorldResourceHelper.getDestroyEffectFor(resType);
		// Assigned before MyState so the richness is already set when OnStateUpdate reads it for
		// the minimap icon.
		m_isRich = isRich;
		myObjectEntity.MyState = (int)resType;
	}
	
	private Uniblocks.Chunk m_chunk;
	
	private string m_hitEffect;
	private string m_destroyEffect;
	
	
	protected override void EntityDestroy ()
	{
		base.EntityDestroy ();
		if (m_chunk != null) {
			m_chunk.OnUnload -= OnChunkUnload;
		}
	}
	
	private bool m_isRich;
	
	private GameObject m_lastObj;
	
	protected override void OnStateUpdate (int newState)
	{
		if (newState < 0) {
			return;
		}
		EWorldResourceType resType = (EWorldResourceType)newState;
		MinimapIcon = WorldResourceHelper.getMinimapIcon(resType, m_isRich);
		GameObject prefab = BaseManager<SGDataManager>.Instance.LoadPrefabItemGeneric("Resources/"+resType.ToString());
		if (prefab == null) {
			Debug.LogWarning("Couldn't spawn '"+resType+"'");
			return;
		}
		// Destroys the previous model so that only the current type's model sits under
		// ResourceParent.
		if (m_lastObj != null) {
			Destroy(m_lastObj);
		}
		m_lastObj = Instantiate (prefab) as GameObject;
		if (m_lastObj == null) {
			return;
		}
		
		Transform t = m_lastObj.transform;
		t.SetParent(ResourceParent);
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		t.name = "WorldResource";
		myAnimator.Rebind();
	}
	
	public override void OnDmgEvent (DamageEvent de)
	{
		base.OnDmgEvent (de);
		if (de.IsUsed || de.IsCancelled) {
			return;
		}
		if (!(de.Sender is Player)) {
			return;
		}
		// Prevents a byte underflow: without this check, a hit at zero would wrap the counter to
		// 255.
		if (m_hitsLeft <= 0) {
			return;
		}
		de.setUsed();
		OnGotHit(de);
	}
	
	
	
	private void OnGotHit(DamageEvent de) {
		m_hitsLeft --;
		// Drops and XP come on every hit, not just the last. They are granted before OnLastHit
		// changes the state that rewardPlayersWithXP reads as the resource type.
		BaseManager<DropManager>.Instance.GenerateDropsForPlayer(Position, RegionID, DungeonID, this, myDropContainer);
		
		rewardPlayersWithXP();
		
		if (m_hitsLeft <= 0) {
			// Last hit
			OnLastHit();
		} else {
			if (!string.IsNullOrEmpty(m_hitEffect)) {
				BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(m_hitEffect, myTransform.position, Vector3.forward);
			}
			myObjectEntity.OnGetHit();
		}
		if (OnHit != null) {
			OnHit(this, null);
		}
	}
	
	
	/// <summary>
	/// Default end of life: play the destroy effect, set the state to -1, turn the collider off and
	/// remove the object one second later. WorldRegrowResource overrides this to keep the object.
	/// </summary>
	protected virtual void OnLastHit() {
		if (!string.IsNullOrEmpty(m_destroyEffect)) {
			BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(m_destroyEffect, myTransform.position, Vector3.forward);
		}
		myObjectEntity.MyState = -1;
		myCollider.enabled = false;
		BaseManager<SGTimeManager>.Instance.addTimedCall(DestroyMe, 1f);
	}
	
	private void rewardPlayersWithXP() {
		foreach (Player p in BaseManager<EntityManager>.Instance.getAllPlayer()) {
			// Only living players in the same region and dungeon, and within 100 units, are
			// rewarded.
			if (p.IsDead || p.RegionID != RegionID || p.DungeonID != DungeonID) {
				continue;
			}
			if (Vector3.Distance(p.Position, Position) > 100) {
				continue;
			}
			// XP uses the lower of the player's level and the resource's level, so a level 20
			// player hitting a level 12 resource is paid as level 12.
			p.ReceiveEvent(new ReceiveXPEvent(
				WorldResourceHelper.getXPAmountForHit((EWorldResourceType)myObjectEntity.MyState, (ushort)Mathf.Min(p.Level, Level)),
				ECauseReason.Resource));
		}
	}

    public void registerOnChunk (Uniblocks.Chunk chunk) {
		m_chunk = chunk;
		chunk.OnUnload += OnChunkUnload;
	}
	
	private void OnChunkUnload(object sender, EventArgs e) {
		m_chunk.OnUnload -= OnChunkUnload;
		if (this != null && gameObject != null) {
			DestroyMe();
		}
	}
}
