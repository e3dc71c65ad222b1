/*
 * Rolls once whether to spawn a chest and keeps the outcome in MyState: Triggered for a chest
 * still waiting, Cleared once it is declined or opened, so a restored room brings back only an
 * unopened chest.
 */
using UnityEngine;
using System;

public class RoomEventSpawnChest : RoomEventBase {
	public EChestType ChestType;
	[Range(0, 1)] public float Chance = 1;

	protected override bool OnEvent(object sender, ERoomConditions condition, bool forced) {
		// Forced events and already rolled states change nothing but still report success.
		if (forced || MyState > 0)
			return true;
		// Random.value lies in 0 to 1 inclusive, so a Chance of 1 always spawns.
		MyState = (byte)(UnityEngine.Random.value <= Chance ? EMyState.Triggered : EMyState.Cleared);
		spawnChest();
		return true;
	}

	protected override void OnInit() {
		OneTime = true;
		// On restore the event is marked triggered, and a Triggered state brings the chest back.
		if (MyState > 0) {
			setEventTriggered();
			if (MyState == (int)EMyState.Triggered) {
				spawnChest();
			}
		}
	}

	void spawnChest() {
		// Only a triggered event spawns its chest; the chance was already rolled in OnEvent.
		if (MyState == (int)EMyState.Triggered) {
			var chest = EntityManager.Instance.SpawnChest(ChestType, transform.position, myDungeon.MyBiome.RegionID, myDungeon.DungeonID, transform.rotation.eulerAngles.y, myDungeon.MaxAreaDifficulty, ChestHelper.getDropContainerFor(ChestType, myDungeon));
			if (chest != null) {
				chest.OnOpened += OnChestOpened;
			}
		}
		else {
			MyState = (int)EMyState.Cleared;
		}
	}

	void OnChestOpened(object sender, EventArgs e) {
		MyState = (int)EMyState.Cleared;
	}

	void OnDrawGizmos() {
		var cubeSize = new Vector3(1.2f, 0.77f, 0.77f);
		Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up), Vector3.one);
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(new Vector3(0, 0.5f * cubeSize.y, 0), cubeSize);
		Gizmos.matrix = Matrix4x4.identity;
		Vector3 vecDir = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward;
		Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f * cubeSize.y, 0) + (vecDir * 0.5f), 0.25f);
	}
}
