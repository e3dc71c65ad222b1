/*
 * Models a chest that players open by hitting it until its health runs out; the starting health
 * comes from the chest type. When it runs out, the chest generates drops, raises OnOpened and
 * removes itself one second later. The chest type is kept in the entity state, and OnStateUpdate
 * turns it back into a prefab path, replacing any model spawned earlier.
 */
using UnityEngine;
using System;

public class WorldChest : WorldObject, IDropDropper {
	public EventHandler OnOpened;
	public Transform ChestParent;
	protected ItemDropContainer myDropContainer;
	
	private float m_myHealth;
	
	private GameObject m_lastObj;
	
	private ushort m_level;
	public override ushort Level {
		get {
			return m_level;
		}
	}
	public override void setLevel (ushort level) {
		m_level = level;
	}
	
	
	public void Init (EChestType chesttype, ushort level, ItemDropContainer idc) {
		m_myHealth = ChestHelper.getLifeFor(chesttype);
		setLevel(level);
		myDropContainer = idc;
		myObjectEntity.MyState = (int)chesttype;
	}
	
	
	protected override void OnStateUpdate (int newState)
	{
		if (newState < 0) {
			return;
		}
		GameObject prefab = BaseManager<SGDataManager>.Instance.LoadPrefabItemGeneric("Chests/"+((EChestType)newState).ToString());
		// Destroys the prior model so that a state change does not leave the old chest under
		// ChestParent.
		if (m_lastObj != null) {
			Destroy(m_lastObj);
		}
		m_lastObj = Instantiate(prefab, ChestParent) as GameObject;
		if (m_lastObj == null) {
			Debug.LogWarning("Could not spawn '"+((EChestType)newState).ToString() +"'-Chest");
			return;
		}
		Transform t = m_lastObj.transform;
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		t.name = "Chest";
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
		if (m_myHealth <= 0.0f) {
			return;
		}
		de.setUsed();
		OnGotHit(de);
	}
	
	
	
	private void OnGotHit(DamageEvent de) {
		// Each hit removes exactly 1 health whatever the damage. A life of 3 takes three hits, and
		// 2.5 also takes three (2.5, 1.5, 0.5, -0.5).
		m_myHealth --;
		if (m_myHealth <= 0) {
			// Last hit
			myObjectEntity.MyState = -1;
			BaseManager<DropManager>.Instance.GenerateDropsForPlayer(Position, RegionID, DungeonID, this, myDropContainer);
			
			myCollider.enabled = false;
			BaseManager<SGTimeManager>.Instance.addTimedCall(DestroyMe, 1f);
			if (OnOpened != null) {
				OnOpened(this, null);
			}
		} else {
			myObjectEntity.OnGetHit();
		}
	}
}
