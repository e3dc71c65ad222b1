/*
 * Watches the mobs spawned by SourceMobs and raises Mob_Aggro and Mob_Die on its event targets
 * once enough of them aggro or die, storing Triggered or Cleared in MyState. When a saved state is
 * found on init, the matching events are raised as forced and no mobs are watched.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomConditionMob : RoomConditionBase {
	public RoomMobSpawn SourceMobs;
	public bool OneMobIsEnough = false;
	public GameObject[] OnDieTargets;
	public GameObject[] OnAggroTargets;

	List<RoomEventBase> m_dieTargets;
	List<RoomEventBase> m_aggroTargets;
	List<Mob> m_mobList;
	int m_necessaryDieEvent;
	int m_necessaryAggroEvent;

	//the strongest mob must be killed
	public bool StrongestMobCounts = true;

	protected override void OnInit() {
		if (SourceMobs == null) {
			Debug.LogWarning("RoomConditionMob-SourceMobs is not configured");
			Destroy(this);
			return;
		}
		if (SourceMobs.SpawnedMobs == null) {
			Debug.LogWarning("RoomConditionMob has no mobs");
			Destroy(this);
			return;
		}
		m_dieTargets = new List<RoomEventBase>();
		addBaseEventsToList(m_dieTargets, gameObject);
		addBaseEventsToList(m_dieTargets, OnDieTargets);
		m_aggroTargets = new List<RoomEventBase>();
		addBaseEventsToList(m_aggroTargets, gameObject);
		addBaseEventsToList(m_aggroTargets, OnAggroTargets);
		// A restored state replays its events as forced and returns before any mob is subscribed.
		if (MyState == (int)EMyState.Cleared) {
			RaiseDieEvents(true);
			return;
		}
		if (MyState == (int)EMyState.Triggered) {
			RaiseAggroEvents(true);
			return;
		}
		m_mobList = new List<Mob>();
		
		// Only mobs at the highest MobStage count, compared by enum value; with two mobs at the
		// top stage and three below it, the counters start at 2.
		if (StrongestMobCounts) {
			EMobStage stage = EMobStage.Normal;
			//get the strongest mob
			foreach (var mob in SourceMobs.SpawnedMobs) {
				if (mob != null && (int)stage < (int)mob.MobStage)
					stage = mob.MobStage;
			}
			//add all mobs of strongest stage to the list
			foreach (var mob in SourceMobs.SpawnedMobs) {
				if (mob != null && mob.MobStage == stage)
					m_mobList.Add(mob);
			}
		}
		else {
			foreach (var mob in SourceMobs.SpawnedMobs) {
				if (mob != null)
					m_mobList.Add(mob);
			}
		}
		if (m_mobList.Count == 0) {
			Debug.Log("RoomConditionMob: Have not found any mobs");
			return;
		}
		
		// Each counter starts at the number of watched mobs, or at 1 when one mob is enough.
		m_necessaryDieEvent = OneMobIsEnough ? 1 : m_mobList.Count;
		m_necessaryAggroEvent = OneMobIsEnough ? 1 : m_mobList.Count;
		foreach (var mob in m_mobList) {
			mob.OnDestroyMe += OnDie;
			mob.OnAggro += OnAggro;
		}
	}

	void OnDestroy() {
		// Mobs hold references to these handlers, so they are detached here; destroyed mobs
		// compare equal to null and are skipped.
		if (m_mobList == null)
			return;
		foreach (var mob in m_mobList) {
			if (mob == null) continue;
			mob.OnDestroyMe -= OnDie;
			mob.OnAggro -= OnAggro;
		}
	}

	void OnDie(object sender, System.EventArgs e) {
		// Without targets the counter is left untouched.
		if (m_dieTargets == null || m_dieTargets.Count == 0)
			return;
		// The events fire once the count reaches 0.
		m_necessaryDieEvent--;
		if (m_necessaryDieEvent > 0)
			return;
		RaiseDieEvents(false);
		MyState = (int)EMyState.Cleared;
	}

	void RaiseDieEvents(bool forced) {
		foreach (var dt in m_dieTargets) {
			if (dt != null) {
				dt.RaiseEvent(this, ERoomConditions.Mob_Die, forced);
			}
		}
	}

	void OnAggro(object sender, System.EventArgs e) {
		if (m_aggroTargets == null || m_aggroTargets.Count == 0)
			return;
		m_necessaryAggroEvent--;
		if (m_necessaryAggroEvent > 0)
			return;
		RaiseAggroEvents(false);
		MyState = (int)EMyState.Triggered;
	}

	void RaiseAggroEvents(bool forced) {
		foreach (var at in m_aggroTargets) {
			if (at != null) {
				at.RaiseEvent(this, ERoomConditions.Mob_Aggro, forced);
			}
		}
	}
}
