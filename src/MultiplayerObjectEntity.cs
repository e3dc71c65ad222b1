/*
 * Network side of a world object. Attached binds the transform and optional animator, forwards the
 * synced MyState integer to the object, refreshes its scope and applies its starting interactable
 * flag. OnGetHit raises the GotHit trigger on the state.
 */
using Bolt;

public class MultiplayerObjectEntity : EntityEventListener<IWorldObjectState> {
	#region COMPONENTS
	protected WorldObject myObject;
	protected UnityEngine.Transform myTransform;
	protected UnityEngine.Animator myAnimator;
	#endregion

	public int MyState { get { return state.MyState; } set { state.MyState = value; } }

	#region UNITY INIT
	void Awake(){ // at spawn
		myObject = GetComponent<WorldObject>();
		myAnimator = GetComponentInChildren<UnityEngine.Animator>();
		myTransform = transform;
	}
	#endregion

	#region BOLT INIT
	public override void Attached ()
	{
		state.SetTransforms (state.Transform, myTransform);
		if (myAnimator != null)
			state.SetAnimator (myAnimator);

		state.AddCallback ("MyState", myObject.updateState);
		
		EntityManager.Instance.updateEntityScope (myObject);
		myObject.setInteractable (myObject.SetInteractableOnStart);
	}
	#endregion

	public void OnGetHit() {
		state.GotHit ();
	}
}
