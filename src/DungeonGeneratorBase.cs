/*
 * Builds a dungeon inside a biome, fills its registered rooms with mobs, breakable objects, world
 * resources and stateful room objects, and saves what has changed. After generation, a subclass's
 * InitMobs registers weighted mob and boss groups, and spawnDungeon creates the parent object,
 * lays out the rooms and then runs the spawn steps, all of which read the shared room list. Mob
 * deaths, the hits left on breakables and resources, and room object states are kept in member
 * lists and dictionaries, and each change marks the biome dirty. Serialize writes this state in
 * the order the stream constructor reads it back, with older save versions handled step by step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using Bolt;

/// <summary>
/// Shared base for dungeon types: subclasses supply the mob setup, the room layout, the music and
/// the entrance objects, and this class spawns and tracks everything inside the dungeon.
/// </summary>
public abstract class DungeonGeneratorBase : DungeonGeneratorDataBase, ILightingScene, ICalledArea
{
	/// <summary>
	/// Set true only at the end of spawnDungeon and reset by unloadDungeon.
	/// </summary>
	public bool Active;
	/// <summary>
	/// Root transform of all spawned dungeon geometry, placed at the biome's world origin and
	/// dungeon height layer; breakables and resources are spawned at offsets from its position.
	/// </summary>
	protected Transform MyParent;
	protected BoxCollider MyCollider;

	/* Monsters */
	protected List<MobSpawnGroup> myMobGroups;
	/// <summary>
	/// Boss groups are chosen from this list and regular groups from myMobGroups; both are rebuilt
	/// before each InitMobs call.
	/// </summary>
	protected List<MobSpawnGroup> myBossGroups;

	/* Temporary members */
	private List<String> m_mobDeathList;
	/// <summary>
	/// Saved state of each room init object, keyed by "roomIndex-objectIndex"; a missing key means
	/// state 0.
	/// </summary>
	private Dictionary<String, byte> m_eventStateListe;
	/// <summary>
	/// Sum of the chances of all registered regular groups, used as the upper bound of the weighted
	/// roll in spawnGroupAbs; 0 means nothing registered.
	/// </summary>
	private float m_maxMobChance;
	private float m_maxBossChance;
	private String m_dungeonNameKey;
	/// <summary>
	/// Rooms added through registerRoomObject; the spawn, breakable, resource and event steps all
	/// walk this list, and their index-based IDs depend on its order.
	/// </summary>
	private List<RoomRegister> m_roomlist;
	/// <summary>
	/// Null until breakables have been generated or loaded; spawnRoomStuff uses null as the sign
	/// that first-time generation is still needed.
	/// </summary>
	private List<BreakableRegister> m_breakable;
	private List<WorldResourceRegister> m_worldResources;
	/// <summary>
	/// Multipliers pushed by startMobGroup; every group registered while entries are on the stack
	/// gets its chance scaled by their product.
	/// </summary>
	private Stack<float> m_GroupStack;

	/// <summary>
	/// This class represents a room and all relevant values for spawning mobs
	/// </summary>
	private class RoomRegister
	{
		public GameObject GameObject;
		public RoomDefinition RoomDefinition;
		public SectionDefinition SectionDefinition;

		public RoomRegister(GameObject go, RoomDefinition rd, SectionDefinition sd)
		{
			GameObject = go;
			RoomDefinition = rd;
			SectionDefinition = sd;
		}
	}

	/// <summary>
	/// Saved record of one breakable object: its type, the hits it has left, and its position
	/// relative to the dungeon parent; GameObject links to the live instance so hit events can be
	/// matched back to it.
	/// </summary>
	private class BreakableRegister : ISerializable
	{
		public EBreakableType Type;
		public byte Life;
		public Vector3 Position;
		public float Rotation;
		
		public WorldBreakable GameObject;

		/// <summary>
		/// New records start at the full hit count for their type.
		/// </summary>
		public BreakableRegister(Vector3 position, EBreakableType type, float rotation)
		{
			Position = position;
			Type = type;
			Life = WorldBreakableHelper.getMaxHitsFor(Type);
			Rotation = rotation;
		}

		/// <summary>
		/// Reads the layout written by Serialize; only version 0 is understood, and any other
		/// version byte reads nothing more.
		/// </summary>
		public BreakableRegister(MemoryStream ms)
		{
			int version = CUtils.ReadFromStreamByte(ms);
			
			if (version == 0)
			{
				Type = (EBreakableType)CUtils.ReadFromStreamInt(ms);
				Life = CUtils.ReadFromStreamByte(ms);
				Position = CUtils.ReadFromStreamVector3(ms);
				Rotation = CUtils.ReadFromStreamUShort(ms);
			}
		}

		/// <summary>
		/// A breakable with no hits left is skipped by spawnRoomStuff, so destroyed objects stay
		/// gone after reload.
		/// </summary>
		public bool IsDestroyed { get { return Life == 0; } }

		public void Serialize(MemoryStream ms)
		{
			CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, (int)Type);
			CUtils.WriteToStream(ms, Life);
			CUtils.WriteToStream(ms, Position);
			// Rotation is stored as a whole number of degrees, so the fraction is dropped, e.g.
			// 90.7 is saved as 90.
			CUtils.WriteToStream(ms, (ushort)Rotation);
		}
	}

	/// <summary>
	/// Saved record of one harvestable world resource, laid out like BreakableRegister with an
	/// extra rich flag.
	/// </summary>
	private class WorldResourceRegister : ISerializable
	{
		public EWorldResourceType Type;
		public byte Life;
		public bool IsRich;
		public Vector3 Position;
		public float Rotation;

		public WorldResource GameObject;

		public WorldResourceRegister(Vector3 position, EWorldResourceType type, float rotation)
		{
			Position = position;
			Type = type;
			Life = WorldResourceHelper.getMaxHitsFor(Type);
			// Richness is rolled once when the record is created and saved with it, so a reload
			// keeps the same result.
			IsRich = UnityEngine.Random.value <= CGlobals.WORLDRESOURCES_CHANCE_FOR_RICH;
			Rotation = rotation;
		}

		public WorldResourceRegister(MemoryStream ms)
		{
			int version = CUtils.ReadFromStreamByte(ms);

			if (version == 0)
			{
				Type = (EWorldResourceType)CUtils.ReadFromStreamInt(ms);
				Life = CUtils.ReadFromStreamByte(ms);
				IsRich = CUtils.ReadFromStreamBool(ms);
				Position = CUtils.ReadFromStreamVector3(ms);
				Rotation = CUtils.ReadFromStreamUShort(ms);
			}
		}

		public bool IsDestroyed { get { return Life == 0; } }

		public void Serialize(MemoryStream ms)
		{
			CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, (int)Type);
			CUtils.WriteToStream(ms, Life);
			CUtils.WriteToStream(ms, IsRich);
			CUtils.WriteToStream(ms, Position);
			CUtils.WriteToStream(ms, (ushort)Rotation);
		}
	}

	#region Dungeon Initialization
	/// <summary>
	/// Fresh dungeon: the room names go to the base data class, and the death list and event states
	/// start empty.
	/// </summary>
	public DungeonGeneratorBase(string dungeonNameKey, string[] rooms) : base(rooms)
	{
		m_roomlist = new List<RoomRegister>();
		m_dungeonNameKey = dungeonNameKey;
		m_mobDeathList = new List<string>();
		m_eventStateListe = new Dictionary<string, byte>();
	}

	/// <summary>
	/// Loads a saved dungeon after the base class has read its own part; each later version adds
	/// fields, read here in the same order Serialize writes them.
	/// </summary>
	public DungeonGeneratorBase(MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
	{
		m_roomlist = new List<RoomRegister>();
		// The version byte decides which of the optional blocks below are present in the stream.
		byte version = CUtils.ReadFromStreamByte(ms);

		if (version >= 0)
		{
			m_dungeonNameKey = CUtils.ReadFromStreamString(ms);

			if (version == 0)
			{
				// Version 0 saves held mob groups; they are read only to move the stream past
				// them, since the groups used come from InitMobs.
				int mobgroupcount = CUtils.ReadFromStreamInt(ms);
				for(int i = 0; i < mobgroupcount; i++)
				{
					new MobSpawnGroup(ms);
				}
			}
			// Death list and event states exist from version 2; older saves start with both empty.
			if (version >= 2)
			{
				int size = CUtils.ReadFromStreamInt(ms);
				m_mobDeathList = new List<string>(size);
				for (int i = 0; i < size; i++)
				{
					m_mobDeathList.Add(CUtils.ReadFromStreamString(ms));
				}

				size = CUtils.ReadFromStreamInt(ms);
				m_eventStateListe = new Dictionary<string, byte>(size);
				for (int i = 0; i < size; i++)
				{
					m_eventStateListe.Add(CUtils.ReadFromStreamString(ms), CUtils.ReadFromStreamByte(ms));
				}
			}
			else
			{
				m_mobDeathList = new List<string>();
				m_eventStateListe = new Dictionary<string, byte>();
			}

			// Version 3 breakable entries are read and dropped, leaving m_breakable null so
			// spawnRoomStuff generates new breakables.
			if (version == 3)
			{
				bool hasBreakable = CUtils.ReadFromStreamBool(ms);
				if (hasBreakable)
				{
					int breakableCount = CUtils.ReadFromStreamInt(ms);
					for (int i = 0; i < breakableCount; i++)
					{
						CUtils.ReadFromStreamInt(ms);
						CUtils.ReadFromStreamByte(ms);
						CUtils.ReadFromStreamVector3(ms);
					}
				}
			}

			// From version 4 on, breakables are saved only if they had been generated; a false
			// flag leaves the list null.
			if (version >= 4)
			{
				bool hasBreakable = CUtils.ReadFromStreamBool(ms);
				if (hasBreakable)
				{
					int breakableCount = CUtils.ReadFromStreamInt(ms);
					m_breakable = new List<BreakableRegister>(breakableCount);
					for (int i = 0; i < breakableCount; i++)
					{
						m_breakable.Add(new BreakableRegister(ms));
					}
				}
			}

			// World resources use the same flag, count and records layout from version 5.
			if (version >= 5)
			{
				bool hasResources = CUtils.ReadFromStreamBool(ms);
				if (hasResources)
				{
					int resourceCount = CUtils.ReadFromStreamInt(ms);
					m_worldResources = new List<WorldResourceRegister>(resourceCount);
					for (int i = 0; i < resourceCount; i++)
					{
						m_worldResources.Add(new WorldResourceRegister(ms));
					}
				}
			}
		}
		else
		{
			throw new Exception("Illegal version");
		}
	}
	
	/// <summary>
	/// Multiplayer form: only the name key follows the base data, matching SerializeMP; the death
	/// list and event states are not created here, and the mob and event steps that use them return
	/// early unless the session is server or singleplayer.
	/// </summary>
	public DungeonGeneratorBase(MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
	{
		m_roomlist = new List<RoomRegister>();
		m_dungeonNameKey = CUtils.ReadFromStreamString(ms);
	}

	public String AreaNameKey { get { return m_dungeonNameKey; } }

	public UnityEngine.Color AreaColor { get { return Color.gray; } }
	
	/// <summary>
	/// Both difficulty bounds report the same value, which by default is MaxDungeonMobLevel and so
	/// the biome's maximal area difficulty.
	/// </summary>
	public ushort MinAreaDifficulty { get { return DungeonAreaDifficulty; } }

	public ushort MaxAreaDifficulty { get { return DungeonAreaDifficulty; } }

	public EDayNightCycles DayNightCycle { get { return EDayNightCycles.Dungeon; } }

	protected virtual ushort DungeonAreaDifficulty { get { return MaxDungeonMobLevel; } }

	/// <summary>
	/// The minimal level of mob, that gets instanced in this dungeon.
	/// </summary>
	protected virtual ushort MinDungeonMobLevel { get { return MyBiome.MaxAreaDifficulty; } }

	/// <summary>
	/// The maximal level of mob, that gets instanced in this dungeon.
	/// </summary>
	protected virtual ushort MaxDungeonMobLevel { get { return MyBiome.MaxAreaDifficulty; } }

	/// <summary>
	/// Added to each specific room spawn's own difficulty and used for regular groups in
	/// spawnGroupAbs.
	/// </summary>
	protected virtual float DungeonMobDifficulty { get { return 1f; } }

	protected virtual float DungeonBossDifficulty { get { return 2f; } }

	/// <summary>
	/// Scales CGlobals.DUNGEON_MOB_SPAWN_CHANCE for the per-tile roll in spawnMobs.
	/// </summary>
	protected virtual float MobSpawnModifier { get { return 1f; } }

	/// <summary>
	/// Caps how many uncategorised room spawn points fire per room.
	/// </summary>
	protected virtual int MaxMobsInRoom { get { return 10; } }

	public virtual void addSpecialDropsToChests(ItemDropContainer idc, EChestType chesttype) { }

	/// <summary>
	/// Initializes mobs if the classes are ready
	/// </summary>
	protected override void OnAfterGeneration()
	{
		// Runs whenever the base data class reports generation finished.
		internInitMobs();
	}

	/// <summary>
	/// Resets both group lists and chance totals before InitMobs, so registering again does not add
	/// to groups from an earlier run.
	/// </summary>
	private void internInitMobs()
	{
		myMobGroups = new List<MobSpawnGroup>();
		myBossGroups = new List<MobSpawnGroup>();
		m_maxMobChance = 0f;
		m_maxBossChance = 0f;
		InitMobs();
	}

	/// <summary>
	/// Gets called when spawning dungeon
	/// </summary>
	public void spawnDungeon()
	{
		// The parent must exist before the later steps, because breakables and resources are
		// positioned relative to MyParent.position.
		GameObject go = new GameObject("DungeonParent");
		go.layer = LayerHelper.WorldLayer;
		MyParent = go.transform;
		// World x and z come from the biome coordinate times the biome side length; y stacks
		// dungeons by HeightID, e.g. HeightID 2 puts the parent at twice DUNGEON_HEIGHTLAYER.
		MyParent.position = new Vector3(MyBiome.BiomeCoord.X * TalDoriaWorldGen.BiomeSideSize, CGlobals.DUNGEON_HEIGHTLAYER * HeightID, MyBiome.BiomeCoord.Y * TalDoriaWorldGen.BiomeSideSize);
		// The collider is only added here; its size is left to the subclass code that builds the
		// dungeon.
		MyCollider = go.AddComponent<BoxCollider>();
		DoGeneration();
		createDungeon();
		// spawnMobs, spawnRoomStuff and initEvents all read m_roomlist, which is filled only
		// through registerRoomObject, so rooms must be registered by the time they run.
		spawnMobs();
		spawnRoomStuff();
		initEvents();
		Active = true;
	}

	protected abstract void InitMobs();
	#endregion

	#region Dungeon Management
	public abstract string AudioBGM { get; }

	public abstract byte[] DungeonEntranceObjectIDs { get; }

	protected abstract void createDungeon();

	/// <summary>
	/// Clears the room list and tears the dungeon down; on the server every entity in this dungeon
	/// is either moved out (players) or destroyed (everything else).
	/// </summary>
	public void unloadDungeon()
	{
		m_roomlist.Clear();
		Active = false;

		if (GameVars.Session.IsServer)
		{
			WorldEntity[] entitiesInDungeon = BaseManager<EntityManager>.Instance.getAllEntitiesInDungeon(DungeonID);
			foreach (WorldEntity ent in entitiesInDungeon)
			{
				Player p = ent as Player;
				if (p != null)
				{
					EntityManager.TeleportEntityOutOfDungeon(p, this);
				}
				else
				{
					ent.DestroyMe();
				}
			}
		}

		// Unity's null check also catches a parent whose object was already destroyed, so a second
		// unload does not try to destroy it again.
		if (MyParent != null && MyParent.gameObject != null)
		{
			GameObject.Destroy(MyParent.gameObject);
		}
	}
	#endregion

	#region Mob Stuff

	/// <summary>
	/// Spawns mobs on the server or in singleplayer only: first random groups on corridor-grid
	/// tiles, then the spawn points placed inside each registered room.
	/// </summary>
	private void spawnMobs()
	{
		if (!GameVars.Session.IsServerOrSingleplayer)
		{
			return;
		}

		for (int y = 0; y < mySection.Data.GetLength(1); y++)
		{
			for (int x = 0; x < mySection.Data.GetLength(0); x++)
			{
				// Only grid cells with value 4 can roll a random group; the tile coordinates are
				// offset by the section position before being converted to world units.
				if (mySection.Data[x, y] != 4)
				{
					continue;
				}

				if (MyRandom.NextDouble() < CGlobals.DUNGEON_MOB_SPAWN_CHANCE * MobSpawnModifier)
				{
					spawnMobGroupRel(mySection.PosX + x, mySection.PosY + y);
				}
			}
		}

		for (int i = 0; i < m_roomlist.Count; i++)
		{
			if (m_roomlist[i].GameObject == null)
			{
				Debug.Log("That shouldn't happen actually :o");
				continue;
			}
			// Room spawn markers are looked up under a child named "Scripts"; rooms without it or
			// without a RoomMobSpawnGroups component spawn no room mobs.
			Transform spawnObj = m_roomlist[i].GameObject.transform.Find("Scripts");
			if (spawnObj == null)
				continue;
			RoomMobSpawnGroups groups = spawnObj.GetComponentInChildren<RoomMobSpawnGroups>();
			if (groups == null)
				continue;

			RoomMobSpawn[] myMobSpawns = groups.GetComponentsInChildren<RoomMobSpawn>();
			List<RoomMobSpawn> mobSpawns = new List<RoomMobSpawn>();
			// One bucket per entry in MaxSpawnsPerCategory; spawn points whose CategoryID falls
			// outside that range, including negative IDs, go to the uncategorised list instead.
			List<RoomMobSpawn>[] mobSpawnsCategory = new List<RoomMobSpawn>[groups.MaxSpawnsPerCategory.Length];
			for (int r = 0; r < mobSpawnsCategory.Length; r++)
			{
				mobSpawnsCategory[r] = new List<RoomMobSpawn>();
			}
			foreach (RoomMobSpawn roomSpawn in myMobSpawns)
			{
				if (roomSpawn.CategoryID >= 0 && roomSpawn.CategoryID < mobSpawnsCategory.Length)
				{
					mobSpawnsCategory[roomSpawn.CategoryID].Add(roomSpawn);
				}
				else
				{
					mobSpawns.Add(roomSpawn);
				}
			}

			RoomRegister reg = m_roomlist[i];
			// Room centre in tiles: section offset plus inner-rect start plus half its size, minus
			// half a tile, e.g. PosX 10, min.x 2, size.x 5 gives 10+2+2.5-0.5 = 14, which is then
			// scaled by TileSize.
			float cx = reg.SectionDefinition.PosX + reg.RoomDefinition.Inner.min.x + reg.RoomDefinition.Inner.size.x * 0.5f - 0.5f;
			float cy = reg.SectionDefinition.PosY + reg.RoomDefinition.Inner.min.y + reg.RoomDefinition.Inner.size.y * 0.5f - 0.5f;

			// Uncategorised spawn points are never boss groups and share the MaxMobsInRoom cap.
			spawnMobCategory(mobSpawns, cx * TileSize, cy * TileSize, reg.RoomDefinition.RotationID, MaxMobsInRoom, false);

			for (int r2 = 0; r2 < mobSpawnsCategory.Length; r2++)
			{
				// Each category has its own cap, and the category whose index equals
				// IDForBossGroup spawns boss groups.
				spawnMobCategory(mobSpawnsCategory[r2], cx * TileSize, cy * TileSize, reg.RoomDefinition.RotationID, groups.MaxSpawnsPerCategory[r2], groups.IDForBossGroup == r2);
			}
		}
	}

	/// <summary>
	/// Shuffles the spawn points with MyRandom and fires them in that order until max of them have
	/// passed their chance roll; each one spawns a specific mob, a boss group or a regular group.
	/// </summary>
	private void spawnMobCategory(List<RoomMobSpawn> spawnGroup, float cx, float cy, int rot, int max, bool boss)
	{
		
		// Shuffling first means that when the cap is reached, which points got cut varies rather
		// than always being the last ones.
		CUtils.Shuffle(spawnGroup, MyRandom);

		for (int i = 0; i < spawnGroup.Count; i++)
		{
			RoomMobSpawn roomSpawn = spawnGroup[i];
			// A chance of 1 or more skips the roll entirely, so no number is drawn from MyRandom
			// for that point.
			if (roomSpawn.SpawnChance >= 1f || MyRandom.NextDouble() < roomSpawn.SpawnChance)
			{
				// The point's local x and z are rotated by the room's RotationID and then offset
				// from the room centre.
				Vector2 pos = CUtils.TransformPointWithRotation(new Vector2(roomSpawn.gameObject.transform.localPosition.x, roomSpawn.gameObject.transform.localPosition.z), rot);
				float x = cx + pos.x;
				float y = cy + pos.y;
				Mob m = null;
				if (roomSpawn.SpecificMob)
				{
					// The ID combines the shuffled index and the room centre so spawnMob can match
					// it against the death list.
					m = spawnMob(x, y, "s" + i + "-" + cx + "-" + cy, roomSpawn.MobID, roomSpawn.MobStage, DungeonMobDifficulty + roomSpawn.Difficulty);
					roomSpawn.SpawnedMobs = new Mob[] { m };
				}
				else if (boss)
				{
					roomSpawn.SpawnedMobs = spawnBossGroupAbs(x, y).ToArray();
				}
				else
				{
					roomSpawn.SpawnedMobs = spawnMobGroupAbs(x, y).ToArray();
				}
				// The cap counts successful rolls, even when the spawned group turns out empty; it
				// is checked after each point, so a max of 0 or less still lets the first point
				// try.
				max--;
			}
			if (max <= 0)
			{
				break;
			}
		}
	}

	#endregion

	#region Room Specials

	/// <summary>
	/// Creates breakables and world resources on first spawn, or restores them from saved records,
	/// then spawns the live objects for every record that still has hits left.
	/// </summary>
	private void spawnRoomStuff()
	{
		if (!GameVars.Session.IsServerOrSingleplayer)
		{
			return;
		}

		if (m_breakable == null)
		{
			// Initial generation
			m_breakable = new List<BreakableRegister>();
			generateBreakables();

			Debug.Log("Generated " + m_breakable.Count + " breakables!");
			// Marking the biome dirty makes the freshly generated records get saved.
			MyBiome.markAsDirty();
		}
		foreach(BreakableRegister br in m_breakable)
		{
			if (br.IsDestroyed)
			{
				continue;
			}

			WorldBreakable wb = BaseManager<EntityManager>.Instance.SpawnBreakable(DungeonAreaDifficulty, br.Type, br.Life, MyParent.position + br.Position, MyBiome.RegionID, DungeonID, br.Rotation);
			br.GameObject = wb;
			// The handler keeps the record's Life in step with the live object so damage survives
			// a reload.
			wb.OnHit += OnBreakableHit;
		}

		if(m_worldResources == null)
		{
			// Initial generation
			m_worldResources = new List<WorldResourceRegister>();
			loadWorldResources();

			Debug.Log("Found " + m_worldResources.Count + " world resources!");
			MyBiome.markAsDirty();
		}
		foreach (WorldResourceRegister br in m_worldResources)
		{
			if (br.IsDestroyed)
			{
				continue;
			}

			WorldResource wb = BaseManager<EntityManager>.Instance.SpawnWorldResource(DungeonAreaDifficulty, br.Type, br.Life, br.IsRich, MyParent.position + br.Position, MyBiome.RegionID, DungeonID, br.Rotation);
			br.GameObject = wb;
			wb.OnHit += OnWorldResourceHit;
		}
	}

	/// <summary>
	/// Finds the record whose live object sent the hit, copies its hits left into Life and flags
	/// the biome for saving.
	/// </summary>
	private void OnBreakableHit(System.Object sender, EventArgs e)
	{
		WorldBreakable wb = sender as WorldBreakable;
		if(wb == null)
		{
			return;
		}

		foreach(BreakableRegister br in m_breakable)
		{
			if(br.GameObject == wb)
			{
				br.Life = wb.HitsLeft;
			}
		}

		MyBiome.markAsDirty();
	}

	private void OnWorldResourceHit(System.Object sender, EventArgs e)
	{
		WorldResource wb = sender as WorldResource;
		if (wb == null)
		{
			return;
		}

		foreach (WorldResourceRegister br in m_worldResources)
		{
			if (br.GameObject == wb)
			{
				br.Life = wb.HitsLeft;
			}
		}

		MyBiome.markAsDirty();
	}

	/// <summary>
	/// Adds a record for every breakable spawn point in each room that passes its chance roll; a
	/// chance of 0.3 keeps the point when the draw is 0.3 or below.
	/// </summary>
	private void generateBreakables()
	{
		for (int i = 0; i < m_roomlist.Count; i++)
		{
			RoomRegister reg = m_roomlist[i];
			if (reg.GameObject == null)
			{
				Debug.Log("That shouldn't happen actually :o");
				continue;
			}
			Transform spawnObj = reg.GameObject.transform.Find("Scripts");
			if (spawnObj == null)
				continue;

			float cx = TileSize * (reg.SectionDefinition.PosX + reg.RoomDefinition.Inner.min.x + reg.RoomDefinition.Inner.size.x * 0.5f - 0.5f);
			float cy = TileSize * (reg.SectionDefinition.PosY + reg.RoomDefinition.Inner.min.y + reg.RoomDefinition.Inner.size.y * 0.5f - 0.5f);

			RoomBreakableSpawn[] roomBreakable = spawnObj.GetComponentsInChildren<RoomBreakableSpawn>();

			foreach (RoomBreakableSpawn roomSpawn in roomBreakable)
			{
				if (MyRandom.NextDouble() > roomSpawn.SpawnChance)
				{
					continue;
				}

				Vector2 pos = CUtils.TransformPointWithRotation(new Vector2(roomSpawn.gameObject.transform.localPosition.x, roomSpawn.gameObject.transform.localPosition.z), reg.RoomDefinition.RotationID);

				// Height comes straight from the marker's local y, while yaw is the marker's world
				// y rotation; the position stays relative to the dungeon parent.
				m_breakable.Add(new BreakableRegister(new Vector3(cx + pos.x, roomSpawn.gameObject.transform.localPosition.y, cy + pos.y), roomSpawn.Type, roomSpawn.gameObject.transform.rotation.eulerAngles.y));
			}
		}
	}

	/// <summary>
	/// Same placement rule as generateBreakables, for world resource spawn points.
	/// </summary>
	private void loadWorldResources()
	{
		for (int i = 0; i < m_roomlist.Count; i++)
		{
			if (m_roomlist[i] == null || m_roomlist[i].GameObject == null) continue;
			Transform spawnObj = m_roomlist[i].GameObject.transform.Find("Scripts");
			if (spawnObj == null)
				continue;

			RoomRegister reg = m_roomlist[i];
			float cx = TileSize * (reg.SectionDefinition.PosX + reg.RoomDefinition.Inner.min.x + reg.RoomDefinition.Inner.size.x * 0.5f - 0.5f);
			float cy = TileSize * (reg.SectionDefinition.PosY + reg.RoomDefinition.Inner.min.y + reg.RoomDefinition.Inner.size.y * 0.5f - 0.5f);
			RoomWorldResourceSpawn[] roomResources = spawnObj.GetComponentsInChildren<RoomWorldResourceSpawn>();
			for (int j = 0; j < roomResources.Length; j++)
			{
				if (MyRandom.NextDouble() > roomResources[j].SpawnChance)
				{
					continue;
				}

				Vector2 pos = CUtils.TransformPointWithRotation(new Vector2(roomResources[j].gameObject.transform.localPosition.x, roomResources[j].gameObject.transform.localPosition.z), m_roomlist[i].RoomDefinition.RotationID);
				m_worldResources.Add(new WorldResourceRegister(new Vector3(cx + pos.x, roomResources[j].gameObject.transform.localPosition.y, cy + pos.y), roomResources[j].ResourceType, roomResources[j].gameObject.transform.rotation.eulerAngles.y));
			}
		}
	}

	/// <summary>
	/// Runs only on the server or in singleplayer while Bolt networking is running; it hands each
	/// room init object its saved state and listens for changes.
	/// </summary>
	private void initEvents()
	{
		if(!BoltNetwork.isRunning || !GameVars.Session.IsServerOrSingleplayer)
		{
			return;
		}

		for (int i = 0; i < m_roomlist.Count; i++)
		{
			if (m_roomlist[i] == null || m_roomlist[i].GameObject == null) continue;
			Transform spawnObj = m_roomlist[i].GameObject.transform.Find("Scripts");
			if (spawnObj == null)
				continue;

			RoomInitObject[] roomInitObjects = spawnObj.GetComponentsInChildren<RoomInitObject>();
			for(int j = 0; j < roomInitObjects.Length; j++)
			{
				// The key is the room's index in m_roomlist plus the object's index in that room,
				// so it only matches saved state while rooms and objects come in the same order.
				String uniqueID = i + "-" + j;
				byte state;
				if (!m_eventStateListe.TryGetValue(uniqueID, out state))
				{
					state = 0;
				}

				// Objects without a saved entry start in state 0.
				roomInitObjects[j].Init(uniqueID, this, m_roomlist[i].RoomDefinition.RotationY, state);
				roomInitObjects[j].OnStateChanged += OnEventStateChanged;
			}
		}
	}
	
	/// <summary>
	/// Stores the object's new state under its ID and flags the biome for saving.
	/// </summary>
	private void OnEventStateChanged(System.Object sender, EventArgs e)
	{
		RoomInitObject rio = sender as RoomInitObject;
		if(rio == null)
		{
			return;
		}

		m_eventStateListe[rio.UniqueID] = rio.MyState;
		MyBiome.markAsDirty();
	}
	#endregion

	#region Monster Stuff

	/// <summary>
	/// Subclasses call this while laying out rooms; every later room-based step depends on the
	/// entries added here.
	/// </summary>
	protected void registerRoomObject(GameObject go, RoomDefinition rd, SectionDefinition sd)
	{
		m_roomlist.Add(new RoomRegister(go, rd, sd));
	}
	
	/// <summary>
	/// The following groups will have the specified chance * current multiplier.
	/// </summary>
	/// <param name="chance"></param>
	protected void startMobGroup(float chance)
	{
		if (m_GroupStack == null)
		{
			m_GroupStack = new Stack<float>();
		}
		m_GroupStack.Push(chance);
	}

	/// <summary>
	/// Mob groups after the call are not dependant on previous multipliers.
	/// </summary>
	protected void endMobGroup()
	{
		if (m_GroupStack == null)
		{
			m_GroupStack = new Stack<float>();
		}
		// Stack.Pop throws when the stack is empty, so each call needs a matching earlier
		// startMobGroup.
		m_GroupStack.Pop();
	}

	/// <summary>
	/// Registers the given mobs with equal chances to spawn
	/// </summary>
	/// <param name="mobIDs"></param>
	protected void registerMobGroups(params string[] mobIDs)
	{
		// Each ID becomes a single-mob group before equal chances are assigned.
		MobSpawnGroup[] groups = new MobSpawnGroup[mobIDs.Length];
		for(int i = 0; i < groups.Length; i++)
		{
			groups[i] = new MobSpawnGroup(mobIDs[i]);
		}

		registerMobGroups(groups);
	}

	/// <summary>
	/// Registers the given mobs with equal chances to spawn. 
	/// Make sure to not call startMobGroup before, to get proper equal chances.
	/// </summary>
	/// <param name="groups"></param>
	protected void registerMobGroups(params MobSpawnGroup[] groups)
	{
		// Each group gets 1/n before the stack multiplier is applied, e.g. six groups inside
		// startMobGroup(0.7) end up at about 0.117 each; an empty argument list registers nothing.
		float equalChance = 1f / groups.Length;
		foreach (MobSpawnGroup msg in groups)
		{
			msg.Chance = equalChance;
			registerMobGroup(msg);
		}
	}

	/// <summary>
	/// Scales the group's chance by the product of every active multiplier and adds it to the
	/// running total used for the weighted roll.
	/// </summary>
	protected void registerMobGroup(MobSpawnGroup group)
	{
		float multiplier = 1f;

		if (m_GroupStack != null)
		{
			foreach (float f in m_GroupStack)
			{
				multiplier *= f;
			}
		}

		group.Chance *= multiplier;

		myMobGroups.Add(group);
		m_maxMobChance += group.Chance;
	}

	/// <summary>
	/// Same as registerMobGroups, but for veteran version of the mobs.
	/// </summary>
	/// <param name="mobIDs"></param>
	protected void registerBossGroups(params string[] mobIDs)
	{
		MobSpawnGroup[] groups = new MobSpawnGroup[mobIDs.Length];
		for (int i = 0; i < groups.Length; i++)
		{
			// Each boss group holds just one veteran mob.
			groups[i] = new MobSpawnGroup().AddVeteran(mobIDs[i]);
		}

		registerBossGroups(groups);
	}

	/// <summary>
	/// Same as registerMobGroups, but for veteran version of the mobs.
	/// </summary>
	/// <param name="groups"></param>
	protected void registerBossGroups(params MobSpawnGroup[] groups)
	{
		float equalChance = 1f / groups.Length;
		foreach (MobSpawnGroup msg in groups)
		{
			msg.Chance = equalChance;
			registerBossGroup(msg);
		}
	}

	/// <summary>
	/// Same as registerMobGroup but adds to the boss list and the boss total.
	/// </summary>
	protected void registerBossGroup(MobSpawnGroup group)
	{
		float multiplier = 1f;

		if (m_GroupStack != null)
		{
			foreach (float f in m_GroupStack)
			{
				multiplier *= f;
			}
		}

		group.Chance *= multiplier;

		myBossGroups.Add(group);
		m_maxBossChance += group.Chance;
	}
	
	/// <summary>
	/// Tile coordinates are converted to dungeon units by TileSize before spawning.
	/// </summary>
	protected List<Mob> spawnMobGroupRel(int tx, int ty)
	{
		return spawnMobGroupAbs(tx * TileSize, ty * TileSize);
	}

	protected List<Mob> spawnMobGroupAbs(float x, float y)
	{
		return spawnGroupAbs(x, y, false);
	}

	protected List<Mob> spawnBossGroupRel(int tx, int ty)
	{
		return spawnBossGroupAbs(tx * TileSize, ty * TileSize);
	}

	protected List<Mob> spawnBossGroupAbs(float x, float y)
	{
		return spawnGroupAbs(x, y, true);
	}

	/// <summary>
	/// Picks one group by weighted roll, checks the spot is free and spawns every mob in the group
	/// at the same point; a failed check returns an empty list.
	/// </summary>
	private List<Mob> spawnGroupAbs(float x, float y, bool boss)
	{
		List<Mob> retMobs = new List<Mob>();
		// && binds tighter than ||, so this tests only the total that belongs to the requested
		// kind, regular or boss.
		if (!boss && m_maxMobChance == 0 || boss && m_maxBossChance == 0)
		{
			Debug.LogWarning("No mobs [" + boss + "] registered for [" + GetType() + " class]");
			return retMobs;
		}

		Queue<string> mobNames = new Queue<string>();
		Queue<EMobStage> mobStages = new Queue<EMobStage>();
		// The roll is drawn from 0 up to the total chance of the chosen list.
		float rand = (float)(MyRandom.NextDouble() * (boss ? m_maxBossChance : m_maxMobChance));

		List<MobSpawnGroup> lmsg = boss ? myBossGroups : myMobGroups;

		foreach (MobSpawnGroup msg in lmsg)
		{
			// Walks the groups, subtracting each chance until the roll fits: with chances 0.5, 0.3
			// and 0.2 and a roll of 0.65, the first is passed (0.15 left) and the second is
			// picked.
			if (rand <= msg.Chance)
			{
				msg.AddMobsToQueues(mobNames, mobStages);
				break;
			}
			else
			{
				rand -= msg.Chance;
			}
		}

		// Nothing is spawned if no group matched or the chosen group added no mobs.
		if (mobNames.Count == 0)
		{
			return retMobs;
		}
		
		// MyPosition's y maps to the world z axis, and HeightValue sets the height.
		Vector3 pos = new Vector3(MyPosition.x + x, HeightValue, MyPosition.y + y);
		// Any collider on the WorldObjectsAndStuff layers within one unit of the spot cancels the
		// whole group.
		Collider[] cols = Physics.OverlapSphere(pos, 1f, LayerHelper.WorldObjectsAndStuff);
		if (cols.Length > 0)
		{
			return retMobs;
		}

		int id = 0;
		while (mobNames.Count > 0)
		{
			// Each mob's ID is the spot plus its index in the group, so deaths are tracked per
			// member.
			Mob newMob = spawnMob(pos, x + "-" + y + "-" + (id++), mobNames.Dequeue(), mobStages.Dequeue(), boss ? DungeonBossDifficulty : DungeonMobDifficulty);

			if (newMob != null)
			{
				retMobs.Add(newMob);
			}
		}

		return retMobs;
	}

	protected Mob spawnMob(float x, float y, String uniqueID, String name, EMobStage stage)
	{
		return spawnMob(x, y, uniqueID, name, stage, DungeonMobDifficulty);
	}

	/// <summary>
	/// Offsets dungeon coordinates by MyPosition and uses HeightValue as the height, like
	/// spawnGroupAbs.
	/// </summary>
	protected Mob spawnMob(float x, float y, String uniqueID, String name, EMobStage stage, float difficulty)
	{
		return spawnMob(new Vector3(MyPosition.x + x, HeightValue, MyPosition.y + y), uniqueID, name, stage, difficulty);
	}

	/// <summary>
	/// Returns null for mobs already in the death list or when the database fails to spawn one;
	/// otherwise tags the mob with its ID and listens for its death.
	/// </summary>
	private Mob spawnMob(Vector3 position, String uniqueID, String name, EMobStage stage, float difficulty)
	{
		if (m_mobDeathList.Contains(uniqueID))
		{
			return null;
		}

		// Random.Range on integers excludes its upper bound, so the +1 makes the level range
		// inclusive, e.g. 5 to 7 can roll 5, 6 or 7.
		Mob m = MobDatabase.Instance.SpawnMob(name, position, (ushort)UnityEngine.Random.Range(MinDungeonMobLevel, MaxDungeonMobLevel + 1), stage, difficulty, MyBiome.RegionID, DungeonID);
		
		if (m == null)
		{
			return null;
		}

		m.UniqueID = uniqueID;
		m.OnDieEvent += OnMobDie;
		
		return m;
	}
	
	/// <summary>
	/// Records a dead mob's ID once and flags the biome for saving; repeated deaths of the same ID
	/// are ignored.
	/// </summary>
	private void OnMobDie(object sender, EventArgs args)
	{
		Mob m = sender as Mob;
		if(m == null || m_mobDeathList.Contains(m.UniqueID))
		{
			return;
		}

		m_mobDeathList.Add(m.UniqueID);
		MyBiome.markAsDirty();
	}
	#endregion
	
	/// <summary>
	/// Writes version 5 after the base data; the field order must match the stream constructor.
	/// </summary>
	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);

		CUtils.WriteToStream(ms, (byte)5);
		CUtils.WriteToStream(ms, m_dungeonNameKey);
		CUtils.WriteToStream(ms, m_mobDeathList.Count);
		foreach (string s in m_mobDeathList)
		{
			CUtils.WriteToStream(ms, s);
		}

		// Only non-zero states are saved, since a missing key loads as state 0 anyway.
		CUtils.WriteToStream(ms, m_eventStateListe.Count(kv => kv.Value != 0));
		foreach (KeyValuePair<string, byte> kv in m_eventStateListe)
		{
			if (kv.Value == 0)
			{
				continue;
			}

			CUtils.WriteToStream(ms, kv.Key);
			CUtils.WriteToStream(ms, kv.Value);
		}

		// The flag preserves the difference between never generated (null) and generated but
		// empty.
		CUtils.WriteToStream(ms, !(m_breakable == null));
		if(m_breakable != null)
		{
			CUtils.WriteToStream(ms, m_breakable.Count);
			for(int i = 0; i < m_breakable.Count; i++)
			{
				m_breakable[i].Serialize(ms);
			}
		}

		CUtils.WriteToStream(ms, !(m_worldResources == null));
		if (m_worldResources != null)
		{
			CUtils.WriteToStream(ms, m_worldResources.Count);
			for (int i = 0; i < m_worldResources.Count; i++)
			{
				m_worldResources[i].Serialize(ms);
			}
		}
	}

	/// <summary>
	/// Multiplayer data carries only the name key, matching the multiplayer constructor.
	/// </summary>
	public override void SerializeMP(MemoryStream ms)
	{
		base.SerializeMP(ms);

		CUtils.WriteToStream(ms, m_dungeonNameKey);
	}

	/// <summary>
	/// Below difficulty 9, bosses are lone veterans and regular groups are single mobs with equal
	/// chances; from 9 up, each boss comes with two escorts, and regular groups split 70% single
	/// mobs and 30% pairs.
	/// </summary>
	protected void initBadTribesmen()
	{
		if (DungeonAreaDifficulty < 9)
		{
			registerBossGroups("BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4",
							   "BadTribesmanVetA1", "BadTribesmanVetA2", "BadTribesmanVetA3", "BadTribesmanVetA4",
							   "BadTribesmanVetM1", "BadTribesmanVetM2");
			registerMobGroups("BadTribesmanK1", "BadTribesmanK2",
							  "BadTribesmanA1", "BadTribesmanA2",
							  "BadTribesmanM1", "BadTribesmanM2");
		}
		else
		{
			registerBossGroups(new MobSpawnGroup("BadTribesmanK1", "BadTribesmanM2").AddVeteran("BadTribesmanVetK1"),
							   new MobSpawnGroup("BadTribesmanK2", "BadTribesmanA1").AddVeteran("BadTribesmanVetK2"),
							   new MobSpawnGroup("BadTribesmanA1", "BadTribesmanM1").AddVeteran("BadTribesmanVetK3"),
							   new MobSpawnGroup("BadTribesmanM1", "BadTribesmanA2").AddVeteran("BadTribesmanVetK4"),
							   new MobSpawnGroup("BadTribesmanM2", "BadTribesmanK1").AddVeteran("BadTribesmanVetA1"),
							   new MobSpawnGroup("BadTribesmanK1", "BadTribesmanM2").AddVeteran("BadTribesmanVetA2"),
							   new MobSpawnGroup("BadTribesmanK2", "BadTribesmanA1").AddVeteran("BadTribesmanVetA3"),
							   new MobSpawnGroup("BadTribesmanA1", "BadTribesmanM1").AddVeteran("BadTribesmanVetA4"),
							   new MobSpawnGroup("BadTribesmanM1", "BadTribesmanA2").AddVeteran("BadTribesmanVetM1"),
							   new MobSpawnGroup("BadTribesmanM2", "BadTribesmanK1").AddVeteran("BadTribesmanVetM2"));

			startMobGroup(0.7f);
			registerMobGroups("BadTribesmanK1", "BadTribesmanK2",
							  "BadTribesmanA1", "BadTribesmanA2",
							  "BadTribesmanM1", "BadTribesmanM2");
			endMobGroup();

			startMobGroup(0.3f);
			registerMobGroups(new MobSpawnGroup("BadTribesmanK1", "BadTribesmanM2"),
							  new MobSpawnGroup("BadTribesmanK2", "BadTribesmanA1"),
							  new MobSpawnGroup("BadTribesmanA1", "BadTribesmanM1"),
							  new MobSpawnGroup("BadTribesmanA2", "BadTribesmanK2"),
							  new MobSpawnGroup("BadTribesmanM1", "BadTribesmanA2"),
							  new MobSpawnGroup("BadTribesmanM2", "BadTribesmanK1")
							  );
			endMobGroup();
		}
	}

	/// <summary>
	/// Same pattern as initBadTribesmen: from difficulty 9, six singles at about 0.117 each and six
	/// pairs at 0.05 each add up to a total of 1.
	/// </summary>
	protected void initZombies()
	{
		if (DungeonAreaDifficulty < 9)
		{
			registerBossGroups("ZombieVetK1", "ZombieVetA1");
			registerMobGroups("ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
		}
		else
		{
			registerBossGroups(new MobSpawnGroup("ZombieK2", "ZombieA1").AddVeteran("ZombieVetK1"),
							   new MobSpawnGroup("ZombieA2", "ZombieK2").AddVeteran("ZombieVetK1"),
							   new MobSpawnGroup("ZombieK3", "ZombieA1").AddVeteran("ZombieVetA1"),
							   new MobSpawnGroup("ZombieA3", "ZombieK1").AddVeteran("ZombieVetA1"));

			startMobGroup(0.7f);
			registerMobGroups("ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			endMobGroup();

			startMobGroup(0.3f);
			registerMobGroups(new MobSpawnGroup("ZombieK1", "ZombieK3"),
							  new MobSpawnGroup("ZombieK2", "ZombieA3"),
							  new MobSpawnGroup("ZombieK3", "ZombieA2"),
							  new MobSpawnGroup("ZombieA1", "ZombieK2"),
							  new MobSpawnGroup("ZombieA2", "ZombieA1"),
							  new MobSpawnGroup("ZombieA3", "ZombieK1")
							  );
			endMobGroup();
		}
	}

	/// <summary>
	/// Same pattern with skeleton groups, splitting regular groups 70% singles and 30% pairs from
	/// difficulty 9.
	/// </summary>
	protected void initSkeletons()
	{
		if (DungeonAreaDifficulty < 9)
		{
			registerBossGroups("SkeletonVetK1", "SkeletonVetM1", "SkeletonVetA1");
			registerMobGroups("SkeletonK1", "SkeletonM1", "SkeletonA1");
		}
		else
		{
			registerBossGroups(new MobSpawnGroup("SkeletonA1", "SkeletonA1").AddVeteran("SkeletonVetK1"),
							   new MobSpawnGroup("SkeletonA1", "SkeletonM1").AddVeteran("SkeletonVetK1"),
							   new MobSpawnGroup("SkeletonM1", "SkeletonM1").AddVeteran("SkeletonVetK1"),
							   new MobSpawnGroup("SkeletonK1", "SkeletonK1").AddVeteran("SkeletonVetM1"),
							   new MobSpawnGroup("SkeletonK1", "SkeletonA1").AddVeteran("SkeletonVetM1"),
							   new MobSpawnGroup("SkeletonA1", "SkeletonA1").AddVeteran("SkeletonVetM1"),
							   new MobSpawnGroup("SkeletonK1", "SkeletonK1").AddVeteran("SkeletonVetA1"),
							   new MobSpawnGroup("SkeletonK1", "SkeletonM1").AddVeteran("SkeletonVetA1"),
							   new MobSpawnGroup("SkeletonM1", "SkeletonM1").AddVeteran("SkeletonVetA1")
							   );

			startMobGroup(0.7f);
			registerMobGroups("SkeletonK1", "SkeletonM1", "SkeletonA1");
			endMobGroup();

			startMobGroup(0.3f);
			registerMobGroups(new MobSpawnGroup("SkeletonK1", string.Empty),
							  new MobSpawnGroup("SkeletonK1", "SkeletonA1"),
							  new MobSpawnGroup("SkeletonK1", "SkeletonM1"),
							  new MobSpawnGroup("SkeletonA1", "SkeletonM1"),
							  new MobSpawnGroup("BadTribesmanM1", "BadTribesmanA2"),
							  new MobSpawnGroup("BadTribesmanM2", "BadTribesmanK1")
							  );
			endMobGroup();
		}
	}

	/// <summary>
	/// From difficulty 9, the two singles get 0.3 each and the three pairs about 0.133 each.
	/// </summary>
	protected void initGoblins()
	{
		if (DungeonAreaDifficulty < 9)
		{
			registerBossGroups("GoblinVetM1");
			registerMobGroups("GoblinK1", "GoblinA1");
		}
		else
		{
			registerBossGroups(new MobSpawnGroup("GoblinK1", "GoblinK1").AddVeteran("GoblinVetM1"),
							   new MobSpawnGroup("GoblinA1", "GoblinA1").AddVeteran("GoblinVetM1"),
							   new MobSpawnGroup("GoblinK1", "GoblinA1").AddVeteran("GoblinVetM1"));

			startMobGroup(0.6f);
			registerMobGroups("GoblinK1", "GoblinA1");
			endMobGroup();

			startMobGroup(0.4f);
			registerMobGroups(new MobSpawnGroup("GoblinK1", "GoblinK1"),
							  new MobSpawnGroup("GoblinK1", "GoblinA1"),
							  new MobSpawnGroup("GoblinA1", "GoblinA1")
							  );
			endMobGroup();
		}
	}

	/// <summary>
	/// From difficulty 9, the four singles get 0.15 each and the four pairs 0.1 each, giving a
	/// total of 1.
	/// </summary>
	protected void initBandits()
	{
		if (DungeonAreaDifficulty < 9)
		{
			registerBossGroups("BanditVetK1", "BanditVetK2", "BanditVetA1", "BanditVetA2");
			registerMobGroups("BanditK1", "BanditK2", "BanditA1", "BanditA2");
		}
		else
		{
			registerBossGroups(new MobSpawnGroup("BanditK1", "BanditK2").AddVeteran("BanditVetK1"),
							   new MobSpawnGroup("BanditA1", "BanditA2").AddVeteran("BanditVetK2"),
							   new MobSpawnGroup("BanditK1", "BanditK2").AddVeteran("BanditVetA1"),
							   new MobSpawnGroup("BanditA1", "BanditA2").AddVeteran("BanditVetA2"));

			startMobGroup(0.6f);
			registerMobGroups("BanditK1", "BanditK2", "BanditA1", "BanditA2");
			endMobGroup();

			startMobGroup(0.4f);
			registerMobGroups(new MobSpawnGroup("BanditK1", "BanditK2"),
							  new MobSpawnGroup("BanditK1", "BanditA2"),
							  new MobSpawnGroup("BanditK2", "BanditA1"),
							  new MobSpawnGroup("BanditA1", "BanditA2")
							  );
			endMobGroup();
		}
	}
}
