/*
 * Models a world object that players break with a fixed number of hits. Each hit plays a hit
 * effect, and the last one plays a destroy effect, generates drops and removes the object after a
 * delay. Init stores the breakable type in the entity state, and OnStateUpdate turns that state
 * back into an EBreakableType to spawn the matching model. OnDmgEvent filters incoming damage
 * before OnGotHit spends a hit. Registering on a chunk ties the object's lifetime to that chunk's
 * unload.
 */
using UnityEngine;
using System;

public class WorldBreakable : WorldObject, IDropDropper {
	public EventHandler OnHit;
	public Transform ObjectParent;
	protected ItemDropContainer myDropContainer;
	protected SphereCollider mySphereCollider;
	
	/// <summary>
	/// Remaining hits. Because this is a byte, OnDmgEvent's check for zero is what keeps the
	/// decrement from wrapping around to 255.
	/// </summary>
	private byte m_hitsLeft;
	private ushort m_level;
	
	private Uniblocks.Chunk m_chunk;
	
	private string m_hitEffect;
	private string m_destroyEffect;
	
	public byte HitsLeft {
		get {
			return m_hitsLeft;
		}
	}
	
	
	
	public override ushort Level {
		get {
			return m_level;
		}
	}
	public override void setLevel (ushort level) {
		m_level = level;
	}
	
	/// <summary>
	/// Must run after EntityAwake, because it writes to the sphere collider that EntityAwake looks
	/// up. With maxHits 3, the first two hits play the hit effect and the third destroys the
	/// object.
	/// </summary>
	public void Init(ushort level, EBreakableType breakableType, byte maxHits) {
		setLevel(level);
		m_hitsLeft = maxHits;
		myDropContainer = WorldBreakableHelper.getDropContainerFor(breakableType);
		m_hitEffect = WorldBreakableHelper.getHitEffectFor(breakableType);
		m_destroyEffect = WorldBreakableHelper.getDestroyEffectFor(breakableType);
		myObjectEntity.MyState = (int)breakableType;
		mySphereCollider.radius = WorldBreakableHelper.getColliderRadiusFor(breakableType);
	}
	protected override void EntityAwake ()
	{
		base.EntityAwake ();
		mySphereCollider = GetComponent<SphereCollider>();
	}
	
	protected override void EntityDestroy ()
	{
		base.EntityDestroy ();
		if (m_chunk != null) {
			m_chunk.OnUnload -= OnChunkUnload;
		}
	}
	
	protected override void OnStateUpdate (int newState)
	{
		// Negative states mark a broken object, which is set to -1 on the last hit, so no model is
		// spawned for them.
		if (newState < 0) {
			return;
		}
		GameObject prefab = BaseManager<SGDataManager>.Instance.LoadPrefabItemGeneric("Breakable/"+((EBreakableType)newState).ToString());
		Transform t = (Instantiate(prefab, ObjectParent) as GameObject).transform;
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		t.name = "Breakable";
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
		if (m_hitsLeft <= 0) {
			return;
		}
		// Marking the event used stops later handlers from consuming the same hit.
		de.setUsed();
		OnGotHit(de);
	}
	
	
	
	private void OnGotHit(DamageEvent de) {
		m_hitsLeft --;
		if (m_hitsLeft <= 0) {
			// Last hit
			if (!string.IsNullOrEmpty(m_destroyEffect)) {
				BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(m_destroyEffect, myTransform.position, Vector3.forward);
			}
			BaseManager<DropManager>.Instance.GenerateDropsForPlayer(Position, RegionID, DungeonID, this, myDropContainer);
			myObjectEntity.MyState = -1;
			mySphereCollider.enabled = false;
			BaseManager<SGTimeManager>.Instance.addTimedCall(DestroyMe, 1f);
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
	
	public void registerOnChunk (Uniblocks.Chunk chunk) {
		m_chunk = chunk;
		chunk.OnUnload += OnChunkUnload;
	}
	
	private void OnChunkUnload(object sender, EventArgs e) {
		m_chunk.OnUnload -= OnChunkUnload;
		// Unity's overloaded null check skips objects that have already been destroyed.
		if (this != null && gameObject != null) {
			DestroyMe();
		}
	}
}
