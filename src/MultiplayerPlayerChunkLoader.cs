/*
 * Registers a player with the multiplayer chunk manager while it is active on the server or in
 * singleplayer, and tracks its movement through biomes. setHandler is the single switch: it adds
 * or removes the player together with its teleport and area-change handlers, and skips repeated
 * calls with the same value. Update compares chunk positions each frame and, outside interiors,
 * refreshes the player's position only when the biome cell changes. Teleports reset the remembered
 * biome cell, and entering a dungeon area requests that dungeon's spawn.
 */
using UnityEngine;
using Uniblocks;

public class MultiplayerPlayerChunkLoader : MonoBehaviour // for Players
{
	#region DEFINES 
	private bool m_active;
	public bool IsActive { // should a World get generated around me
		get { return m_active; }
		set { if (m_active != value) { m_active = value; updateActive(); } }
	}
	Index LastPos;
	Index currentPos;
	Vector2 LastBiomePos;
	#endregion
	#region COMPONENTS
	Transform m_myTransform;
	Player m_myPlayer;
	#endregion

	#region UNITY INIT
	void Awake(){ // at spawn
		m_myTransform = transform;
		m_myPlayer = GetComponent<Player>();
	}
	void Start () { // first frame after spawn
		if(GameVars.Session.IsServerOrSingleplayer && GameVars.Session.IsIngame)
			setHandler(true);
	}
	#endregion
	#region ACTIVATION
	void OnDestroy(){ // if get destroyed
		setHandler(false);
	}
	#endregion

	#region CHUNKEVENTS
	bool handlerState;
	private void updateActive() {
		setHandler(IsActive);
	}
	private void setHandler(bool b) {
		// Guards against double registration, e.g. when Start and IsActive both turn it on.
		if (handlerState == b)
			return;
		handlerState = b;
		if (b) {
			ChunkManagerMP.addPlayer (m_myPlayer);
			m_myPlayer.OnTeleportation += OnTeleported;
			m_myPlayer.OnAreaChanged += OnAreaChanged;
			// Seeds the last biome position right away, so the first Update does not count the
			// spawn point as a biome change.
			OnTeleported (this, null);
		} else {
			ChunkManagerMP.remPlayer (m_myPlayer);
			m_myPlayer.OnTeleportation -= OnTeleported;
			m_myPlayer.OnAreaChanged -= OnAreaChanged;
		}
	}
	void Update ()
	{
		if (!IsActive || !Engine.Initialized || !TalDoriaWorldGen.IsActive || !GameVars.Session.IsServerOrSingleplayer) // check if active
			return;
		currentPos = m_myPlayer.ChunkPosition;
		if (!currentPos.IsEqual(LastPos)) { // pos changed
			LastPos = currentPos;
			if (!m_myPlayer.IsInterior) {
				Vector2 biomePos = TalDoriaWorldGen.getBiomePositionFromWorldPosition(m_myTransform.position);
				if (biomePos != LastBiomePos) {
					LastBiomePos = biomePos;
					m_myPlayer.updatePosition ();
				}
			}
		}
	}
	#endregion

	#region EVENTHANDLER
	void OnTeleported(object sender, System.EventArgs e){
		LastBiomePos = TalDoriaWorldGen.getBiomePositionFromWorldPosition(m_myTransform.position);
		if (m_myPlayer == EntityManager.getCurrentPlayer ())
			TalDoriaWorldGen.RefreshCurrentAmbient (m_myPlayer);
	}
	void OnAreaChanged(object sender, System.EventArgs e){
		if (!string.IsNullOrEmpty(m_myPlayer.DungeonID))
			DungeonManager.Instance.trySpawnDungeon (m_myPlayer.DungeonID);
	}
	#endregion
}
