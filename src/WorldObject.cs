/*
 * World entity backed by an optional Bolt MultiplayerObjectEntity: interactability is read from
 * and written to the networked state once the Bolt entity is attached, with the base local flag
 * used before that. Awake-time setup tags it as a world object and fetches the network component,
 * and Start adds a trigger sphere when it is a crafting table. Scope, idle and freeze calls reach
 * Bolt only while attached, and on the server or in singleplayer destruction goes through
 * BoltNetwork.
 */
using UnityEngine;
using Bolt;

public class WorldObject :  WorldEntity, ICraftingTable
{
	public ECraftingTable CraftingTable;

	protected MultiplayerObjectEntity myObjectEntity;

	public EMinimapIcon MinimapIcon;
	public string UniqueID;

	#region WorldEntity Setup
	public override bool IsInteractable
	{
		get
		{
			// Until the Bolt entity is attached and has state, the local flag from the base class
			// applies.
			if (myObjectEntity == null || myObjectEntity.entity == null || !myObjectEntity.entity.isAttached || myObjectEntity.state == null) {
				return base.IsInteractable;
			}

			return myObjectEntity.state.Interactable;
		}
	}
	#endregion

	#region CraftingTable Setup
	public ECraftingTable meIsCraftingTable {
		get { return CraftingTable; }
	}
	#endregion

	public override void setInteractable(bool b)
	{
		base.setInteractable (b);
		
		// The local flag is set first, so the value holds even before the networked state exists.
		if (myObjectEntity == null || myObjectEntity.entity == null || !myObjectEntity.entity.isAttached || myObjectEntity.state == null) {
			return;
		}
		myObjectEntity.state.Interactable = b;
	}
	
	protected override void EntityAwake ()
	{
		//add the Obj tag (tag for object classes on the world)
		addEntityTag (CGlobals.ENTITYTAG_WORLD_OBJECT);
		myObjectEntity = GetComponent<MultiplayerObjectEntity> ();
	}
	
	protected override void EntityStart ()
	{
		base.EntityStart ();

		// Adds a child trigger sphere of radius 4, centred 1 unit above the object, on the
		// CraftingTable layer.
		if (meIsCraftingTable != ECraftingTable.None) {
			GameObject go = new GameObject ("CraftingTableIndicator");
			go.layer = LayerMask.NameToLayer ("CraftingTable");
			go.transform.SetParent (transform);
			go.transform.localPosition = Vector3.zero;
			
			SphereCollider coll = go.AddComponent<SphereCollider> ();
			coll.isTrigger = true;
			coll.center = new Vector3 (0.0f, 1.0f, 0.0f);
			coll.radius = 4;
		}
	}

	protected override void EntityDestroy() {
		//the object entity doesn't get destroyed after scene change
		//nor this check is necessary on the server, because the game is still running
		//and there is no need to check whether that transform is still valid
		if (GameVars.Session.IsServerOrSingleplayer && this != null && gameObject != null && myObjectEntity != null && myObjectEntity.entity != null) {
			BoltNetwork.Destroy(gameObject);
		}
	}

	public void updateState() {
		// Needs myObjectEntity to be set.
		OnStateUpdate (myObjectEntity.MyState);
	}

	protected virtual void OnStateUpdate(int newState) {
		//does nothing by default
	}

	public override void SetBoltScope(BoltConnection bc, bool b)
	{
		// Does nothing until the Bolt entity is attached.
		if (myObjectEntity == null || myObjectEntity.entity == null || !myObjectEntity.entity.isAttached) {
			return;
		}
		
		myObjectEntity.entity.SetScope (bc, b);
	}

	public override void SetBoltIdle(BoltConnection bc, bool b)
	{
		if (myObjectEntity == null || myObjectEntity.entity == null || !myObjectEntity.entity.isAttached) {
			return;
		}

		myObjectEntity.entity.Idle(bc, b);
	}

	public override void SetBoltFreeze(bool b)
	{
		if (myObjectEntity == null || myObjectEntity.entity == null || !myObjectEntity.entity.isAttached) {
			return;
		}
		
		myObjectEntity.entity.Freeze(b);
	}
}
