/*
 * Network side of a shared world drop. Attached binds the transforms and the DropCollected event
 * to the WorldDrop. The server then refreshes the scope, while clients wait for PrefabID to arrive
 * before initialising the drop. On clients, Detached raises the drop's OnDestroyMe and unregisters
 * it from the current player. TriggerDropCollect fires the collected event through the state.
 */
using Bolt;

public class MultiplayerSharedDropEntity : EntityEventListener<ISharedDropState> {
	#region COMPONENTS
	protected WorldDrop myObject;
	protected UnityEngine.Transform myTransform;
	private UnityEngine.Transform m_renderTransform;
	#endregion

	public int DropID { get { return state.DropID; } set { state.DropID = value; } }
	public string PrefabID { get { return state.PrefabID; } set { state.PrefabID = value; } }
	/// <summary>
	/// Rarity travels as an int and is cast to and from EItemRarity.
	/// </summary>
	public EItemRarity Rarity { get { return (EItemRarity)state.Rarity; } set { state.Rarity = (int)value; } }

	#region UNITY INIT
	void Awake(){ // at spawn
		myObject = GetComponent<WorldDrop>();
		myTransform = transform;
		m_renderTransform = myTransform.GetChild(0);
	}
	#endregion

	#region BOLT INIT
	public override void Attached ()
	{
		state.SetTransforms (state.Transform, myTransform, m_renderTransform);
		state.OnDropCollected += myObject.OnSharedDropCollected;
		if (GameVars.Session.IsServerOrSingleplayer)
			EntityManager.Instance.updateEntityScope(myObject);
		else
			state.AddCallback ("PrefabID", OnInitStart);
	}
	#endregion

	#region CALLBACKS
	void OnInitStart() {
		myObject.InitSharedDropClient ();
	}
	#endregion

	public override void Detached ()
	{
		if (GameVars.Session.IsClient) {
			if(myObject.OnDestroyMe != null)
				myObject.OnDestroyMe(myObject, null);
			EntityManager.getCurrentPlayer().unregisterWorldDrop(myObject);
		}
	}

	public void TriggerDropCollect() {
		state.DropCollected ();
	}
}
