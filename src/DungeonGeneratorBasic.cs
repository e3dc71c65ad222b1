/*
 * Turns a section's cell grid into a tile map in which each byte packs a tile ID and a rotation,
 * then instantiates tile, ground, room and exit-teleporter prefabs under MyParent.
 * OnAfterGeneration fills myDungeonData through calcTileMap and draws wallSeed. The multiplayer
 * stream constructor restores both values instead. createDungeon reads both values, so one of
 * these two paths must run before it. SerializeMP and the multiplayer constructor use the same
 * field order: wallSeed, width, height, then cells with y in the outer loop. Serialize adds only a
 * version byte, and the biome-stream constructor checks it.
 */
using System;
using UnityEngine;

public abstract class DungeonGeneratorBasic : DungeonGeneratorBase {
	//TILES
	public const int ID_TILE_GROUND = 0;
	public const int ID_TILE_STRAIGHT = 1;
	public const int ID_TILE_CORNER = 2;
	public const int ID_TILE_TJUNCTION = 3;
	public const int ID_TILE_CROSSWAY = 4;
	public const int ID_TILE_DEADEND = 5;

	/// <summary>
	/// Indexed [x, y] relative to the section. Bits 0-5 hold the tile ID and bits 6-7 hold the
	/// number of quarter turns; a byte of 0 means no tile.
	/// </summary>
	protected byte[,] myDungeonData;
	/// <summary>
	/// Seeds the generator that picks prefab variants in createDungeon. SerializeMP writes it next
	/// to the map, so the reading side seeds from the same value.
	/// </summary>
	private int wallSeed;

	public DungeonGeneratorBasic(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms) {}

	public DungeonGeneratorBasic(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome) {
		// Only version 0 is accepted, so any other leading byte aborts construction.
		byte version = CUtils.ReadFromStreamByte(ms);
		switch(version) {
			case 0: break;
			default: throw new Exception("Illegal version");
		}
	}

	public DungeonGeneratorBasic(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer) {
		//read dungeonData
		wallSeed = CUtils.ReadFromStreamInt(ms);
		int dataLengthX = CUtils.ReadFromStreamInt(ms);
		int dataLengthY = CUtils.ReadFromStreamInt(ms);
		// Each cell takes exactly one byte, so the grid can never need more bytes than remain in
		// the stream. The product is computed as long so that sizes such as 70000 by 70000 cannot
		// overflow int and slip past the check.
		if(dataLengthX < 0 || dataLengthY < 0 || (long)dataLengthX * dataLengthY > ms.Length - ms.Position) throw new Exception("Illegal dungeon data size");
		myDungeonData = new byte[dataLengthX, dataLengthY];

		// The y-outer, x-inner order must match SerializeMP, or cells land transposed.
		for(int y = 0; y < dataLengthY; y++) {
			for(int x = 0; x < dataLengthX; x++) {
				myDungeonData[x, y] = CUtils.ReadFromStreamByte(ms);
			}
		}
	}

	/// <summary>
	/// TileNames, TileIDs and TileAmounts are parallel: entry i gives a name, a tile ID and a
	/// variant count. Variants load as name plus index, for example "TileCorner0".
	/// </summary>
	protected virtual string[] TileNames { get { return new string[]{"TileGround", "TileStraight", "TileCorner", "TileTJunction", "TileCrossway", "TileDeadEnd"}; } }
	protected virtual int[] TileIDs { get { return new int[]{ID_TILE_GROUND, ID_TILE_STRAIGHT, ID_TILE_CORNER, ID_TILE_TJUNCTION, ID_TILE_CROSSWAY, ID_TILE_DEADEND}; } }
	protected virtual int[] TileAmounts { get { return new int[]{ 1,1,1,1,1,1 }; } }

	protected override void OnAfterGeneration() {
		base.OnAfterGeneration();
		//process dungeonData
		myDungeonData = calcTileMap(mySection);
		// Drawn after calcTileMap. Next(int.MinValue, int.MaxValue) never returns int.MaxValue.
		wallSeed = MyRandom.Next(int.MinValue, int.MaxValue);
	}

