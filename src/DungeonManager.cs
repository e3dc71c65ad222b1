/*
 * Loads dungeons by ID on the server or in singleplayer, one per frame from a queue, retries
 * unresolved IDs after about a second, and unloads registered dungeons left empty past
 * CGlobals.TIME_UNTIL_DUNGEON_UNLOAD. A single main dungeon is swapped directly by spawnDungeon
 * and removeDungeon, outside that registry. OnAwake must run first, since it creates the
 * collections.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Manager("Dungeon Manager")]
public class DungeonManager : BaseManager<DungeonManager> {

	/// <summary>
	/// Pairs a loaded dungeon with the seconds it has gone without players; OnUpdate unloads it
	/// once this passes the limit.
	/// </summary>
	class DungeonRegister {
		public DungeonGeneratorBase Dungeon;
		public float Timer;

		public DungeonRegister(DungeonGeneratorBase dungeon) {
			Dungeon = dungeon;
			Timer = 0;
		}
	}

	Dictionary<string, DungeonRegister> m_loadedDungeons; //key = dungeon id
	public static bool UNLOAD_DUNGEONS = true; //just for debugging
	List<string> m_dungeonsToLoad;
	List<string> m_dungeonsToWaitFor;
	/// <summary>
	/// One countdown serves the whole wait list, so each newly failed load restarts the one-second
	/// wait for every entry.
	/// </summary>
	float m_time;


	DungeonGeneratorBase m_myDungeon;
	public DungeonGeneratorBase GetMainDungeon {
		get { return m_myDungeon; }
	}
	public bool HasDungeon {
		get {
			return m_myDungeon != null;
		}
	}

	//-------------------------
	public override void OnAwake() {
		m_dungeonsToLoad = new List<string>();
		m_dungeonsToWaitFor = new List<string>();
		m_loadedDungeons = new Dictionary<string, DungeonRegister>();
	}

	public void Reset() {
		m_dungeonsToLoad.Clear();
		m_dungeonsToWaitFor.Clear();
		m_loadedDungeons.Clear();
	}

	/// <summary>
	/// Queues an ID unless it is already loaded or queued, which keeps the Dictionary.Add in
	/// loadDungeon from meeting a duplicate key.
	/// </summary>
	public void trySpawnDungeon(string dungeonID) {
		if (m_loadedDungeons.ContainsKey(dungeonID) || m_dungeonsToLoad.Contains(dungeonID)) {
			return;
		}
		m_dungeonsToLoad.Add(dungeonID);
		Debug.Log("Added dungeon loading task (" + m_dungeonsToLoad[0] + ")");
	}

	public void spawnDungeon(DungeonGeneratorBase dgb) {
		if (m_myDungeon == dgb)
			return;
		if (m_myDungeon != null) {
			removeDungeon();
		}
		m_myDungeon = dgb;
		m_myDungeon.spawnDungeon();
	}

	public void removeDungeon() {
		if (m_myDungeon == null)
			return;
		m_myDungeon.unloadDungeon();
		m_myDungeon = null;
	}

	public override void OnUpdate() {
		if (BoltNetwork.isRunning && !GameVars.Session.IsServerOrSingleplayer)
			return;
		if (m_dungeonsToLoad != null && m_dungeonsToLoad.Count > 0) {
			var dgID = m_dungeonsToLoad[0];
			m_dungeonsToLoad.RemoveAt(0);
			loadDungeon(dgID);
			// Not being registered means getDungeon found nothing; the ID moves to the wait list
			// and is queued again after the countdown.
			if (!m_loadedDungeons.ContainsKey(dgID)) {
				m_dungeonsToWaitFor.Add(dgID);
				m_time = 1;
			}
		}
		if (m_dungeonsToWaitFor != null && m_dungeonsToWaitFor.Count > 0) {
			m_time -= SGTimeManager.Instance.DeltaTime;
			if (m_time < 0) {
				m_time = 1;
				trySpawnDungeon(m_dungeonsToWaitFor[0]);
				m_dungeonsToWaitFor.RemoveAt(0);
			}
		}
		if (m_loadedDungeons != null) {
			foreach (var kvp in m_loadedDungeons) {
				var dg = kvp.Value;
				dg.Timer += SGTimeManager.Instance.DeltaTime;
				if (EntityManager.Instance.countPlayersInDungeon(dg.Dungeon.DungeonID) > 0 || !UNLOAD_DUNGEONS)
					dg.Timer = 0;
				if (dg.Timer > CGlobals.TIME_UNTIL_DUNGEON_UNLOAD) {
					dg.Dungeon.unloadDungeon();
					m_loadedDungeons.Remove(kvp.Key);
					// Removing from the dictionary invalidates the enumerator, so the loop stops
					// here; at most one dungeon unloads per frame.
					break;
				}
			}
		}
	}

	void loadDungeon(string s) {
		if (BoltNetwork.isRunning && !GameVars.Session.IsServerOrSingleplayer)
			return;
		var dungeon = getDungeon(s);
		if (dungeon != null) {
			dungeon.spawnDungeon();
			m_loadedDungeons.Add(s, new DungeonRegister(dungeon));
		}
	}

	public DungeonGeneratorBase getDungeon(string dungeonID) {
		if (dungeonID == null)
			return m_myDungeon;
		int worldx, worldy;
		// The ID carries world coordinates; the biome at that point is asked for the dungeon, and
		// an ID that cannot be split yields null.
		if (CUtils.SplitDungeonID(dungeonID, out worldx, out worldy)) {
			var b = TalDoriaWorldGen.getBiomeAt(new Index2D(worldx, worldy));
			return b.tryGetDungeon(dungeonID);
		}
		return null;
	}
}
