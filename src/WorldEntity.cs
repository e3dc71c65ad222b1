/*
 * Base MonoBehaviour for anything placed in the world: Awake registers it with EntityManager for
 * an ID, caches transform, collider size and animator, then calls the EntityAwake hook, and Start
 * computes chunk and region before the EntityStart hook. Subclasses extend it through protected
 * virtual hooks (EntityAwake, EntityStart, EntityDestroy, OnRegionEnter/Exit/Stay, DoInteraction,
 * createEffectOnMe), because the Unity messages here are private. Update ticks named cooldowns and
 * the interaction debounce with in-game delta time, feeds stay events and keeps ChunkPosition
 * current. Moves go through setPosition and setArea so OnAreaChanged fires, and trigger enter and
 * exit register interactable entities with nearby Living objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldEntity : MonoBehaviour {
	/// <summary>
	/// These are plain delegate fields rather than events, so any holder can assign or invoke them;
	/// each is raised with null EventArgs after a null check.
	/// </summary>
	public EventHandler OnCooldownStarted;
	public EventHandler OnCooldownFinished;
	public EventHandler OnDestroyMe;
	public EventHandler OnTeleportation;
	public EventHandler OnAreaChanged;
	public EventHandler OnInteracted;
	public EventHandler OnInteractionStopped;

	/// <summary>
	/// Read by CanReceiveDamage, which subclasses may override.
	/// </summary>
	public bool IsInvulnerable;
	public bool ImmuneToExplosionEffects;

	/// <summary>
	/// Assigned once in Awake from EntityManager.registerEntity and shown in setGOName.
	/// </summary>
	private int m_myID;
	
	private int m_myRegion;
	private string m_myDungeon;
	
	protected Transform myTransform;
	protected Animator myAnimator;
	protected Collider myCollider;
	/// <summary>
	/// Cached in Awake from the collider's world-space bounds, then multiplied by localScale again
	/// in ColliderRadius and ColliderHeight.
	/// </summary>
	private float m_colliderRadius;
	private float m_colliderHeight;

	/// <summary>
	/// Voxel chunk index of Position, set in Start, on every Update and in setPosition.
	/// </summary>
	private Uniblocks.Index m_chunkPosition;
	
	private List<string> m_Tags;
	/// <summary>
	/// Active named cooldowns; Update removes an entry once its time reaches zero.
	/// </summary>
	private List<CooldownHolder> m_cooldownList;

	public bool HasStayEvent; //for entites entering a trigger
	/// <summary>
	/// Besides being the inspector start value, this is the base class's live interactable flag:
	/// setInteractable writes it and IsInteractable reads it.
	/// </summary>
	public bool SetInteractableOnStart;

	/// <summary>
	/// Objects inside the trigger that passed canTriggerIsOver, filled only while HasStayEvent is
	/// set; an object that enters twice appears twice.
	/// </summary>
	private List<GameObject> m_EnteredGOs;

	/// <summary>
	/// Seconds until Interact accepts another call; Update counts it down.
	/// </summary>
	private float m_interactCooldown;
	
	#region WorldEntity Setup
	public virtual bool CanReceiveDamage { get { return !IsInvulnerable; } }

	#region Unique World Array ID
	public int MyID {
		get{ return m_myID; }
	}
	#endregion

	public int RegionID {
		get { return m_myRegion; }
		private set {
			m_myRegion = value;
		}
	}

	public string DungeonID {
		get { return m_myDungeon; }
		private set {
			m_myDungeon = value;
		}
	}

	/// <summary>
	/// A server or singleplayer instance knows its own dungeon, so a non-empty DungeonID means
	/// inside; a client instead asks DungeonManager whether a dungeon is loaded.
	/// </summary>
	public bool IsInterior {
		get {
			if (GameVars.Session.IsServerOrSingleplayer) {
				return !string.IsNullOrEmpty(DungeonID);
			}
			return BaseManager<DungeonManager>.Instance.HasDungeon;
		}
	}
	#endregion

	#region Collider Centric Values
	/// <summary>
	/// Falls back to 1 while no transform is cached. Example: extents.z 0.5 at scale x 2 gives 1.0.
	/// </summary>
	public float ColliderRadius {
		get {
			if (myTransform != null) {
				return m_colliderRadius * myTransform.localScale.x;
			}
			return 1.0f;
		}
	}

	public float ColliderHeight {
		get {
			if (myTransform != null) {
				return (m_colliderHeight * myTransform.localScale.y);
			}
			return 1f;
		}
	}
	#endregion

	#region Position Values
	public Vector3 Position {
		get {
			return (myTransform != null) ? myTransform.position : Vector3.zero;
		}
	}

	/// <summary>
	/// Half the scaled collider height above the feet; without a collider the cached height is 3,
	/// so at scale 1 the centre is 1.5 above Position.
	/// </summary>
	public Vector3 CenterPosition {
		get { return Position + Vector3.up * 0.5f * ColliderHeight; }
	}

	public Vector3 TopPosition {
		get { return Position + Vector3.up * 1f * ColliderHeight; }
	}

	public Uniblocks.Index ChunkPosition {
		get { return m_chunkPosition; }
		private set {
			m_chunkPosition = value;
		}
	}
	#endregion

	#region Rotation Values
	public Quaternion Rotation {
		get {
			return (myTransform != null) ? myTransform.rotation : Quaternion.identity;
		}
	}

	/// <summary>
	/// Yaw in degrees taken from eulerAngles, between 0 and 360.
	/// </summary>
	public float RotationValue {
		get {
			return Rotation.eulerAngles.y;
		}
	}
	#endregion

	#region EntityTag List
	public List<string> Tags {
		get { return m_Tags; }
	}
	#endregion

	public virtual bool IsInteractable {
		get { return SetInteractableOnStart; }
	}

	public virtual void setInteractable(bool b) {
		SetInteractableOnStart = b;
	}

	/// <summary>
	/// Base entities report level 1 and ignore setLevel; subclasses override both.
	/// </summary>
	public virtual ushort Level {
		get { return 1; }
	}

	public virtual void setLevel(ushort level)
	{
		
	}
	
	private void Awake ()
	{
		//base init
		m_Tags = new List<string> ();
		m_cooldownList = new List<CooldownHolder> ();

		//register this Entity
		m_myID = BaseManager<EntityManager>.Instance.registerEntity (this);

		myTransform = transform;
		myCollider = GetComponent<Collider> ();
		// A radius of 1 and a height of 3 are used when the object has no Collider.
		m_colliderRadius = (myCollider != null) ? myCollider.bounds.extents.z : 1.0f;
		m_colliderHeight = (myCollider != null) ? myCollider.bounds.size.y : 3f;

		CharacterController cc = myCollider as CharacterController;
		if (cc != null)
		{
			// A CharacterController's centre is raised by 0.06 units each time Awake runs.
			cc.center = new Vector3(cc.center.x, cc.center.y + 0.06f, cc.center.z);
		}
		
		myAnimator = GetComponentInChildren<Animator>();

		m_EnteredGOs = new List<GameObject> ();

		// EntityAwake runs before setInteractable, so a subclass can prepare first; WorldObject
		// fetches its network component here, which its setInteractable override needs.
		EntityAwake ();
		
		if (SetInteractableOnStart) {
			setInteractable (true);
		}
	}

	protected virtual void EntityAwake ()
	{
	}

	/// <summary>
	/// Chunk and region are computed after Awake has cached myTransform and before EntityStart, so
	/// subclass start code can rely on them.
	/// </summary>
	private void Start ()
	{
		//prepare for area safety checks
		ChunkPosition = Uniblocks.Engine.PositionToChunkIndex (Position);

		// Interior entities keep whatever RegionID they already had.
		if (!IsInterior) {
			RegionID = TalDoriaWorldGen.getRegionID (Position);
		}
		
		//start!
		EntityStart ();
	}
	
	protected virtual void EntityStart ()
	{
	}

	/// <summary>
	/// Unregisters first, then notifies listeners, then calls EntityDestroy; the base class does
	/// not destroy the GameObject itself, while WorldObject does so through Bolt.
	/// </summary>
	public void DestroyMe ()
	{
		BaseManager<EntityManager>.Instance.unregisterEntity (this);

		if (OnDestroyMe != null) {
			OnDestroyMe (this, null);
		}


		EntityDestroy();
	}
	
	protected virtual void EntityDestroy ()
	{
	}
	
	public virtual void EntityUpdate ()
	{
	}

	public virtual void EntityFixedUpdate()
	{
	}
	
	public void ReceiveEvent(BaseEvent be)
	{
		// The event is stamped with this entity as target before EventManager sees it, so be must
		// not be null.
		be.Target = this;
		BaseManager<EventManager>.Instance.EventReceived (this, be);
	}

	public virtual void OnRecoverEvent(RecoverEvent he) {
		
	}

	public virtual void OnDmgEvent(DamageEvent de) {
		
	}

	public virtual void OnGoldChangeEvent(ChangeGoldEvent rge)
	{
		
	}

	public virtual void OnXPReceivedEvent(ReceiveXPEvent rxpe)
	{
		
	}

	#region set functions
	public void setGOName(string name) {
		// Example: the name "Chest" with ID 12 becomes "Chest (#12)".
		gameObject.name = name + " (#" + MyID + ")";
	}
	#endregion

	#region Client Effects

	public void CreateEffectOnMeAndSendTo (BoltConnection to, string effect)
	{
		CreateEffectOnMeAndSendTo (to, effect, Vector3.forward);
	}

	/// <summary>
	/// Uses the centre position and sends the effect to the one given connection only.
	/// </summary>
	public void CreateEffectOnMeAndSendTo (BoltConnection to, string effect, Vector3 forward)
	{
		BaseManager<SGEffectManager>.Instance.SendEffectCreationTo (to, effect, CenterPosition, forward);
	}
	
	public GameObject CreateEffectOnMe (string effect, bool parenting)
	{
		return CreateEffectOnMe (effect, 0.0f, Vector3.forward, EHeightPlace.Center, parenting);
	}

	public GameObject CreateEffectOnMe (string effect, EHeightPlace height, bool parenting)
	{
		return CreateEffectOnMe (effect, 0.0f, Vector3.forward, height, parenting);
	}

	public GameObject CreateEffectOnMe (string effect, Vector3 forward, EHeightPlace height, bool parenting)
	{
		return CreateEffectOnMe (effect, 0.0f, forward, height, parenting);
	}

	public GameObject CreateEffectOnMe (string effect, float time, bool parenting)
	{
		return CreateEffectOnMe (effect, time, Vector3.forward, EHeightPlace.Center, parenting);
	}

	public GameObject CreateEffectOnMe (string effect, float time, EHeightPlace height, bool parenting)
	{
		return CreateEffectOnMe (effect, time, Vector3.forward, height, parenting);
	}

	/// <summary>
	/// Every public CreateEffectOnMe overload ends here, with time 0 and forward Vector3.forward as
	/// defaults; Center and Top pick those points, and any other height keeps the foot Position.
	/// </summary>
	public GameObject CreateEffectOnMe (string effect, float time, Vector3 forward, EHeightPlace height, bool parenting)
	{
		Vector3 position = Position;
		
		switch (height) {
		case EHeightPlace.Center: position = CenterPosition; break;
		case EHeightPlace.Top: position = TopPosition; break;
		}

		return createEffectOnMe (effect, time, position,  forward, parenting);
	}

	protected GameObject createEffectOnMe (string effect, Vector3 position, Vector3 forward, bool parenting)
	{
		return createEffectOnMe (effect, 0.0f, position, forward, parenting);
	}

	/// <summary>
	/// Virtual so subclasses can change how the effect is made; the base sends it to all through
	/// SGEffectManager.
	/// </summary>
	protected virtual GameObject createEffectOnMe (string effect, float time, Vector3 position, Vector3 forward, bool parenting)
	{
		return BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll (effect, time, position, forward);
	}
	#endregion

	private void Update ()
	{
		bool causeCooldownEvent = false;
		
		for (int i = 0; i < m_cooldownList.Count; i++)
		{
			var cd = m_cooldownList[i];
			// Cooldowns tick in in-game time from SGTimeManager, not Unity's Time.deltaTime.
			cd.Time -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;

			if (cd.Time <= 0)
			{
				// The i-- makes the loop re-examine the element that shifted into slot i after the
				// removal.
				m_cooldownList.RemoveAt(i--);
				causeCooldownEvent = true;
			}
		}

		// Raised once per frame, however many cooldowns ran out.
		if (causeCooldownEvent && OnCooldownFinished != null)
		{
			OnCooldownFinished (this, null);
		}

		if (HasStayEvent && m_EnteredGOs.Count > 0) {
			// Iterates over a copy so the list can change during the calls without breaking
			// enumeration.
			GameObject[] arr = m_EnteredGOs.ToArray ();
			foreach (GameObject go in arr) {
				OnRegionStay (go);
			}
		}

		if (m_interactCooldown > 0)
		{
			// This can drop slightly below zero, and Interact only checks for <= 0.
			m_interactCooldown -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
		}

		ChunkPosition = Uniblocks.Engine.PositionToChunkIndex (Position);
	}

	#region cooldown entity function
	public void addCooldown(string id, float time)
	{
		// An existing cooldown keeps the longer of its remaining and the new time: 2 s left plus
		// addCooldown of 1 s stays at 2 s. OnCooldownStarted fires in both cases.
		int cdId = getCooldownID(id);
		if (cdId < 0)
		{
			//adding a new cooldown
			m_cooldownList.Add(new CooldownHolder {ID = id, Time = time});
		}
		else
		{
			//updating an existing cooldown
			m_cooldownList[cdId].Time = Mathf.Max(m_cooldownList[cdId].Time, time);
		}

		if (OnCooldownStarted != null)
		{
			OnCooldownStarted (this, null);
		}
	}

	public bool isCoolingDown(string id)
	{
		return (getCooldownID(id) >= 0);
	}
	
	public float getCooldownTime(string id)
	{
		// An unknown id gives 0, the same as an expired cooldown.
		int cdId = getCooldownID(id);
		if (cdId < 0)
		{
			return 0;
		}

		return m_cooldownList[cdId].Time;
	}
	
	private int getCooldownID(string id)
	{
		// Linear search by string value equality; returns -1 when the id is absent.
		for (int i = 0, cnt = m_cooldownList.Count; i < cnt; i++)
		{
			if (m_cooldownList[i].ID == id)
			{
				return i;
			}
		}

		return -1;
	}

	private class CooldownHolder {
		public string ID;
		public float Time;
	}

	#endregion

	#region helper functions
	protected void markToReceiveUpdates() {
		BaseManager<EntityManager>.Instance.markToReceiveUpdates (this);
	}

	protected void addEntityTag (string s)
	{
		// Tags stay unique.
		if (!m_Tags.Contains (s))
		{
			m_Tags.Add (s);
		}
	}

	protected void remEntityTag (string s)
	{
		if (m_Tags.Contains (s))
		{
			m_Tags.Remove (s);
		}
	}

	public virtual void doTeleportation(Vector3 target, int regionID, string dungeonID, float rotation)
	{
		// Position and area are set before rotation, so OnAreaChanged can fire before
		// OnTeleportation.
		setPosition (target, regionID, dungeonID);
		setRotation (rotation);
		
		if (OnTeleportation != null) {
			OnTeleportation (this, null);
		}
	}

	public void updatePosition()
	{
		// Interior entities are left untouched; outdoors the region comes from the biome at
		// Position and the dungeon is cleared to null.
		if (IsInterior)
		{
			return;
		}
		
		setArea(TalDoriaWorldGen.getBiomeFromPosition(Position).RegionID, null);
	}
	
	public virtual void setPosition(Vector3 target) {
		myTransform.position = target;
		ChunkPosition = Uniblocks.Engine.PositionToChunkIndex (myTransform.position);
	}
	
	public virtual void setPosition(Vector3 target, int regionID, string dungeonID) {
		myTransform.position = target;
		ChunkPosition = Uniblocks.Engine.PositionToChunkIndex (myTransform.position);
		
		setArea (regionID, dungeonID);
	}

	public void setArea(int regionID, string dungeonID)
	{
		// OnAreaChanged fires once if the dungeon, the region or both differ; dungeon IDs are
		// compared by string value.
		bool changeID = false;

		if (DungeonID != dungeonID) {
			changeID = true;
			DungeonID = dungeonID;
		}
		
		if (RegionID != regionID) {
			changeID = true;
			RegionID = regionID;
		}

		if (changeID && OnAreaChanged != null) {
			OnAreaChanged (this, null);
		}
	}
	
	public virtual void setRotation(float rotation)
	{
		myTransform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
	}
	
	public virtual void setRotation(Vector3 forward)
	{
		myTransform.rotation = Quaternion.LookRotation (forward);
	}
	#endregion

	public string getTagList ()
	{
		// Example: tags a and b give "a,b"; no tags give an empty string.
		System.Text.StringBuilder sb = new System.Text.StringBuilder ();

		foreach (string tag in m_Tags) {
			if (sb.Length > 0) {
				sb.Append (',');
			}
			sb.Append (tag);
		}

		return sb.ToString ();
	}

	public override string ToString ()
	{
		// Example: "Chest (#12) [a,b]".
		return gameObject.name + " [" + getTagList () + "]";
	}

	//interaction region triggers

	private void OnTriggerEnter(Collider collider)
	{
		// Since the base canTriggerIsOver returns false, nothing is tracked unless a subclass
		// overrides it.
		if (HasStayEvent) {
			//add it to the area and call onenter
			if (canTriggerIsOver(collider.gameObject)) {
				m_EnteredGOs.Add (collider.gameObject);
			}
		}

		if (IsInteractable) {
			// Registration needs a Living component that implements IInteractWithObjects and
			// reports canInteract.
			Living otherLiving = collider.gameObject.GetComponent<Living> ();
			IInteractWithObjects iio = otherLiving as IInteractWithObjects;
			if(iio != null && iio.canInteract()) {
				iio.registerInteractionObject(this);
			}
		}
		
		// Called for every entering collider, whatever the checks above decided.
		OnRegionEnter (collider.gameObject);
	}

	private void OnTriggerExit(Collider collider)
	{
		if (HasStayEvent) {
			// Removes one matching entry; an object that was never added is ignored by
			// List.Remove.
			m_EnteredGOs.Remove(collider.gameObject);
		}

		if (IsInteractable) {
			Living otherLiving = collider.gameObject.GetComponent<Living> ();
			IInteractWithObjects iio = otherLiving as IInteractWithObjects;
			// Unregistering does not check canInteract, so a Living that lost the ability is still
			// cleared.
			if(iio != null) {
				iio.unregisterInteractionObject(this);
			}
		}
		
		OnRegionExit (collider.gameObject);
	}

	protected void stopInteraction()
	{
		// Goes through the virtual setter so WorldObject also updates its networked state, then
		// notifies listeners.
		setInteractable (false);
		if (OnInteractionStopped != null) {
			OnInteractionStopped (this, null);
		}
	}

	protected virtual void OnRegionEnter(GameObject go)
	{
		//does nothing by default
	}

	protected virtual void OnRegionExit(GameObject go)
	{
		//does nothing by default
	}

	protected virtual void OnRegionStay(GameObject go) {
		//does nothing by default
	}

	/// <summary>
	/// Decides which entering objects get stay events; false by default.
	/// </summary>
	protected virtual bool canTriggerIsOver(GameObject go) {
		return false;
	}

	public void Interact(WorldEntity entity)
	{
		// A 0.1 s debounce: a second call within that in-game time is dropped, and OnInteracted
		// fires only for calls that were accepted.
		if (m_interactCooldown <= 0)
		{
			m_interactCooldown = 0.1f;
			DoInteraction(entity);
			
			if (OnInteracted != null) {
				OnInteracted (this, null);
			}
		}
	}

	protected virtual void DoInteraction(WorldEntity entity)
	{
		//does nothing by default
	}
	
	/// <summary>
	/// These network hooks do nothing for plain entities; WorldObject forwards them to its Bolt
	/// entity.
	/// </summary>
	public virtual void SetBoltScope(BoltConnection bc, bool b)
	{
		//does nothing by default
	}

	public virtual void SetBoltIdle(BoltConnection bc, bool b)
	{
		//does nothing by default
	}

	public virtual void SetBoltFreeze(bool b)
	{
		//does nothing by default
	}
}