	protected override void createDungeon() {
		//tile instantiation
		string[] tileNames = TileNames;
		int[] tileIDs = TileIDs;
		int[] tileAmounts = TileAmounts;
		System.Random rnd = CUtils.getSystemRandom(wallSeed);
		// Indexed by tile ID rather than by position in TileIDs. Every ID must therefore be below
		// TileIDs.Length, and the IDs must be distinct, or an entry overflows or is overwritten.
		GameObject[][] prefabTileSet = new GameObject[tileIDs.Length][];
		for(int i = 0; i < prefabTileSet.Length; i++) {
			prefabTileSet[tileIDs[i]] = new GameObject[tileAmounts[i]];
			for(int v = 0; v < prefabTileSet[tileIDs[i]].Length; v++) prefabTileSet[tileIDs[i]][v] = BaseManager<SGDataManager>.Instance.LoadPrefabBiomesDungeon(MyBiome.BiomeType, SGDataManager.EBiomeDungeonSubtype.Tiles, tileNames[i]+v);
		}

		GameObject entrancePref = BaseManager<SGDataManager>.Instance.LoadPrefabObjects("TeleporterEntrance");
		//build tiles
		for(int j = 0; j < myDungeonData.GetLength(0); j++) {
			// Scans the whole packed map. Coordinates j and k are relative to the section.
			for(int k = 0; k < myDungeonData.GetLength(1); k++) {
				if(myDungeonData[j, k] == 0) continue;
				// Example: byte 130 (0b10000010) gives id 2, a corner, and rot 2, a 180° turn
				// about the Y axis.
				int id = myDungeonData[j, k] & 0b00111111;			// bits 0-5: ID
				int rot = (myDungeonData[j, k] & 0b11000000) >> 6;	// bits 6-7: Rotation

				// IDs that have no loaded prefab group are skipped instead of failing.
				if(id >= prefabTileSet.Length || prefabTileSet[id] == null) continue;

				//translate relative dungeon tile coordinates to world dungeon tile coordinates
				int x = j + mySection.PosX;
				// The position is offset by the section origin, then scaled by TileSize below.
				int y = k + mySection.PosY;

				// rnd is used once for the tile variant and once for the ground variant in each
				// cell, in scan order. Changing the loop order or the number of draws changes
				// which variants both peers pick.
				GameObject tilePrefab = GameObject.Instantiate(prefabTileSet[id][rnd.Next(prefabTileSet[id].Length)]) as GameObject;
				tilePrefab.name += x + "_" + y;
				tilePrefab.transform.parent = MyParent;
				tilePrefab.transform.localPosition = new Vector3(TileSize*x, 0, TileSize*y);
				tilePrefab.transform.rotation = Quaternion.AngleAxis(90*rot, Vector3.up);

				//Ground
				GameObject ground = GameObject.Instantiate(prefabTileSet[0][rnd.Next(prefabTileSet[0].Length)]) as GameObject;
				// Ground always comes from prefabTileSet[0], so ID_TILE_GROUND must be among
				// TileIDs. The ground is parented to the tile, so it takes the tile's rotation.
				ground.name = "Ground";
				ground.transform.parent = tilePrefab.transform;
				ground.transform.localPosition = Vector3.zero;
			}
		}

		//build rooms
		for(int c = 0; c < mySection.RoomList.Count; c++) {
			// Rooms are placed after the tiles, at their own centres and rotations, independent of
			// the tile map.
			DungeonGeneratorDataBase.RoomDefinition room = mySection.RoomList[c];
			// RoomInfo is looked up once and cached on the room definition for later passes.
			if(room.RoomInfo == null) room.RoomInfo = TalDoriaWorldGen.getDungeonRoomInfo(MyBiome.BiomeType, room.ID);
			DungeonRoomInfo roomInfo = room.RoomInfo;
			// The cast truncates the centre, so 3.5 becomes 3 before the section offset is added.
			int x = (int)room.CenterX + mySection.PosX;
			int y = (int)room.CenterY + mySection.PosY;
			GameObject roomPrefab = GameObject.Instantiate(roomInfo.RoomPrefab) as GameObject;
			registerRoomObject(roomPrefab, room, mySection);
			roomPrefab.name += x + "_" + y;
			roomPrefab.transform.parent = MyParent;
			roomPrefab.transform.localPosition = new Vector3(TileSize*x, 0, TileSize*y);
			roomPrefab.transform.rotation = Quaternion.AngleAxis(room.RotationY, Vector3.up);

			//teleporter?
			if(room.RoomInfo.IsEntranceRoom) {
				// The teleporter's position is set in world space from EntrancePosition and
				// HeightValue, not relative to the room, but it keeps the room's rotation.
				GameObject exitGO = GameObject.Instantiate(entrancePref) as GameObject;
				exitGO.transform.parent = roomPrefab.transform;
				exitGO.transform.position = new Vector3(EntrancePosition.x, HeightValue, EntrancePosition.y);
				exitGO.transform.localRotation = Quaternion.identity;
				WorldTeleporterData exitWTD = exitGO.GetComponent<WorldTeleporterData>();
				exitWTD.SetData(WorldTeleporterData.createDungeonExit(MyBiome.BiomeCoord, DungeonID));
			}
		}

		//colliders
		MyCollider.center = new Vector3(0.5f*TileSize*(mySize.X-1), -0.5f, 0.5f*TileSize*(mySize.Y-1));
		// Tile centres sit at TileSize times the index, so the box is shifted by half of (size
		// minus 1) tiles. For example, with mySize.X 10 and TileSize 4, the centre x is 18 and the
		// size is 40, covering -2 to 38.
		MyCollider.size = new Vector3(TileSize*mySize.X, 1, TileSize*mySize.Y);
	}

