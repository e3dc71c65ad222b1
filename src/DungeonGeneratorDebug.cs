/*
 * Debug dungeon that skips tile-map conversion. It places one debug ground prefab per section
 * cell, chosen directly by the cell's raw value, then sizes the collider to cover the whole grid.
 */
using UnityEngine;

public class DungeonGeneratorDebug : DungeonGeneratorBase {
	public DungeonGeneratorDebug(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms) {}
	public DungeonGeneratorDebug(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome) {}
	public DungeonGeneratorDebug(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer) {}

	public override string AudioBGM { get { return "JungleDungeon"; } }
	public override byte[] DungeonEntranceObjectIDs { get { return new byte[]{100}; } }


	protected override void createDungeon() {
		//load default stuff
		GameObject[] prefabs = new GameObject[10];
		prefabs[2] = BaseManager<SGDataManager>.Instance.LoadDebug("RoomGround");
		prefabs[1] = BaseManager<SGDataManager>.Instance.LoadDebug("HallwayGround");
		prefabs[3] = BaseManager<SGDataManager>.Instance.LoadDebug("ConnectorGround");
		prefabs[4] = BaseManager<SGDataManager>.Instance.LoadDebug("HallwayGroundMerged");
		prefabs[5] = BaseManager<SGDataManager>.Instance.LoadDebug("RoomGroundMerged");
		prefabs[7] = BaseManager<SGDataManager>.Instance.LoadDebug("YellowGround");
		prefabs[9] = BaseManager<SGDataManager>.Instance.LoadDebug("RedGround");

		// Unlike the packed tile map, raw values are used as they are, with no rotation bits.
		for(int x = 0; x < mySection.Data.GetLength(0); x++) {
			for(int y = 0; y < mySection.Data.GetLength(1); y++) {
				//ignore nulls
				if(mySection.Data[x, y] >= prefabs.Length || prefabs[mySection.Data[x, y]] == null) continue;

				//translate relative dungeon tile coordinates to world dungeon tile coordinates
				int dx = x + mySection.PosX;
				// Section-relative indices are shifted by the section origin before scaling by
				// TileSize.
				int dy = y + mySection.PosY;

				GameObject go = GameObject.Instantiate(prefabs[mySection.Data[x, y]]) as GameObject;
				go.name += dx + "_" + dy;
				go.transform.parent = MyParent;
				go.transform.localPosition = new Vector3(TileSize*dx, 0, TileSize*dy);
			}
		}

		//colliders
		MyCollider.center = new Vector3(0.5f*TileSize*(mySize.X-1), -0.5f, 0.5f*TileSize*(mySize.Y-1));
		// Same box as DungeonGeneratorBasic: centred on the tile grid and one unit tall.
		MyCollider.size = new Vector3(TileSize*mySize.X, 1, TileSize*mySize.Y);
	}

	protected override void InitMobs() {
		// Registers a single group containing one mob name.
		registerMobGroup(new MobSpawnGroup(new string[]{"SkeletonK1"}));
	}
}
