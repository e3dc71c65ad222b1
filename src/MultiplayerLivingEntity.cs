/*
 * Bridges a Living component and its replicated Bolt state. Attached binds the transform and
 * animator, then registers callbacks that copy synced values into the Living's stats, looks, name,
 * level, faction and interaction flags. Max stats are pulled only when this peer neither controls
 * nor owns the entity, and current stats whenever it does not own it, so the owner keeps writing
 * its own values. The input fields hold movement, jump, attack and interaction requests for
 * subclasses to forward, and the events relay hits, skill casts and spawned effects to the Living.
 */
using Bolt;
using System;
using UnityEngine;

public class MultiplayerLivingEntity : EntityEventListener<ILivingState> {
	#region DELEGATES
	public Action<string, UnityEngine.Vector3> OnCastSkill;
	#endregion
	#region INPUT-VARIABLES
	private Vector3 m_move;
	public Vector3 Move { get { return m_move; } set { m_move = value; } }
	private Vector3 m_forward;
	public Vector3 Forward { get { return m_forward; } set { m_forward = value; } }
	
	private bool m_jump;
	public bool Jump { get { return m_jump; } set { m_jump = value; } }

	private int m_interactFrame;
	public int InteractFrame { get { return m_interactFrame; } }
	/// <summary>
	/// MultiplayerPlayerEntity compares this frame with the last one it saw to detect a new
	/// interaction.
	/// </summary>
	public void DoInteract() { m_interactFrame = BoltNetwork.serverFrame; }

	private bool m_attack;
	public bool Attack { get { return m_attack; } set { m_attack = value; } }
	#endregion

	public Color Color { get { return state.BaseColor; } set { state.BaseColor = value; } }

	#region COMPONENTS
	protected Living myLiving;
	protected UnityEngine.Transform myTransform;
	protected Animator myAnimator;
	private UnityEngine.Transform m_renderTransform;
	#endregion

	#region UNITY INIT
	void Awake(){ // at spawn
		myLiving = GetComponent<Living>();
		myAnimator = GetComponentInChildren<Animator>();
		myTransform = transform;
		// The first child is passed to Bolt as the render transform in Attached.
		m_renderTransform = myTransform.GetChild (0);
	}
	#endregion

	#region BOLT INIT
	public override void Attached ()
	{
		state.SetTransforms (state.Transform, myTransform, m_renderTransform);
		if (myAnimator != null)
			state.SetAnimator (myAnimator);
		if (myAnimator != null)
			myAnimator.applyRootMotion = entity.isOwner;
		state.GravityFactor = 1; // always

		if (!entity.isControllerOrOwner) {
			// Stats are created first so the Max and current callbacks below have objects to write
			// into.
			myLiving.createStats ();
			state.AddCallback ("MaxHealth", OnMaxHealthChanged); // since the calls aren't deleted when origin gets deleted
			state.AddCallback ("MaxStamina", OnMaxStaminaChanged);
			state.AddCallback ("MaxAdrenaline", OnMaxAdrenalineChanged);
			state.AddCallback ("MaxFocus", OnMaxFocusChanged);
			state.AddCallback ("MaxMana", OnMaxManaChanged);
		}
		// A controller that is not the owner still receives current values, while only the owner
		// computes them locally.
		if (!entity.isOwner) {
			state.AddCallback ("Health", OnHealthChanged);
			state.AddCallback ("Stamina", OnStaminaChanged);
			state.AddCallback ("Adrenaline", OnAdrenalineChanged);
			state.AddCallback ("Focus", OnFocusChanged);
			state.AddCallback ("Mana", OnManaChanged);
		}

		state.AddCallback ("BaseColor", myLiving.updateColor);
		state.AddCallback ("VisualGroup", OnChangeVisualGroup);
		state.AddCallback ("Size", myLiving.updateSize);
		state.AddCallback ("Name", myLiving.updateName);
		state.AddCallback ("Level", myLiving.updateLevel);
		state.AddCallback ("FactionID", OnFactionIDChanged);
		state.AddCallback ("Interactable", updateInteractable);
		state.AddCallback ("CraftingTable", updateCraftingTable);
		// Applies the start value locally; later changes arrive through the Interactable callback.
		myLiving.setInteractable (myLiving.SetInteractableOnStart);

		EntityManager.Instance.updateEntityScope (myLiving);
	}

	public override void Detached ()
	{
		state.RemoveAllCallbacks (); // so this callbacks wont do any null reference crap
	}
	#endregion


	#region CALLBACKS
	void OnChangeVisualGroup() {
		// VisualGroup is a protocol token, and a token of any other type reaches UpdateVisualGroup
		// as null.
		myLiving.UpdateVisualGroup (state.VisualGroup as VisualEquipmentToken);
	}

	void OnMaxHealthChanged () {
		myLiving.HealthStat.BaseValue = state.MaxHealth;
	}
	void OnMaxStaminaChanged () {
		myLiving.StaminaStat.BaseValue = state.MaxStamina;
	}
	void OnMaxAdrenalineChanged () {
		myLiving.AdrenalineStat.BaseValue = state.MaxAdrenaline;
	}	
	void OnMaxFocusChanged () {
		myLiving.FocusStat.BaseValue = state.MaxFocus;
	}

	void OnMaxManaChanged () {
		myLiving.ManaStat.BaseValue = state.MaxMana;
	}

	void OnHealthChanged () {
		myLiving.HealthStat.CurrentValue = state.Health;
	}
	void OnStaminaChanged () {
		myLiving.StaminaStat.CurrentValue = state.Stamina;
	}
	void OnAdrenalineChanged () {
		myLiving.AdrenalineStat.CurrentValue = state.Adrenaline;
	}
	void OnFocusChanged () {
		myLiving.FocusStat.CurrentValue = state.Focus;
	}
	void OnManaChanged () {
		myLiving.ManaStat.CurrentValue = state.Mana;
	}

	void OnFactionIDChanged() {
		LivingHelper.RefreshNameColor ();
	}

	void updateInteractable() {
		myLiving.setInteractable (state.Interactable);
	}

	void updateCraftingTable() {
		// Only NPCs hold a crafting table, and the synced int is cast to the enum.
		NPC myNPC = myLiving as NPC;
		if (myNPC == null)
			return;
		myNPC.meIsCraftingTable = (ECraftingTable)state.CraftingTable;
	}
	#endregion

	#region EVENTHANDLER
	public override void OnEvent(EventGotHit evnt)
	{
		myLiving.OnGotHit ();
	}
	public override void OnEvent (EventCastSkill evnt)
	{
		if (OnCastSkill != null)
			OnCastSkill (evnt.ID, evnt.GT);
	}

	public override void OnEvent (EventSpawnEffect evnt)
	{
		GameObject obj = SGEffectManager.Instance.SpawnEffectAt (evnt.Effect, evnt.Time, evnt.Position, Quaternion.LookRotation(evnt.Forward));
		BaseProjectile baseProj = obj.GetComponent<BaseProjectile> ();
		// Binds spawned projectiles to this Living as their source.
		if (baseProj != null)
			baseProj.Init (myLiving, 0);
		if (evnt.SetParent) {
			// A parented effect keeps only its height and is centred horizontally on the Living,
			// e.g. local (2, 1.5, 3) becomes (0, 1.5, 0).
			obj.transform.SetParent (((Component)myLiving).transform);
			obj.transform.localPosition = new Vector3(0, obj.transform.localPosition.y, 0);
		}
	}
	#endregion
}