	/// <summary>
	/// Cells with value 0 or 5 produce no tile, value 4 is handled as a connector, and any other
	/// value as a room cell. From countNeighboursCenter, element 2 is used as a neighbour count and
	/// the signs of elements 0 and 1 choose the rotation.
	/// </summary>
	private byte[,] calcTileMap(DungeonGeneratorDataBase.SectionDefinition section) {
		byte[,] dungeonData = new byte[section.Data.GetLength(0), section.Data.GetLength(1)];
		for(int y = 0; y < section.Data.GetLength(1); y++) {
			for(int x = 0; x < section.Data.GetLength(0); x++) {
				//skip emty
				if(section.Data[x, y] == 0 || section.Data[x, y] == 5) continue;
				//process non empty
				int tileID = 0;
				// These stay 0 when no case matches, which packs to 0, an empty cell.
				int tileRot = 0;
				if(section.Data[x, y] == 4) { //connector
					int[] cNeighbour = countNeighboursCenter(section.Data, x, y, 3, 4, true, false);
					// A count of 4 becomes a crossway, 3 a T-junction, 2 a straight or a corner,
					// and 1 a dead end.
					if(cNeighbour[2] == 4) tileID = ID_TILE_CROSSWAY;
					else if(cNeighbour[2] == 3) {
						tileID = ID_TILE_TJUNCTION;
						// The rotation checks run in order and the last match wins. For example,
						// element 0 of -1 gives rot 3 even if an earlier check matched; when none
						// match, rot stays 0.
						if(cNeighbour[0] > 0) tileRot = 1;
						if(cNeighbour[1] < 0) tileRot = 2;
						if(cNeighbour[0] < 0) tileRot = 3;
					} else if(cNeighbour[2] == 2) {
						// Two neighbours whose offset elements cancel to 0,0 lie on opposite
						// sides, so the tile is straight; otherwise it is a corner.
						if(cNeighbour[0] == 0 && cNeighbour[1] == 0) {
							tileID = ID_TILE_STRAIGHT;
							// Turns the straight tile a quarter turn when the +x neighbour passes
							// sectionValueIs with these arguments.
							if(sectionValueIs(section.Data, x + 1, y, 3, 5, true)) tileRot = 1;
						} else {
							tileID = ID_TILE_CORNER;
							if(cNeighbour[0] > 0 && cNeighbour[1] < 0) tileRot = 1;
							if(cNeighbour[0] < 0 && cNeighbour[1] < 0) tileRot = 2;
							if(cNeighbour[0] < 0 && cNeighbour[1] > 0) tileRot = 3;
						}
					} else if(cNeighbour[2] == 1) {
						tileID = ID_TILE_DEADEND;
						if(cNeighbour[0] > 0) tileRot = 1;
						if(cNeighbour[1] < 0) tileRot = 2;
						if(cNeighbour[0] < 0) tileRot = 3;
					}
				} else { //room
					int[] cNeighbour = countNeighboursCenter(section.Data, x, y, 5, true, false);
					// A room cell whose count is 0 gets no tile.
					if(cNeighbour[2] == 0) continue;
					if(cNeighbour[2] == 2) { //check for proper connections on two opposite sides
						// When the +x cell passes the check, rooms are looked for at x-1 and x+1;
						// otherwise at y-1 and y+1.
						bool cVertical = sectionValueIs(section.Data, x + 1, y, 5, true);
						
						DungeonGeneratorDataBase.RoomDefinition room1 = getRoomAt(section, x + (cVertical ? -1 : 0), y + (cVertical ? 0 : -1));
						DungeonGeneratorDataBase.RoomDefinition room2 = getRoomAt(section, x + (cVertical ? 1 : 0), y + (cVertical ? 0 : 1));

						// A side counts only when a room exists there and that room reports a
						// connector at this cell.
						bool cRoom1 = room1 != null ? room1.hasConnectorAt(x, y) : false;
						bool cRoom2 = room2 != null ? room2.hasConnectorAt(x, y) : false;
						// Both sides give a straight tile, one side a dead end facing it, and
						// neither side no tile at all.
						if(cRoom1 && cRoom2) {
							//full
							tileID = ID_TILE_STRAIGHT;
							tileRot = cVertical ? 1 : 0;
						} else if (cRoom1) { //only connected to room1 side
							tileID = ID_TILE_DEADEND;
							tileRot = cVertical ? 3 : 2;
						} else if (cRoom2) { //only connected to room2 side
							tileID = ID_TILE_DEADEND;
							tileRot = cVertical ? 1 : 0;
						} else { //no connection to either side, wall it
							continue;
						}
					} else if(sectionValueIs(section.Data, x - cNeighbour[0], y - cNeighbour[1], 4, true)) { //connector outside of room
						// The cell opposite the offset formed by elements 0 and 1 is tested. If it
						// passes, the tile is a straight piece, turned a quarter when element 0 is
						// nonzero.
						tileID = ID_TILE_STRAIGHT;
						tileRot = cNeighbour[0] != 0 ? 1 : 0;
					} else { //walls around single room
						// Same rotation order as the connector dead end: the last matching check
						// wins.
						tileID = ID_TILE_DEADEND;
						if(cNeighbour[0] > 0) tileRot = 1;
						if(cNeighbour[1] < 0) tileRot = 2;
						if(cNeighbour[0] < 0) tileRot = 3;
					}
				}

				// The rotation is packed into the top two bits. For example, rot 3 and ID 5 give
				// 192 + 5 = 197.
				dungeonData[x, y] = (byte)((tileRot << 6) + (tileID));
			}
		}
		return dungeonData;
	}

	//==============================================================
	// MULTIPLAYER ONLY STUFF
	//==============================================================

	public override void Serialize(System.IO.MemoryStream ms) {
		base.Serialize(ms);
		// Only the version byte is added here; the tile map and wallSeed travel through
		// SerializeMP.
		CUtils.WriteToStream(ms, (byte)0); //version
	}

	public override void SerializeMP(System.IO.MemoryStream ms) {
		base.SerializeMP(ms);
		// The field order must match the multiplayer constructor: wallSeed, width, height, then
		// the cells.
		CUtils.WriteToStream(ms, wallSeed);
		CUtils.WriteToStream(ms, myDungeonData.GetLength(0));
		CUtils.WriteToStream(ms, myDungeonData.GetLength(1));

		for(int y = 0; y < myDungeonData.GetLength(1); y++) {
			for(int x = 0; x < myDungeonData.GetLength(0); x++) {
				CUtils.WriteToStream(ms, myDungeonData[x, y]);
			}
		}
	}
}
