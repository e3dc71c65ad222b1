/*
 * Network side of a ground effect field. Awake caches the field, the root transform and the render
 * transform from the first child. Attached binds these to the synced transform and applies the
 * effect prefab whenever its state value arrives. On the server or in singleplayer it also
 * refreshes the field's network scope.
 */
using Bolt;

public class MultiplayerEffectFieldEntity : EntityEventListener<IEffectFieldState> {
	#region COMPONENTS
	protected GroundEffectField myField;
	protected UnityEngine.Transform myTransform;
	private UnityEngine.Transform m_renderTransform;
	#endregion

	public string EffectPrefab { get { return state.EffectPrefab; } set { state.EffectPrefab = value; } }

	#region UNITY INIT
	void Awake(){ // at spawn
		myField = GetComponent<GroundEffectField>();
		myTransform = transform;
		m_renderTransform = myTransform.GetChild(0);
	}
	#endregion

	#region BOLT INIT
	public override void Attached ()
	{
		state.SetTransforms (state.Transform, myTransform, m_renderTransform);
		state.AddCallback ("EffectPrefab", initField);
		if (GameVars.Session.IsServerOrSingleplayer) {
			EntityManager.Instance.updateEntityScope (myField);
		}
	}
	#endregion

	#region CALLBACKS
	void initField() {
		myField.InitField (state.EffectPrefab);
	}
	#endregion
}
