/*
 * Builds one square region of the world and keeps its state. A new region is generated from a
 * seeded random source: its path map, liquid map, entrances, dungeons, points of interest and
 * resource nodes. A loaded region is rebuilt from a stream instead. After that the region answers
 * terrain height and block queries, and it spawns mobs, NPCs, chests, huge objects and resources
 * as chunks appear. Subclasses supply block ranges and tuning values and fill InitBiome and
 * InitMobGroups, which the constructor calls in a fixed order so each step sees the cells and
 * paths left by the steps before it. The object, path, liquid and voxel maps are shared state:
 * placements reserve raster cells in the object map, and height queries fill the voxel map as a
 * cache. Changes to entities or resources set the dirty flag so a caller can write the region with
 * Serialize, whose field order the stream constructor reads back.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using Uniblocks;

public abstract class WorldBiomeBase : ILightingScene, ICalledArea, ISerializable {

	/// <summary>
	/// Holds the persistent state of uniquely identified POI spawners (mobs, NPCs, chests), keyed
	/// by "X_Y_uniqueID". Only spawners with a non-empty unique ID are stored here, so a kill or an
	/// opened chest survives reloads.
	/// </summary>
	public Dictionary<string, WorldBiomeBase.POIEntityDefinition> POIEntityDefinitions;

	/**
	 * spawnable preconfigured objects by registerObject
	 */
	public List<float> ListPrefabChances;
	/// <summary>
	/// Parallel to ListPrefabChances: entry i of one list belongs to entry i of the other.
	/// registerObject appends to both together, and trySpawnObject and getObjectSpawnIDForGroup
	/// read both by the same index.
	/// </summary>
	public List<BiomePrefabGroup> ListPrefabs;
	/// <summary>
	/// Its count is the limit that spawnPOI checks against MaxPOIAmount.
	/// </summary>
	public List<GameObject> ListSpawnedPOIs;

	/**
	 * MobGroup registration functions and variables
	 */
	public List<MobSpawnGroup> ListMobGroups;
	/// <summary>
	/// Holds four per-stage tables, indexed by (int)EMobStage, that map a mob ID to its weight.
	/// addMobToGenericTable creates a stage's table on first use. The tables are not serialized;
	/// doInitMobGroups rebuilds them after loading.
	/// </summary>
	public Dictionary<string, float>[] ListMobTable;

	/**
	 * For exact positioned prefabs (e. g. monuments)
	 */
	public List<WorldBiomeBase.HugeObjectDefinition> HugeObjectsDefinitions;

	/// <summary>
	/// A definition's list index is its identity. spawnWorldResources stores the index as the
	/// spawned resource's UniqueID, and OnHitWorldResource parses it back, so entries may only be
	/// appended while resources are live.
	/// </summary>
	public List<WorldBiomeBase.WorldResourceDefinition> ListResourceDefinitions;

	/// <summary>
	/// Keyed by the full dungeon ID "X_Y_seed". internGenerateDungeon passes Count + 1 to the
	/// generator as its running number before adding the dungeon.
	/// </summary>
	public Dictionary<string, DungeonGeneratorBase> DungeonDefinitions;

	/// <summary>
	/// Backing field, written only through the BiomeCoord setter so that BiomePosition is
	/// recomputed together with it.
	/// </summary>
	private Index2D m_biomeCoord;

	/// <summary>
	/// Raster occupancy grid shared by paths, huge objects, prefabs and resources; a cell reserved
	/// by one placement makes isOccupied report it to every later placement.
	/// </summary>
	protected BiomeObjectMap MyObjectMap;
	protected BiomePathMap MyPathMap;
	protected BiomeLiquidMap MyLiquidMap;
	protected BiomeDungeonController MyDungeonController;
	/// <summary>
	/// Per raster cell cache of terrain heights and top-block overrides. refreshVoxelMap fills it
	/// around huge objects, and getPerlinAt fills it lazily.
	/// </summary>
	protected BiomeVoxelMap MyVoxelMap;

	/// <summary>
	/// These four noise parameters are copied from the virtual properties at generation and written
	/// to the stream, so a loaded region uses the stored values rather than whatever the properties
	/// return at load time.
	/// </summary>
	protected float myCurrentBiomeMountainHeight;
	protected float myCurrentBiomeDetailHeight;
	protected float myCurrentBiomeMountainFactor;
	protected float myCurrentBiomeDetailFactor;

	/// <summary>
	/// Holds four region-local entrance points, indexed like the Entrance properties (0 north, 1
	/// east, 2 south, 3 west). Vector2.zero marks "no entrance". A real entrance from CreatePathMap
	/// has one coordinate of at least 11.25, so it is never zero.
	/// </summary>
	private Vector2[] EntrancesCoord;

	/// <summary>
	/// Running sum of the Chance of every registered group. spawnMobGroup scales its random draw by
	/// this sum and refuses to spawn while it is zero.
	/// </summary>
	private float m_maxMobChance;
	/// <summary>
	/// Per-stage sums of the weights in ListMobTable, used to scale the random draw in
	/// getRandomBiomeMobID.
	/// </summary>
	private float[] m_maxMobTableChance;

	/// <summary>
	/// Set by markAsDirty when entity, resource or huge-object state changes. Cleared by
	/// markAsSaved.
	/// </summary>
	private bool m_isDirty;
	/// <summary>
	/// Stack of nested chance multipliers opened by startMobGroup. Every registration made while
	/// entries are on the stack is multiplied by the product of all of them. The stack is created
	/// on first use.
	/// </summary>
	private Stack<float> m_GroupStack;

	#region abstract

	public abstract EBiomes BiomeType { get; }
	public abstract string AreaNameKey { get; }
	public abstract Color AreaColor { get; }
	public abstract string AudioBGM { get; }
	public abstract EDayNightCycles DayNightCycle { get; }

	/// <summary>
	/// Mineblock is used to create ground under mountains etc.
	/// </summary>
	public abstract ushort Block_Dirt { get; }

	/// <summary>
	/// Darkground blocks are used to modulate the color of the terrain.
	/// Must be at least of length 1, if not shouldn't get used.
	/// </summary>
	public abstract ushort Block_DarkGroundStart { get; }

	/// <summary>
	/// Walkable blocks from this biome. This can be anything from r grass over leaves up to r swamp water.
	/// Must be at least of length 1.
	/// </summary>
	public abstract ushort Block_GroundStart { get; }

	/// <summary>
	/// Walkable path blocks from this biome
	/// Must be greater than zero, if PathSize is zero, shouldn't get used at all.
	/// </summary>
	public abstract ushort Block_PathStart { get; }

	/// <summary>
	/// Hill blocks...
	/// </summary>
	public abstract ushort Block_PathEdgeStart { get; }

	/// <summary>
	/// -----------------------------------------------------------------------------------------------
	/// Create biome-specific objects if wanted (trees, cactuses, houses etc.)
	/// </summary>
	/// <param name="rnd">the maps createion pseudo-random value</param>
	protected abstract void InitBiome(System.Random rnd);

	/// <summary>
	/// Define what mobs and how often they can spawn and setup special areas
	/// </summary>
	protected abstract void InitMobGroups();

	#endregion

	/// <summary>
	/// Generates a new region deterministically from the world seed and the region coordinates.
	/// Every generation step shares one System.Random, so reordering steps or adding a draw shifts
	/// all later results for the same seed. entrances must hold at least four flags, indexed like
	/// EntrancesCoord.
	/// </summary>
	public WorldBiomeBase(int biomex, int biomey, ushort level, bool[] entrances) {
		BiomeCoord = new Index2D(biomex, biomey);
		System.Random rnd = getRandom(9787);

		Level = level;

		Debug.Log("[WorldGen] Created biome '"+GetType().ToString()+"' at " + BiomeCoord + " (Level: " + Level + ")"
			+ " [E:"+(entrances[0] ? "y" : "n")+(entrances[1] ? "y" : "n")+(entrances[2] ? "y" : "n")+(entrances[3] ? "y" : "n")+"]");

		// Snapshot of the subclass noise values; calcPerlinAt reads only these copies, and
		// Serialize stores them.
		myCurrentBiomeMountainHeight = BiomeMountainHeight;
		myCurrentBiomeDetailHeight = BiomeDetailHeight;
		myCurrentBiomeMountainFactor = BiomeMountainFactor;
		myCurrentBiomeDetailFactor = BiomeDetailFactor;

		ListPrefabChances = new List<float>();
		ListPrefabs = new List<BiomePrefabGroup>();
		ListSpawnedPOIs = new List<GameObject>();

		HugeObjectsDefinitions = new List<WorldBiomeBase.HugeObjectDefinition>();
		POIEntityDefinitions = new Dictionary<string, WorldBiomeBase.POIEntityDefinition>();
		ListResourceDefinitions = new List<WorldBiomeBase.WorldResourceDefinition>();
		ListMobGroups = new List<MobSpawnGroup>();
		// One slot per supported mob stage; the slots stay null until addMobToGenericTable fills
		// them.
		ListMobTable = new Dictionary<string, float>[4];
		m_maxMobTableChance = new float[4];

		DungeonDefinitions = new Dictionary<string, DungeonGeneratorBase>();

		MyObjectMap = new BiomeObjectMap();
		MyPathMap = new BiomePathMap();
		MyLiquidMap = new BiomeLiquidMap();
		MyVoxelMap = new BiomeVoxelMap();
		MyDungeonController = new BiomeDungeonController();

		// All four slots start at zero, meaning no entrances; CreatePathMap fills the slots whose
		// flag is set.
		EntrancesCoord = new Vector2[4];

		//Order is important here

		//Which ways should be available from this biome
		CreatePathMap(rnd, entrances);

		//Where are lakes, rivers or seas
		CreateLiquidMap(rnd);

		//place biome specific stuff
		InitBiome(rnd);

		//What mobs can spawn
		doInitMobGroups();

		//Make the entrances to other biomes
		generateEntrances(rnd, EntrancesCoord);

		//Dungeons are huge objects to enter
		createDungeons(rnd);

		//Hut's of the local hag etc.
		createPOIs(rnd);
	

		// Resources are placed after POIs and dungeons so their random spots skip cells those
		// already reserved. refreshVoxelMap runs last so its flattening covers every huge object,
		// including entrances and dungeon entrances.
		generateResources();

		refreshVoxelMap();
	}

	/// <summary>
	/// Reads exactly what Serialize writes, in the same order. The leading byte is the format
	/// version, and fields added in later versions are read only when the version includes them:
	/// POI entities from 1, resources from 3, noise parameters from 4, and the liquid and voxel
	/// maps from 5.
	/// </summary>
	public WorldBiomeBase(MemoryStream ms) {
		byte v = CUtils.ReadFromStreamByte(ms);
		if (v >= 0) {
			BiomeCoord = CUtils.ReadFromStreamIndex2D(ms);
			Level = CUtils.ReadFromStreamUShort(ms);
			EntrancesCoord = new Vector2[4];
			for (int i = 0; i < EntrancesCoord.Length; i++) {
				EntrancesCoord[i] = CUtils.ReadFromStreamVector2(ms);
			}

			// Streams older than version 4 carry no noise parameters, so getOldBiomeData supplies
			// fixed values instead.
			if (v >= 4) {
				myCurrentBiomeMountainHeight = CUtils.ReadFromStreamFloat(ms);
				myCurrentBiomeDetailHeight = CUtils.ReadFromStreamFloat(ms);
				myCurrentBiomeMountainFactor = CUtils.ReadFromStreamFloat(ms);
				myCurrentBiomeDetailFactor = CUtils.ReadFromStreamFloat(ms);
			} else {
				getOldBiomeData();
			}

			int cnt = CUtils.ReadFromStreamInt(ms);
			ListPrefabChances = new List<float>(cnt);
			for (int i = 0; i < cnt; i++) {
				ListPrefabChances.Add(CUtils.ReadFromStreamFloat(ms));
			}

			cnt = CUtils.ReadFromStreamInt(ms);
			ListPrefabs = new List<BiomePrefabGroup>(cnt);
			for (int i = 0; i < cnt; i++) {
				ListPrefabs.Add(new BiomePrefabGroup(ms));
			}

			// Version 0 and 1 streams stored mob groups here; they are parsed only to advance the
			// stream and then dropped, because mob groups are rebuilt below.
			if (v < 2) {
				cnt = CUtils.ReadFromStreamInt(ms);
				for(int i=0;i<cnt;i++){
					new MobSpawnGroup(ms);
					//no longer able to import old save
				}
			}

			cnt = CUtils.ReadFromStreamInt(ms);
			HugeObjectsDefinitions = new List<HugeObjectDefinition>(cnt);
			for (int i = 0; i < cnt; i++) {
				HugeObjectsDefinitions.Add(new HugeObjectDefinition(ms));
			}

			// Entities are keyed by their own UniqueID. A duplicate ID in the stream makes
			// Dictionary.Add throw.
			if (v >= 1) {
				cnt = CUtils.ReadFromStreamInt(ms);
				POIEntityDefinitions = new Dictionary<string, WorldBiomeBase.POIEntityDefinition>(cnt);
				for (int i = 0; i < cnt; i++) {
					WorldBiomeBase.POIEntityDefinition artmp = new WorldBiomeBase.POIEntityDefinition(ms);
					POIEntityDefinitions.Add(artmp.UniqueID, artmp);
				}
			} else {
				POIEntityDefinitions = new Dictionary<string, WorldBiomeBase.POIEntityDefinition>();
			}

			// Streams before version 3 have no resource list, so the region starts with none and
			// generateResources is not run for it.
			if (v >= 3) {
				cnt = CUtils.ReadFromStreamInt(ms);
				ListResourceDefinitions = new List<WorldBiomeBase.WorldResourceDefinition>(cnt);
				for (int i = 0; i < cnt; i++) {
					ListResourceDefinitions.Add(new WorldBiomeBase.WorldResourceDefinition(ms));
				}
			} else {
				ListResourceDefinitions = new List<WorldBiomeBase.WorldResourceDefinition>();
			}

			cnt = CUtils.ReadFromStreamInt(ms);
			DungeonDefinitions = new Dictionary<string, DungeonGeneratorBase>(cnt);
			for (int i = 0; i < cnt; i++) {
				string sid = CUtils.ReadFromStreamString(ms);
				// The stored type name must resolve through Type.GetType, and that type needs a
				// constructor taking (MemoryStream, WorldBiomeBase); otherwise
				// Activator.CreateInstance throws and loading stops.
				Type t = Type.GetType(CUtils.ReadFromStreamString(ms));
				DungeonDefinitions.Add(sid, (DungeonGeneratorBase)Activator.CreateInstance(t, new object[] { ms, this }));
			}

			MyObjectMap = new BiomeObjectMap(ms);
			MyPathMap = new BiomePathMap(ms);
			// Before version 5 the liquid map was not stored, so an empty one is used; likewise
			// the voxel map below starts empty and refills lazily.
			if (v >= 5) {
				MyLiquidMap = new BiomeLiquidMap(ms);
			} else {
				MyLiquidMap = new BiomeLiquidMap();
			}
			MyDungeonController = new BiomeDungeonController(ms);
			if (v >= 5) {
				MyVoxelMap = new BiomeVoxelMap(ms);
			} else {
				MyVoxelMap = new BiomeVoxelMap();
			}
			// Mob groups and tables are never stored. They are rebuilt by calling the subclass
			// InitMobGroups again, so spawn weights follow the region's Level and the current
			// subclass code rather than the save.
			ListMobGroups = new List<MobSpawnGroup>();
			ListMobTable = new Dictionary<string, float>[4];
			m_maxMobTableChance = new float[4];
			doInitMobGroups();

			// Reapplied on every load: cells that already hold a height in the loaded voxel map
			// are skipped, so only missing cells around huge objects are filled.
			refreshVoxelMap();
		} else {
			throw new Exception("Illegal version");
		}
	}

	/// <summary>
	/// Sets only the coordinates and the level. All lists and maps stay null, so such an instance
	/// is usable only for members that read BiomeCoord, BiomePosition, Level or values derived from
	/// them.
	/// </summary>
	public WorldBiomeBase(WorldBiomeToken token) {
		BiomeCoord = token.BiomeCoord;
		Level = token.Level;
	}
	//-----------------------------------------------------------------
	//getter and setter
	public int RegionID {
		get {
			// Region ID derived purely from the region coordinates, passed to every spawned
			// entity.
			return TalDoriaWorldGen.calcRegionID(BiomeCoord.X, BiomeCoord.Y);
		}
	}

	public int DungeonLoaded {
		get {
			// Number of dungeons created or loaded so far in this region.
			return this.DungeonDefinitions.Count;
		}
	}

	public ushort MinAreaDifficulty {
		get {
			// Level minus the lower variance is computed as an int, so it cannot wrap. With the
			// default variance of 1, Level 1 gives 0, which is clamped up to 1, and Level 5 gives
			// 4.
			return (ushort)Mathf.Max(1, Level - LowerLevelVariance);
		}
	}
	
	public ushort MaxAreaDifficulty {
		get {
			// With the default upper variance of 1, Level 5 gives 6. spawnMobGroup draws mob
			// levels in the inclusive range from MinAreaDifficulty to this value.
			return (ushort)(Level + UpperLevelVariance);
		}
	}

	public ushort Level {
		get;
		private set;
	}

	public Vector2 BiomePosition {
		get;
		private set;
	}

	public Index2D BiomeCoord {
		get { return m_biomeCoord; }
		private set {
			m_biomeCoord = value;
			// Keeps BiomePosition in step: it is the world offset of local coordinate (0,0), coord
			// * side minus half a side. With side S, coordinate (2,0) gives x = 2S - S/2 = 1.5S.
			BiomePosition = new Vector2(BiomeCoord.X * TalDoriaWorldGen.BiomeSideSize - TalDoriaWorldGen.BiomeSideSizeHalf, BiomeCoord.Y * TalDoriaWorldGen.BiomeSideSize - TalDoriaWorldGen.BiomeSideSizeHalf);
		}
	}

	public virtual float DungeonSpawnChance {
		get {
			return 0.5f;
		}
	}

	public virtual float MobSpawnModifier {
		get {
			return 1f;
		}
	}

	protected virtual ushort LowerLevelVariance {
		get {
			return 1;
		}
	}

	protected virtual ushort UpperLevelVariance {
		get {
			return 1;
		}
	}

	protected virtual int PathSize {
		get {
			return 3;
		}
	}

	protected virtual int ObjectDistanceToPath {
		get {
			return 3;
		}
	}

	protected virtual int MinDungeonAmount {
		get {
			// Capped by MaxDungeonAmount, so a subclass that lowers the maximum below 2 also
			// lowers the minimum and createDungeons never forces more than the maximum.
			return Mathf.Min(2, MaxDungeonAmount);
		}
	}

	protected virtual int MaxDungeonAmount {
		get {
			return 5;
		}
	}

	protected virtual int MaxPOIAmount {
		get {
			return 50;
		}
	}

	public virtual bool isNight {
		get {
			// Night is world time before 4 or after 20. Both bounds are exclusive, so exactly 4
			// and exactly 20 count as day.
			return TalDoriaWorldGen.WorldTime < 4 || TalDoriaWorldGen.WorldTime > 20;
		}
	}

	/// <summary>
	/// Each Size property is the count of consecutive block IDs starting at the matching Start
	/// property. calcBlockAt picks uniformly among them, for example GroundStart to GroundStart+2
	/// with the default size of 3.
	/// </summary>
	public virtual ushort Block_DarkGroundSize {
		get {
			return 3;
		}
	}
	public virtual ushort Block_GroundSize {
		get {
			return 3;
		}
	}
	public virtual ushort Block_WallStart {
		get {
			return 12;
		}
	}
	public virtual ushort Block_WallAmount {
		get {
			return 3;
		}
	}
	public virtual ushort Block_PathSize {
		get {
			return 3;
		}
	}

	/// <summary>
	/// With both sea bounds at 0, CreateLiquidMap asks for zero seas unless a subclass raises them.
	/// </summary>
	public virtual ushort Liquid_MinAmount_Sea {
		get {
			return 0;
		}
	}

	public virtual ushort Liquid_MaxAmount_Sea {
		get {
			return 0;
		}
	}

	public virtual Liquids.Prefabs Liquid_Prefab {
		get {
			return Liquids.Prefabs.Water;
		}
	}

	public virtual ushort Liquid_MinSize_Sea {
		get {
			return 15;
		}
	}

	public virtual ushort Liquid_MaxSize_Sea {
		get {
			return 25;
		}
	}

	/// <summary>
	/// River size passed to the liquid map generator. The base class passes 0 unless a subclass
	/// overrides it.
	/// </summary>
	public virtual ushort Liquid_Size_River {
		get {
			return 0;
		}
	}

	protected virtual float BiomeMountainHeight {
		get { return 10; }
	}

	protected virtual float BiomeDetailHeight {
		get { return 4; }
	}

	protected virtual float BiomeMountainFactor {
		get { return 0.0147623f; }
	}

	protected virtual float BiomeDetailFactor {
		get { return 0.0022623f; }
	}

	/// <summary>
	/// Frequency of the noise that selects dark ground patches. calcBlockAt compares that noise
	/// against BiomeDarkGroundThreshold, and a threshold of 0 or less disables dark ground
	/// entirely.
	/// </summary>
	protected virtual float BiomeDarkGroundTestFactor { 
		get { return 0.0247623f; } 
	}

	protected virtual float BiomeDarkGroundThreshold {
		get { return 0.15f; }
	}

	/// <summary>
	/// Fallback for streams before version 4; the values equal the base-class defaults of the four
	/// noise properties.
	/// </summary>
	protected virtual void getOldBiomeData() {
		myCurrentBiomeMountainHeight = 10;
		myCurrentBiomeDetailHeight = 4;
		myCurrentBiomeMountainFactor = 0.0147623f;
		myCurrentBiomeDetailFactor = 0.0022623f;
	}

	public bool EntranceNorth {
		get {
			// An entrance exists exactly when its slot in EntrancesCoord is not Vector2.zero;
			// hasEntranceAt performs the same test for any direction.
			return EntrancesCoord[0] != Vector2.zero;
		}
	}

	public bool EntranceEast {
		get {
			return EntrancesCoord[1] != Vector2.zero;
		}
	}

	public bool EntranceSouth {
		get {
			return EntrancesCoord[2] != Vector2.zero;
		}
	}

	public bool EntranceWest {
		get {
			return EntrancesCoord[3] != Vector2.zero;
		}
	}

	public bool IsDirty {
		get {
			return m_isDirty;
		}
	}
	//-----------------------------------------------------------------

	public void markAsSaved(){
		// Caller's signal that the current state has been written; cleared until the next change
		// calls markAsDirty.
		m_isDirty=false;
	}

	public void markAsDirty(){
		m_isDirty=true;
	}

	//Called by Constructor
	protected virtual void CreatePathMap(System.Random rnd, bool[] entrances) {
		// With side S, entrances sit 1.5 inside an inset of 9.75 from each edge.
		// firstPositionPoint is S - 9.75, the span between the two insets is S - 19.5, and the
		// midpoint is S / 2. The random coordinate is drawn from the midpoint and half that span.
		float minPosition = 9.75f; //must be high as well to ensure a free place for object placement
		float maxPosition = minPosition;
		float firstPositionPoint = TalDoriaWorldGen.BiomeSideSize - minPosition;
		float distancePosition = firstPositionPoint - maxPosition;
		float halfDistancePosition = (firstPositionPoint + maxPosition) / 2;

		// Each flag fills only its own slot, so unflagged directions keep the zero marker that
		// EntranceNorth and the other properties test.
		if (entrances[0]) {
			EntrancesCoord[0] = new Vector2(CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f), firstPositionPoint - 1.5f);
		}

		if (entrances[1]) {
			EntrancesCoord[1] = new Vector2(firstPositionPoint - 1.5f, CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f));
		}

		if (entrances[2]) {
			EntrancesCoord[2] = new Vector2(CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f), maxPosition + 1.5f);
		}

		if (entrances[3]) {
			EntrancesCoord[3] = new Vector2(maxPosition + 1.5f, CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f));
		}

		// Runs with the entrance points just set: PathSize gives the path width, and the object
		// map and ObjectDistanceToPath let the path generator keep object placements clear of the
		// paths.
		MyPathMap.Generate(rnd, EntrancesCoord, PathSize, MyObjectMap, ObjectDistanceToPath);
	}

	//Called by Constructor
	protected virtual void CreateLiquidMap(System.Random rnd) {
		// The number of seas is drawn between Liquid_MinAmount_Sea and Liquid_MaxAmount_Sea and
		// rounded. With min 2 and max 4, a draw of 0.6 gives 2 + 1.2 = 3.2, so 3 seas. Runs after
		// CreatePathMap, so it receives the object map with the path cells already reserved.
		MyLiquidMap.Generate(rnd
			,this
		    , MyObjectMap
		    , MyVoxelMap
		    , Mathf.RoundToInt((float)(Liquid_MinAmount_Sea + rnd.NextDouble() * (Liquid_MaxAmount_Sea - Liquid_MinAmount_Sea)))
		    , Liquid_MinSize_Sea
		    , Liquid_MaxSize_Sea
		    , Liquid_Size_River);
	}

	//-----------------------------------------------------------------
	//MobSpawnGroups for all Biomes

	private void doInitMobGroups() {
		// Subclass setup runs first; a non-empty stack afterwards means a startMobGroup had no
		// matching endMobGroup, so the leftover multipliers would still apply to any later
		// registration.
		InitMobGroups();

		if (m_GroupStack != null && m_GroupStack.Count > 0) {
			Debug.LogWarning(GetType().ToString()+" has some problems with the MobGroupStack. Check if every group is closed!");
		}
	}

	/// <summary>
	/// Pushes a multiplier that scales every group and table entry registered until the matching
	/// endMobGroup.
	/// </summary>
	protected void startMobGroup(float chance) {
		if (m_GroupStack == null) {
			m_GroupStack = new Stack<float>();
		}
		m_GroupStack.Push(chance);
	}

	/// <summary>
	/// Stack.Pop throws InvalidOperationException on an empty stack, so every call must match an
	/// earlier startMobGroup.
	/// </summary>
	protected void endMobGroup() {
		if (m_GroupStack == null) {
			m_GroupStack = new Stack<float>();
		}
		m_GroupStack.Pop();
	}

	/// <summary>
	/// Turns each ID into a one-mob group, then shares the weight equally among them through the
	/// overload below.
	/// </summary>
	protected void registerMobGroups(params string[] mobIDs) {
		MobSpawnGroup[] groups = new MobSpawnGroup[mobIDs.Length];

		for (int i = 0; i < groups.Length; i++) {
			groups[i] = new MobSpawnGroup(new string[] { mobIDs[i] });
		}

		registerMobGroups(groups);
	}

	/// <summary>
	/// Overwrites each group's Chance with an equal share, then scales that share by the open
	/// stack. Four IDs inside startMobGroup(0.4) get 0.25 * 0.4 = 0.1 each.
	/// </summary>
	protected void registerMobGroups(params MobSpawnGroup[] groups) {
		float chance = 1f / groups.Length;
		foreach(MobSpawnGroup group in groups) {
			group.Chance = chance;
			registerMobGroup(group);
		}
	}

	/// <summary>
	/// Multiplies the group's existing Chance by the product of all open multipliers. For example,
	/// zombie singles registered inside 0.4 and then 0.3, with six IDs, end at 1/6 * 0.3 * 0.4 =
	/// 0.02 each. Called directly, it keeps the Chance the group already had.
	/// </summary>
	protected void registerMobGroup(MobSpawnGroup group) {
		float chance = 1;
		if (m_GroupStack != null) {
			foreach(float f in m_GroupStack) {
				chance *= f;
			}
		}
		group.Chance *= chance;

		ListMobGroups.Add(group);
		m_maxMobChance += group.Chance;
	}

	/// <summary>
	/// Splits a weight of 1 equally among the IDs before the stack scaling, so three IDs get 1/3
	/// each.
	/// </summary>
	protected void addMobToGenericTable(EMobStage stage, params string[] mobIDs) {
		float chance = 1f / mobIDs.Length;
		foreach (string mobID in mobIDs) {
			addMobToGenericTable(stage, mobID, chance);
		}
	}

	/// <summary>
	/// The stage must index one of the four tables. An ID already in the stage table is ignored, so
	/// its first weight wins and the stage total is not counted twice. The weight is scaled by the
	/// open multipliers.
	/// </summary>
	protected void addMobToGenericTable(EMobStage stage, string mobID, float chance) {
		int i = (int)stage;
		if (i < 0 || i >= ListMobTable.Length) {
			Debug.LogWarning("Tried to add an unsupported mob stage to generic table!");
			return;
		}

		if (ListMobTable[i] == null) {
			ListMobTable[i] = new Dictionary<string, float>();
		}

		float outerchance = 1;
		if (m_GroupStack != null) {
			foreach (float f in m_GroupStack) {
				outerchance *= f;
			}
		}

		if (!ListMobTable[i].ContainsKey(mobID)) {
			ListMobTable[i].Add(mobID, chance * outerchance);
			m_maxMobTableChance[i] += chance * outerchance;
		}
	}

	/// <summary>
	/// Weighted draw: r is drawn in [0, total] and the method walks the table, subtracting each
	/// weight until r falls below one. With A = 0.5 and B = 0.25, r = 0.6 skips A (leaving 0.1) and
	/// returns B. It returns null when the stage is unsupported or empty, or when r reaches no
	/// entry.
	/// </summary>
	protected string getRandomBiomeMobID(EMobStage stage) {
		int i = (int)stage;
		if (i < 0 || i >= ListMobTable.Length) {
			Debug.LogWarning("Tried to load with an unsupported mob stage from generic mob table!");
			return null;
		}

		if (ListMobTable[i] == null || ListMobTable[i].Count == 0) {
			return null;
		}

		float r = m_maxMobTableChance[i] * UnityEngine.Random.value;
		foreach (KeyValuePair<string, float> kv in ListMobTable[i]) {
			if (r < kv.Value) {
				return kv.Key;
			}
			r -= kv.Value;
		}
		return null;
	}

	/// <summary>
	/// Pattern lookup in one stage table. Without a '%' the search must match an ID exactly.
	/// "Slime%" keeps IDs that begin with "Slime", "%K1" keeps IDs that end with "K1", and "%Vet%"
	/// keeps IDs that contain "Vet" anywhere. The matches are then drawn by weight.
	/// </summary>
	protected string getRandomBiomeMobID(EMobStage stage, string search) {
		int i = (int)stage;
		if (i < 0 || i >= ListMobTable.Length) {
			Debug.LogWarning("Tried to load with an unsupported mob stage from generic mob table!");
			return null;
		}

		if (ListMobTable[i] == null || ListMobTable[i].Count == 0) {
			return null;
		}

		// A leading '%' frees the match from the start of the ID, and a trailing '%' frees it from
		// the end; the two flags control the position checks below.
		bool startsWith = !string.IsNullOrEmpty(search) && search.StartsWith("%");
		bool endsWith = !string.IsNullOrEmpty(search) && search.EndsWith("%");
		if (!startsWith && !endsWith) {
			if (ListMobTable[i].ContainsKey(search)) {
				return search;
			} else {
				return null;
			}
		}

		search = search.Trim(new char[] { '%' });
		float maxChance = 0;
		Dictionary<string, float> candidateTable = new Dictionary<string, float>();

		foreach (KeyValuePair<string, float> kv in ListMobTable[i]) {
			// IndexOf reports only the first occurrence, so an ID passes the end check only when
			// that first occurrence also ends the ID.
			int idx = kv.Key.IndexOf(search);
			if (idx >= 0) {
				if (!startsWith && idx != 0) {
					continue;
				}
				if (!endsWith && idx != kv.Key.Length - search.Length) {
					continue;
				}
				candidateTable.Add(kv.Key, kv.Value);
				maxChance += kv.Value;
			}
		}
		// Same weighted walk as the other overload, but over the matches only; no match leaves the
		// candidate table empty and returns null.
		float r = maxChance * UnityEngine.Random.value;
		foreach (KeyValuePair<string, float> kv in candidateTable) {
			if (r < kv.Value) {
				return kv.Key;
			}
			r -= kv.Value;
		}
		return null;
	}

	#region public spawnMobGroup
	/// <summary>
	/// Runs only on the server. It picks one registered group by weight and tries up to three
	/// nearby spots until one is free of huge-object footprints and colliders. It spawns the whole
	/// group there and makes its members friends of each other. It returns null when nothing was
	/// attempted and a possibly empty list when spots were tried.
	/// </summary>
	public List<Mob> spawnMobGroup(Vector2 position_xz) {
		if (!GameVars.Session.IsServer) {
			return null;
		}

		// A zero total means InitMobGroups registered no groups, so the weighted draw below would
		// have nothing to choose.
		if (m_maxMobChance == 0) {
			// We do not have any random elements to choose from
			Debug.LogWarning("No mobs registered for [" + GetType()+" class]");
			return null;
		}

		if (!BaseManager<EntityManager>.Instance.canSpawnMobsAt(position_xz)) {
			return null;
		}

		// Distance from the nearest x edge in local units: half minus the distance from the
		// centre. Local x = 10 gives 10 for any side larger than 20, which is below the 19.75
		// minimum, so the spawn is refused.
		float tdx = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(CUtils.TransformWorldToChunkCoord(position_xz.x) - TalDoriaWorldGen.BiomeSideSizeHalf);
		float tdz = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(CUtils.TransformWorldToChunkCoord(position_xz.y) - TalDoriaWorldGen.BiomeSideSizeHalf);
		float distanceSpawnMin = 19.75f;
		if (tdx < distanceSpawnMin || tdz < distanceSpawnMin) {
			return null;
		}
		Queue<string> soq = new Queue<string>();
		Queue<EMobStage> seq = new Queue<EMobStage>();
		// Weighted draw over the groups. It uses <=, so a draw equal to a group's remaining weight
		// still selects that group. A draw that passes every group leaves the queues empty.
		float r = UnityEngine.Random.value * m_maxMobChance;
		foreach (MobSpawnGroup msg in ListMobGroups) {
			if (r <= msg.Chance) {
				msg.AddMobsToQueues(soq, seq);
				break;
			}
			r -= msg.Chance;
		}

		if (soq.Count == 0) {
			return null;
		}

		List<Mob> spawnedMobs = new List<Mob>();
		// The first try uses the requested position; the second and third use random points on a
		// circle of radius 3 around it.
		for (int i = 0; i < 3; i++) {
			Vector2 pp = position_xz;
			if (i > 0) {
				pp = CUtils.GetRandomizedCircleEdgePoint(position_xz, 3);
			}

			bool breakSpawn = false;
			// Huge object footprints are stored in region-local coordinates, so the candidate
			// point is converted before the footprint test.
			Vector2 worldObjCheck = new Vector2(CUtils.TransformWorldToChunkCoord(pp.x), CUtils.TransformWorldToChunkCoord(pp.y));
			foreach(HugeObjectDefinition muDef in HugeObjectsDefinitions) {
				if (muDef.PointTest(worldObjCheck)) {
					breakSpawn = true;
					break;
				}
			}
			if (breakSpawn) {
				continue;
			}
			// The collider check is a sphere of radius 1 centred 1.5 above the terrain. Any hit
			// from a world collider rejects this spot.
			Vector3 sp = new Vector3(pp.x, TalDoriaWorldGen.getBiomeEntityHeight(pp) + 1.5f, pp.y);
			Collider[] collider = Physics.OverlapSphere(sp, 1, LayerHelper.AllWorldColliders);
			if (collider.Length > 0) {
				continue;
			}

			// Every queued mob spawns at the same point. Random.Range with ints excludes its upper
			// bound, hence the + 1 that makes MaxAreaDifficulty reachable; MinAreaDifficulty 4 and
			// MaxAreaDifficulty 6 draw 4, 5 or 6.
			while (soq.Count > 0) {
				Mob spawnedMob = MobDatabase.Instance.SpawnMob(soq.Dequeue(), sp
				    , (ushort)UnityEngine.Random.Range(MinAreaDifficulty, MaxAreaDifficulty + 1)
				    , seq.Dequeue(), 0, RegionID);

				BaseManager<EntityManager>.Instance.correctEntityPosition(spawnedMob);
				if (spawnedMob != null) {
					spawnedMobs.Add(spawnedMob);
				}
			}
			// Stops after the first spot that passes both checks. Three rejected spots leave the
			// list empty.
			break;
		}


		// Links every pair once, i before j, so each mob's aggro brain treats the rest of its
		// group as friends.
		for (int i = 0; i < spawnedMobs.Count; i++) {
			for (int j = i + 1; j < spawnedMobs.Count; j++) {
				spawnedMobs[i].BrainAggro.addFriend(spawnedMobs[j]);
			}
		}

		return spawnedMobs;
	}
	#endregion

	#region huge object handling

	/// <summary>
	/// One entry of a subclass resource plan: generateResources makes Amount placement tries for
	/// Type.
	/// </summary>
	public struct WorldResourceSpawn {
		public EWorldResourceType Type;
		public byte Amount;

		public WorldResourceSpawn(EWorldResourceType type, byte amount) {
			Type = type;
			Amount = amount;
		}
	}
	#endregion

	#region entrances

	/// <summary>
	/// Rotation per direction index i is (180 + 90i) mod 360, giving 180, 270, 0 and 90 for indexes
	/// 0 to 3. Each entrance becomes a huge object carrying teleporter data, so it occupies cells
	/// like any other object.
	/// </summary>
	private void generateEntrances(System.Random rnd, Vector2[] entrances) {
		for (int i = 0; i < entrances.Length; i++) {
			if (entrances[i] == Vector2.zero) {
				continue;
			}
			byte entranceId = getBiomeEntranceID(rnd);
			int rotation = (180 + 90 * i) % 360;
			// A height of 0 makes HugeObjectDefinition.getHeight sample the terrain the first time
			// the height is needed.
			registerHugeObject(entranceId, entrances[i], rotation, 0, WorldTeleporterData.createBiomeEntranceTeleporter(BiomeCoord, (EDirection)i));
			createEntrance(entranceId, entrances[i], rotation, (EDirection)i);
		}
	}

	/// <summary>
	/// Hook for subclasses that add something at an entrance; the base class adds nothing beyond
	/// the huge object registered above.
	/// </summary>
	protected virtual void createEntrance(byte objid, Vector2 position, float rotation, EDirection direction) {
	}

	protected virtual byte getBiomeEntranceID(System.Random rnd) {
		return 100;
	}

	public bool hasEntranceAt(EDirection dir) {
		return EntrancesCoord[(int)dir] != Vector2.zero;
	}

	public Vector2 getEntranceCoord(EDirection dir) {
		// Converts the stored local point to world coordinates. For a direction without an
		// entrance, this returns BiomePosition itself.
		return BiomePosition + EntrancesCoord[(int)dir];
	}
	#endregion

	/// <summary>
	/// Flattens terrain around every huge object whose POI info changes blocks. Footprint cells
	/// take the object height plus the POI's own height and block offsets. A ten-cell band around
	/// the footprint blends back toward natural terrain. Cells that already hold a height are left
	/// alone, so the first object to claim a cell keeps it.
	/// </summary>
	private void refreshVoxelMap() {
		float maxObjectPosition = 13;
		// Cells within 13 raster units of the low edges, or at or beyond (side - 9.75) / 0.75 on
		// the high side, are never written; a raster cell spans 0.75 local units.
		float maxObjectLimit = (TalDoriaWorldGen.BiomeSideSize - 9.75f) / 0.75f;
		foreach (HugeObjectDefinition def in HugeObjectsDefinitions) {
			POIInfo poi = TalDoriaWorldGen.getPOIInfo(BiomeType, def.ObjectID);
			if (!poi.ChangesBlocks) {
				continue;
			}
			float defPosHeight = def.getHeight(this);
			int defPosX = (int)(def.Position.x / 0.75f);
			int defPosY = (int)(def.Position.y / 0.75f);
			// Rotation in quarter turns, negated; 90 degrees gives -1. An odd value swaps the
			// footprint's width and depth below.
			int rotOrdinal = -(int)(def.Rotation / 90);
			int sizeX = (rotOrdinal % 2 == 0 ? poi.SizeX : poi.SizeY);
			int sizeY = (rotOrdinal % 2 == 0 ? poi.SizeY : poi.SizeX);
			// Scans the footprint plus ten cells on every side, with offsets relative to the
			// object's raster position.
			for (int yP = -10 - sizeY; yP <= 10 + sizeY; yP++) {
				for (int xP = -10 - sizeX; xP <= 10 + sizeX; xP++) {
					if (defPosX + xP <= maxObjectPosition || defPosY + yP <= maxObjectPosition || defPosX + xP >= maxObjectLimit || defPosY + yP >= maxObjectLimit) {
						continue;
					} else if (MyVoxelMap.hasHeight(defPosX + xP, defPosY + yP)) {
						continue;
					}
					float h = defPosHeight;
					int xSP = 0;
					int ySP = 0;
					// xSP and ySP are how far a cell lies outside the footprint on each axis, and
					// both are zero inside it; the sign does not matter because they are squared
					// below.
					if (xP < -sizeX) {
						xSP += -sizeX - xP;
					} else if (xP > sizeX) {
						xSP += sizeX - xP;
					}
					if (yP < -sizeY) {
						ySP += -sizeY - yP;
					} else if (yP > sizeY) {
						ySP += sizeY - yP;
					}
					bool isInside = xSP == 0 && ySP == 0;
					if (isInside) {
						// Height and block offsets come from the POI data at this offset and
						// rotation. A block value of 0 means no top-block override.
						float h1 = poi.getHeightAt(xP, yP, rotOrdinal);
						ushort b1 = poi.getBlockAt(xP, yP, rotOrdinal);
						h = defPosHeight + h1;
						if (b1 != 0) {
							MyVoxelMap.setTopBlock(defPosX + xP, defPosY + yP, RotateBlockType(b1, rotOrdinal));
						}
					} else {
						// Blends over ten cells. A cell 5 cells past the edge has factor 0.5, so
						// it lands halfway between the object height and the natural terrain.
						// Cells beyond 10, which are only the diagonal corners of the scan, are
						// skipped.
						float distanceFact = Mathf.Sqrt(xSP * xSP + ySP * ySP) / 10;
						if (distanceFact > 1) {
							continue;
						}
						float calcBiomeHeight = TalDoriaWorldGen.getBiomeEntityHeight(this, BiomePosition + def.Position + new Vector2(xP * 0.75f, yP * 0.75f));
						h = defPosHeight + (calcBiomeHeight - defPosHeight) * distanceFact;
					}
					// The stored value is the height divided by 0.75.
					MyVoxelMap.setHeight(defPosX + xP, defPosY + yP, h / 0.75f);
				}
			}
		}
	}

	/// <summary>
	/// Only block IDs 8 to 11 are treated as rotatable; they cycle by the quarter-turn count, and
	/// all other IDs pass through. Block 9 with rotation -1 gives 8 + (2 mod 4) = 10.
	/// </summary>
	protected virtual ushort RotateBlockType(ushort block, int rotation) {
		if (block >= 8 && block <= 11) {
			return (ushort)(8 + ((block - 8 - rotation) % 4));
		}
		return block;
	}

	/// <summary>
	/// The chunk's rectangle, converted to region-local coordinates, drives both the huge-object
	/// spawn pass and the resource spawn pass. The resource pass runs second so resources that
	/// huge-object spawners just added inside this chunk also appear.
	/// </summary>
	public void OnChunkSpawned(Chunk chunk) {
		Rect cr = new Rect(CUtils.TransformWorldToChunkCoord(chunk.transform.position.x), CUtils.TransformWorldToChunkCoord(chunk.transform.position.z), Engine.ChunkSideLength * 0.75f, Engine.ChunkSideLength * 0.75f);
		checkForHugeObjects(chunk, cr);
		spawnWorldResources(chunk, cr);
	}
	#region World Resource public spawn functions

	/// <summary>
	/// Turns an amount into a per-test probability: amount / (4096 * SquaredSideLength). Half of
	/// that divisor gives 0.5, and anything at or above the divisor clamps to 1.
	/// </summary>
	protected void registerObject(int amount, BiomePrefabGroup group) {
		float f = (float)amount / (4096 * Uniblocks.Engine.SquaredSideLength);
		ListPrefabChances.Add(Mathf.Clamp01(f));
		ListPrefabs.Add(group);
	}

	/// <summary>
	/// Returns 0 for an occupied cell. Otherwise groups are tried in registration order, and the
	/// first one whose roll succeeds and whose object fits both reserves the cells and decides the
	/// returned ID; 0 means nothing was placed.
	/// </summary>
	public byte trySpawnObject(int rx, int ry, System.Random rnd) {
		if (MyObjectMap.isOccupied(rx, ry)) {
			return 0;
		}
		for (int i = 0; i < ListPrefabChances.Count; i++) {
			byte objID = getObjectSpawnIDForGroup(CUtils.TransformRasterCoordToChunkCoord(rx), CUtils.TransformRasterCoordToChunkCoord(ry), rnd, i);
			if (objID != 0) {
				if (placeObject(rx, ry, objID)) {
					return objID;
				}
			}
		}
		return 0;
	}

	private bool placeObject(int rx, int ry, byte id) {
		return placeObject(rx, ry, TalDoriaWorldGen.getObjectSize(BiomeType, id));
	}

	private bool placeObject(int rx, int ry, ObjectSize os) {
		return MyObjectMap.tryToPlace(rx, ry, os.X, os.Y);
	}

	/// <summary>
	/// The group's chance is multiplied by the position modifier before the roll, so a modifier of
	/// 0 skips the draw from the group entirely.
	/// </summary>
	protected virtual byte getObjectSpawnIDForGroup(float cx, float cz, System.Random rnd, int groupId) {
		if (rnd.NextDouble() < ListPrefabChances[groupId] * getSpawnModifier(cx, cz, groupId)) {
			return ListPrefabs[groupId].getNext(rnd);
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 within 9.75 units of any edge and on path or liquid cells; returns 1 elsewhere. A
	/// subclass can override it to thin or boost groups by location.
	/// </summary>
	protected virtual float getSpawnModifier(float cx, float cz, int groupId) {
		float mx = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cx - TalDoriaWorldGen.BiomeSideSizeHalf);
		float mz = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cz - TalDoriaWorldGen.BiomeSideSizeHalf);
		if (mx <= 9.75f || mz <= 9.75f) {
			return 0;
		}
		return (MyPathMap.isPathAt(cx, cz) || MyLiquidMap.isLiquidAt(cx, cz)) ? 0 : 1;
	}
	#endregion

	#region huge object functions

	/// <summary>
	/// Adds the definition and reserves the object's size at its raster position, so later calls to
	/// isHugeObjectPlaceable and trySpawnObject avoid it.
	/// </summary>
	protected void registerHugeObject(byte objId, Vector2 chunkpos, float rot, float height, MemoryStream data) {
		ObjectSize size = TalDoriaWorldGen.getObjectSize(BiomeType, objId);
		HugeObjectsDefinitions.Add(new HugeObjectDefinition(objId, chunkpos, size, rot, height, data));
		int rasterPosX = CUtils.TransformChunkCoordToRasterCoord(chunkpos.x);
		int rasterPosY = CUtils.TransformChunkCoordToRasterCoord(chunkpos.y);

		MyObjectMap.occupySpace(rasterPosX, rasterPosY, size.X, size.Y);
	}

	protected bool isHugeObjectPlaceable(byte objId, int rx, int ry) {
		ObjectSize size = TalDoriaWorldGen.getObjectSize(BiomeType, objId);
		return !MyObjectMap.isOccupied(rx, ry, size.X, size.Y);
	}

	/// <summary>
	/// For each huge object whose footprint overlaps the chunk, the chunk records the object's ID.
	/// The object is instantiated only when TrySpawnHugeObject accepts that ID. It then receives
	/// its region, attached data, spawner children and extra resources, and is handed back through
	/// SetHugeObject.
	/// </summary>
	public void checkForHugeObjects(Chunk chunk, Rect chunkRect) {
		foreach (HugeObjectDefinition hod in HugeObjectsDefinitions) {
			if (hod.IntersectTest(chunkRect)) {
				Vector2 objposition = BiomePosition + hod.Position;
				float height = hod.getHeight(this);
				// The ID is built from the world position, so the same object seen from several
				// overlapping chunks maps to one key.
				string objid = objposition.x + "_" + objposition.y;
				chunk.AddHugeObject(objid);
				if (TalDoriaWorldGen.TrySpawnHugeObject(objid)) {
					GameObject go = TalDoriaWorldGen.spawnObjectForBiome(new Vector3(objposition.x, height, objposition.y), hod.Rotation, BiomeType, hod.ObjectID);
					if (go == null) {
						chunk.RemHugeObject(objid);
						TalDoriaWorldGen.TryUnloadHugeObject(objid);
						Debug.LogWarning("Couldn't spawn '"+hod.ObjectID+"' for "+BiomeType+"-Biome");
						//reset for future decision
						BaseManager<SGTimeManager>.Instance.addTimedCall(()=>{
							HugeObjectsDefinitions.Remove(hod);
							markAsDirty();
						}, 0.01f , true);
						continue;
					}
					WorldEntity we = go.GetComponent<WorldEntity>();
					if (we != null) {
						we.setArea(RegionID, null);
					}
					// Data is applied only when the object has a WorldObjectData component;
					// otherwise it is skipped with a warning.
					if (hod.Data != null && hod.Data.Length > 0) {
						WorldObjectData wod = go.GetComponent<WorldObjectData>();
						if (wod != null) {
							wod.SetData(hod.Data);
						} else {
							Debug.LogWarning("Data for object was attached ("+hod.ObjectID+"), but there is no WorldObjectData-Component on that object :(");
						}
					}
					List<WorldEntity> weList = new List<WorldEntity>();

					// Spawner markers are looked up under a child named exactly "Spawner"; an
					// object without that child spawns no mobs, NPCs, chests or extra resources.
					Transform spawnerGroup = go.transform.Find("Spawner");
					if (spawnerGroup != null) {
						POIMobSpawn[] pmsp = spawnerGroup.GetComponentsInChildren<POIMobSpawn>();
						foreach (POIMobSpawn p in pmsp) {

							// Unique spawner IDs are prefixed with the object's position, so the
							// same prefab placed twice keeps separate persistent state. An empty
							// ID makes the spawn transient.
							Mob m = spawnPOIMob(p.SpecificMob, p.MobID, p.MobStage, p.transform.position + new Vector3(0, 0.1f, 0), string.IsNullOrEmpty(p.UniqueMobID) ? string.Empty : hod.Position+"_"+p.UniqueMobID, p.SpawnChance, p.Difficulty);

							if (m != null) {
								weList.Add(m);
							}
						}

						POINPCSpawn[] pnsp = spawnerGroup.GetComponentsInChildren<POINPCSpawn>();
						foreach (POINPCSpawn p in pnsp) {
							NPC n = spawnPOINPC(p.DBMobID, p.NPCName, p.transform.position + new Vector3(0, 0.1f, 0), string.IsNullOrEmpty(p.UniqueNPCID) ? string.Empty : hod.Position+"_"+p.UniqueNPCID, p.Type, p.NPCType.ToString(), p.Invulnerable, p.Stage, p.SpawnChance, p.Difficulty, p.TextLines, p.RepeatTextLines);
							if (n != null) {
								weList.Add(n);
							}
						}

						POIChestSpawn[] pcsp = spawnerGroup.GetComponentsInChildren<POIChestSpawn>();
						foreach (POIChestSpawn p in pcsp) {
							WorldChest wc = spawnPOIChest(p.ChestType, p.transform.position, p.transform.rotation.eulerAngles.y, string.IsNullOrEmpty(p.UniqueChestID) ? string.Empty : hod.Position+"_"+p.UniqueChestID, p.SpawnChance);
							if (wc != null) {
								weList.Add(wc);
							}
						}

						POIWorldResourceSpawn[] poiwrs = spawnerGroup.GetComponentsInChildren<POIWorldResourceSpawn>();
						foreach (POIWorldResourceSpawn p in poiwrs) {
							float x = CUtils.TransformWorldToChunkCoord(p.transform.position.x);
							float y = CUtils.TransformWorldToChunkCoord(p.transform.position.z);
							// The key combines type and local position, so each resource marker is
							// rolled at most once per world through the region variables.
							string id = p.ResourceType+"_"+x+"_"+y;
							// A marker whose level range excludes the region's Level is skipped
							// before its variable is set, so it is not marked as rolled.
							if (p.MinLevel > Level || Level > p.MaxLevel) {
									continue;
							}
							bool over;
							if (getBiomeVarBool(id, out over) && over) {
								continue;
							}
							// The flag is set before the chance roll, so a failed roll is as final
							// as a success and the marker is never rolled again.
							setBiomeVar(id, true);
							if (UnityEngine.Random.value >= p.SpawnChance) {
									continue;
							}
							// Appended to the resource list, which keeps earlier list indexes, and
							// therefore the spawned UniqueIDs, unchanged.
							ListResourceDefinitions.Add(new WorldResourceDefinition(p.ResourceType, new Vector2(x, y), p.transform.localRotation.eulerAngles.y));
						}
					}
					TalDoriaWorldGen.SetHugeObject(objid, go, weList);
				}
			}
		}
	}
	#endregion

	#region POIs
	/** POIs */
	protected virtual void createPOIs(System.Random rnd) {
		//override if some places of interest should be generated.
	}

	/// <summary>
	/// Returns false once MaxPOIAmount is reached. Otherwise it makes up to ten tries at a random
	/// spot between 20% and 80% of the side on both axes. AttachToPath POIs are slid so their path
	/// point touches an existing path. GenerateNewPath POIs get a new way built to the nearest
	/// path. Success registers the POI as a huge object.
	/// </summary>
	protected bool spawnPOI(System.Random rnd, byte prefabid) {
		if (ListSpawnedPOIs.Count >= MaxPOIAmount) {
			Debug.LogWarning("Tried to spawn another POI. But the POI limit " + MaxPOIAmount + " for this biome is already reached.");
			return false;
		}
		int cnt = 10;
		for (int attempt = 0; attempt < cnt; attempt++) {
			int rot = rnd.Next(4);
			Vector2 spacecoord = new Vector2(TalDoriaWorldGen.BiomeSideSize * (float)(rnd.NextDouble() * 0.6f + 0.2f), TalDoriaWorldGen.BiomeSideSize * (float)(rnd.NextDouble() * 0.6f + 0.2f));
			int rsx = CUtils.TransformChunkCoordToRasterCoord(spacecoord.x);
			int rsy = CUtils.TransformChunkCoordToRasterCoord(spacecoord.y);

			POIInfo poi = TalDoriaWorldGen.getPOIInfo(BiomeType, prefabid);
			// The POI's path-connection point, rotated to match the quarter turn chosen for this
			// try.
			Vector2 poiPathPoint = CUtils.Rotate(poi.PathPoint, -90 * rot);

			bool attemptSetToBiome = false;
			if (poi.PathMode == POIInfo.EPathMode.AttachToPath) {
				Vector2 closestPathPoint = findClosestPathPoint(spacecoord, Vector2.zero);
				// Vector2.zero means no path was found in any of the four axis directions, so this
				// try is dropped.
				if (closestPathPoint == Vector2.zero) {
					continue;
				}
				// The path was found along one axis, so this is a unit axis vector pointing from
				// the random spot toward the path.
				Vector2 sDir = (closestPathPoint - spacecoord).normalized;
				ObjectSize poiSize = TalDoriaWorldGen.getObjectSize(BiomeType, prefabid);
				spacecoord = closestPathPoint - poiPathPoint;
				rsx = CUtils.TransformChunkCoordToRasterCoord(spacecoord.x);
				rsy = CUtils.TransformChunkCoordToRasterCoord(spacecoord.y);
				// After moving the POI so its path point sits on the path, it steps away from the
				// path one raster cell at a time. It makes up to twice the POI size along that
				// axis, stopping at the first free position.
				for (int attemptCount = (sDir.x != 0 ? poiSize.X : poiSize.Y) * 2, attSet = 0; attSet < attemptCount; attSet++) {
					if (isHugeObjectPlaceable(prefabid, (int)(rsx - sDir.x * attSet), (int)(rsy - sDir.y * attSet))) {
						rsx = (int)(rsx - sDir.x * attSet);
						rsy = (int)(rsy - sDir.y * attSet);
						spacecoord = new Vector2(CUtils.TransformRasterCoordToChunkCoord(rsx), CUtils.TransformRasterCoordToChunkCoord(rsy));
						attemptSetToBiome = true;
						break;
					}
				}
			} else {
				attemptSetToBiome = isHugeObjectPlaceable(prefabid, rsx, rsy);
			}
			if (attemptSetToBiome) {
				if (poi.PathMode == POIInfo.EPathMode.GenerateNewPath) {
					// The search starts at the POI's path point and heads outward along the path
					// point's direction and its two perpendiculars. A POI whose path point is zero
					// searches all four axes instead.
					Vector2 secClosestPathPoint = findClosestPathPoint(spacecoord + poiPathPoint, poiPathPoint != Vector2.zero ? poiPathPoint.normalized*0.75f : poiPathPoint);
					if (secClosestPathPoint == Vector2.zero) {
						continue;
					}
					MyPathMap.GenerateWay(rnd, spacecoord + poiPathPoint, secClosestPathPoint);
				}
				// Rotation is stored in degrees; the height is sampled at the final world
				// position.
				registerHugeObject(prefabid, spacecoord, 90 * rot, TalDoriaWorldGen.getBiomeEntityHeight(this, BiomePosition + spacecoord), null);
				return true;
			}
		}
		Debug.Log("Wasn't able to place POI [" + prefabid + "]");
		return false;
	}

	/// <summary>
	/// Returns the nearest path hit among several straight searches, or Vector2.zero when every
	/// search fails. A zero direction searches the four axes in 0.75 steps; otherwise it searches
	/// forward and both perpendiculars, never backward.
	/// </summary>
	private Vector2 findClosestPathPoint(Vector2 position, Vector2 direction) {
		Vector2[] directions;
		if (direction == Vector2.zero) {
			directions = new Vector2[4];
			directions[0] = searchPath(position, new Vector2(0.75f, 0));
			directions[1] = searchPath(position, new Vector2(0, 0.75f));
			directions[2] = searchPath(position, new Vector2(-0.75f, 0));
			directions[3] = searchPath(position, new Vector2(0, -0.75f));
		} else {
			directions = new Vector2[3];
			directions[0] = searchPath(position, direction);
			directions[1] = searchPath(position, new Vector2(direction.y, -direction.x));
			directions[2] = searchPath(position, new Vector2(-direction.y, direction.x));
		}

		Vector2 closestDirectionPoint = directions[0];
		// Despite the name, this holds the plain distance. Failed searches count as float.MaxValue
		// so they never win.
		float closestDistanceSqr = (directions[0] != Vector2.zero) ? Vector2.Distance(position, directions[0]) : float.MaxValue;
		for (int i = 1; i < directions.Length; i++) {
			float distance = (directions[i] != Vector2.zero) ? Vector2.Distance(position, directions[i]) : float.MaxValue;
			if (distance < closestDistanceSqr) {
				closestDistanceSqr = distance;
				closestDirectionPoint = directions[i];
			}
		}

		return closestDirectionPoint;
	}

	/// <summary>
	/// Recursion depth grows with the distance walked; each step is one direction vector.
	/// </summary>
	private Vector2 searchPath(Vector2 start, Vector2 direction) {

		// Walks in fixed steps until a path cell is hit. It gives up, returning zero, once the
		// start comes within 7.5 of any edge.
		if (start.x < 7.5f || start.y < 7.5f || start.x >= TalDoriaWorldGen.BiomeSideSize - 7.5f || start.y >= TalDoriaWorldGen.BiomeSideSize - 7.5f) {
			return Vector2.zero;
		}
		if (MyPathMap.isPathAt(start.x + direction.x, start.y + direction.y)) {
			return new Vector2(start.x + direction.x, start.y + direction.y);
		}
		return searchPath(start + direction, direction);
	}
	#endregion

	#region Dungeon functions

	/// <summary>
	/// Does nothing when no generators are registered, when MaxDungeonAmount is 0 or when Level is
	/// 1 or below. The count is the number of successes in MaxDungeonAmount draws at
	/// DungeonSpawnChance, raised to at least MinDungeonAmount. With the defaults that is 5 draws
	/// at 0.5, and a result of 1 is lifted to 2.
	/// </summary>
	protected void createDungeons(System.Random rnd) {
		if (MyDungeonController.Count == 0 || MaxDungeonAmount == 0 || Level <= 1) {
			return;
		}
		int max = MaxDungeonAmount;
		float chance = DungeonSpawnChance;
		int cnt = 0;
		for (int i = 0; i < max; i++) {
			if (rnd.NextDouble() < chance) {
				cnt++;
			}
		}
		if (cnt < MinDungeonAmount) {
			cnt = MinDungeonAmount;
		}
		for (int i = 0; i < cnt; i++) {
			DungeonGeneratorBase dgb = internCreateDungeon(rnd);
			// Each dungeon gets three random placements; if none fits, that dungeon is not placed.
			int attempts = 3;
			for (int attempt = 0; attempt < attempts; attempt++) {
				int rot = rnd.Next(4);
				Vector2 spacecoord = new Vector2(TalDoriaWorldGen.BiomeSideSize * (float)(rnd.NextDouble() * 0.6f + 0.2f), TalDoriaWorldGen.BiomeSideSize * (float)(rnd.NextDouble() * 0.6f + 0.2f));
				int rsx = CUtils.TransformChunkCoordToRasterCoord(spacecoord.x);
				int rsy = CUtils.TransformChunkCoordToRasterCoord(spacecoord.y);
				int im = rnd.Next(dgb.DungeonEntranceObjectIDs.Length);
				if (isHugeObjectPlaceable(dgb.DungeonEntranceObjectIDs[im], rsx, rsy)) {
					// A random int string is the dungeon's seed part; spawnDungeon prefixes it
					// with the region coordinates.
					spawnDungeon(rnd, dgb, dgb.DungeonEntranceObjectIDs[im], rsx, rsy, 90 * rot, rnd.Next(int.MinValue, int.MaxValue).ToString());
					break;
				}
			}
		}
	}

	/// <summary>
	/// Places a dungeon entrance on one wall. One coordinate is fixed at that wall's inset and the
	/// other is drawn like an entrance coordinate. Rotation is 90 * ((wall + 2) mod 4), the same
	/// mapping generateEntrances uses. It tries three times and only logs when all fail.
	/// </summary>
	protected void spawnWallDungeon(System.Random rnd, DungeonGeneratorBase dgb, EDirection wall) {
		float minPosition = 9.75f; //must be high as well to ensure a free place for object placement
		float maxPosition = minPosition;
		float firstPositionPoint = TalDoriaWorldGen.BiomeSideSize - minPosition;
		float distancePosition = firstPositionPoint - maxPosition;
		float halfDistancePosition = (firstPositionPoint + maxPosition) / 2;
		int im = rnd.Next(dgb.DungeonEntranceObjectIDs.Length);
		float rot = 90 * (((int)wall + 2) % 4);

		int attempts = 3;
		for (int attempt = 0; attempt < attempts; attempt++) {
			float ex = 0;
			if (wall == EDirection.East) {
				ex = firstPositionPoint;
			} else if (wall == EDirection.West) {
				ex = maxPosition;
			} else {
				ex = CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f);
			}

			float ez = 0;
			if (wall == EDirection.North) {
				ez = firstPositionPoint;
			} else if (wall == EDirection.South) {
				ez = maxPosition;
			} else {
				ez = CUtils.getRandomPoint(rnd, halfDistancePosition, distancePosition * 0.5f);
			}
			int rsx = CUtils.TransformChunkCoordToRasterCoord(ex);
			int rsy = CUtils.TransformChunkCoordToRasterCoord(ez);
			if (isHugeObjectPlaceable(dgb.DungeonEntranceObjectIDs[im], rsx, rsy)) {
				spawnDungeon(rnd, dgb, dgb.DungeonEntranceObjectIDs[im], rsx, rsy, rot, rnd.Next(int.MinValue, int.MaxValue).ToString());
				return;
			}
		}
		Debug.LogWarning("Could not place wall dungeon ["+wall+"]");
	}

	/// <summary>
	/// Picks a random entrance object and a random seed, then places the dungeon at the given
	/// raster cell.
	/// </summary>
	protected void spawnDungeon(System.Random rnd, DungeonGeneratorBase dgb, int rx, int ry, float rotation) {
		spawnDungeon(rnd, dgb, dgb.DungeonEntranceObjectIDs[rnd.Next(dgb.DungeonEntranceObjectIDs.Length)] , rx, ry, rotation, rnd.Next(int.MinValue, int.MaxValue).ToString());
	}

	/// <summary>
	/// The dungeon is prepared and stored under "X_Y_seed" before its entrance is registered. The
	/// entrance's teleporter data carries that same ID, which tryGetDungeon can look up later.
	/// </summary>
	private void spawnDungeon(System.Random rnd, DungeonGeneratorBase dgb, byte entranceId, int rx, int ry, float rotation , string dungeonId) {
		string fullId = BiomeCoord.X + "_" + BiomeCoord.Y + "_" + dungeonId;
		internGenerateDungeon(dgb, fullId);

		Vector2 spacecoord = new Vector2(CUtils.TransformRasterCoordToChunkCoord(rx), CUtils.TransformRasterCoordToChunkCoord(ry));
		Vector2 worldPositioning = BiomePosition + spacecoord;
		// The generator learns where in the world its exit lands and which way it faces, derived
		// from the entrance rotation.
		dgb.BiomeExitPosition = worldPositioning;
		dgb.BiomeExitDirection = DirectionHelper.fromRotation(rotation);

		registerHugeObject(entranceId, spacecoord, rotation, 0, WorldTeleporterData.createDungeonEntrance(BiomeCoord, fullId));
	}

	/// <summary>
	/// A chance of zero or below is replaced by 1.
	/// </summary>
	public void registerDungeonGenerator(Type generatorType, string dungeonNameKey, string[] rooms, int chance) {
		MyDungeonController.addDungeon(generatorType, dungeonNameKey, rooms, (chance > 0 ? chance : 1));
	}

	/// <summary>
	/// Rebuilds a generator for an existing seed. The ID is prefixed with the region coordinates as
	/// in spawnDungeon, and Dictionary.Add throws if that full ID is already registered.
	/// </summary>
	public DungeonGeneratorBase generateDungeon(System.Random rnd, String seedId) {
		//This is called from the dungeon entry command (but not from the standard entrance) (reload)
		DungeonGeneratorBase dgb = internCreateDungeon(rnd);
		return internGenerateDungeon(dgb, BiomeCoord.X + "_" + BiomeCoord.Y + "_" + seedId);
	}

	private DungeonGeneratorBase internCreateDungeon(System.Random rnd) {
		DungeonGeneratorBase dgb = MyDungeonController.calcDungeonGenerator(rnd);
		if (dgb == null) {
			Debug.LogError("No dungeon generator found for [" + GetType() + "] at [" + BiomeCoord + "]");
			return null;
		}
		return dgb;
	}

	/// <summary>
	/// The running number passed to prepareDungeon is the count before this dungeon is added, plus
	/// one.
	/// </summary>
	private DungeonGeneratorBase internGenerateDungeon(DungeonGeneratorBase dgb, string fullSeedId) {
		dgb.prepareDungeon(this, fullSeedId, DungeonDefinitions.Count + 1);
		DungeonDefinitions.Add(fullSeedId, dgb);
		return dgb;
	}

	public DungeonGeneratorBase tryGetDungeon(String fullSeedId) {
		DungeonGeneratorBase dgb;
		if(DungeonDefinitions.TryGetValue(fullSeedId, out dgb)) {
			return dgb;
		}
		return null;
	}

	public String[] getDungeonIDList() {
		String[] ids = new String[DungeonDefinitions.Keys.Count];
		DungeonDefinitions.Keys.CopyTo(ids, 0);
		return ids;
	}
	#endregion

	/// <summary>
	/// A top-block override stored in the voxel map wins over calculation; otherwise calcBlockAt
	/// picks the block.
	/// </summary>
	public ushort getBlockAt(Vector3 worldpos, bool isTopBlock) {
		float cx = CUtils.TransformWorldToChunkCoord(worldpos.x);
		float cy = CUtils.TransformWorldToChunkCoord(worldpos.y);
		float cz = CUtils.TransformWorldToChunkCoord(worldpos.z);
		ushort result;
		if (isTopBlock && MyVoxelMap.tryGetTopBlock((int)(cx / 0.75f), (int)(cz / 0.75f), out result)) {
			return result;
		}
		return calcBlockAt(cx, cy, cz, isTopBlock);
	}

	public bool hasLiquidAt(float x, float z) {
		return MyLiquidMap.isLiquidAt(
			CUtils.TransformWorldToChunkCoord(x),
			CUtils.TransformWorldToChunkCoord(z));
	}

	/// <summary>
	/// Priority order: wall blocks near the edges, dirt below the top or under liquid, path blocks,
	/// path-edge blocks, dark ground where noise falls at or below the threshold, and plain ground
	/// otherwise. Results from the random ranges come from UnityEngine.Random, so repeated calls
	/// for one cell can differ.
	/// </summary>
	protected virtual ushort calcBlockAt(float cx, float cy, float cz, bool isTopBlock) {
		//Check for blockwall at sides
		float distanceFactor = getWallDistanceFactor(cx, cz);
		if (distanceFactor > 0) {
			// A wall factor of 0.8 with the defaults gives 12 + 3 * 0.8 = 14.4, truncated to block
			// 14.
			return (ushort)(Block_WallStart + Block_WallAmount * distanceFactor);
		}

		//Check for path
		if (!isTopBlock || MyLiquidMap.isLiquidAt(cx, cz)) {
			return Block_Dirt;
		}

		if (MyPathMap.isPathAt(cx, cz)) {
			return (ushort)UnityEngine.Random.Range(Block_PathStart, Block_PathStart + PathSize);
		}

		ushort neighbourID =MyPathMap.getNeighbourID(cx, cz);
		if (neighbourID > 0) {
			// Neighbour IDs start at 1, so ID 1 maps to Block_PathEdgeStart itself.
			return (ushort)(Block_PathEdgeStart + (neighbourID - 1));
		}

		if (BiomeDarkGroundThreshold > 0) {
			float testDarkGround = CUtils.CalcPerlin(TalDoriaWorldGen.WorldSeed, cx, cz, BiomeDarkGroundTestFactor);
			if (testDarkGround <= BiomeDarkGroundThreshold) {
				return (ushort)UnityEngine.Random.Range(Block_DarkGroundStart, Block_DarkGroundStart + Block_DarkGroundSize);
			}
		}

		return (ushort)UnityEngine.Random.Range(Block_GroundStart, Block_GroundStart + Block_GroundSize);
	}

	/// <summary>
	/// Each axis gives 1 within 3 units of an edge and fades to 0 at 8 units. At 4 units: (4 - 3) /
	/// 5 = 0.2, so 1 - 0.2 = 0.8. Both axes are added and clamped, so corners reach 1 sooner.
	/// </summary>
	protected float getWallDistanceFactor(float cx, float cz) {
		float dx = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cx - TalDoriaWorldGen.BiomeSideSizeHalf);
		float dz = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cz - TalDoriaWorldGen.BiomeSideSizeHalf);

		dx = 1 - Mathf.Clamp01((dx - 3f) / 5);
		dz = 1 - Mathf.Clamp01((dz - 3f) / 5);

		return Mathf.Clamp01(dx + dz);
	}

	/// <summary>
	/// Returns the cached voxel height if the cell has one. Otherwise it computes noise terrain,
	/// raises it toward the edges, stores it in the voxel map and returns it.
	/// </summary>
	public float getPerlinAt(float x, float z) {
		float cx = CUtils.TransformWorldToChunkCoord(x);
		float cz = CUtils.TransformWorldToChunkCoord(z);
		int rx = (int)(cx / 0.75f);
		int ry = (int)(cz / 0.75f);
		
		if (MyVoxelMap.hasHeight(rx, ry)) {
			return MyVoxelMap.getHeight(rx, ry);
		}
		float perlinValue = calcPerlinAt(x, z, TalDoriaWorldGen.WorldSeed);

		//x and z norm for local borders
		float nx = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cx - TalDoriaWorldGen.BiomeSideSizeHalf);
		float nz = TalDoriaWorldGen.BiomeSideSizeHalf - Mathf.Abs(cz - TalDoriaWorldGen.BiomeSideSizeHalf);

		// SmoothStep goes from 1 at the wall thickness to 0 once the fade-off distance is also
		// covered, so only the border band is raised.
		nx = Mathf.SmoothStep(1f, 0f, Mathf.Clamp01((nx - CGlobals.BIOMES_WALL_THICKNESS) / CGlobals.BIOMES_OUTER_WALL_FADEOFF));
		nz = Mathf.SmoothStep(1f, 0f, Mathf.Clamp01((nz - CGlobals.BIOMES_WALL_THICKNESS) / CGlobals.BIOMES_OUTER_WALL_FADEOFF));
		if (nx != 0 || nz != 0) {
			float clamp = Mathf.Clamp01(nx + nz);
			// A combined edge weight below 0.3 adds only a fifth of the usual rise, which keeps
			// the start of the slope shallow.
			if (clamp < 0.3f) {
				perlinValue += clamp * 0.2f * CGlobals.BIOMES_WALL_HEIGHT * (0.8f + 0.4f * CUtils.CalcPerlin(TalDoriaWorldGen.WorldSeed, x, z, 0.1443615f));
			} else {
				perlinValue += clamp * CGlobals.BIOMES_WALL_HEIGHT * (0.8f + 0.4f * CUtils.CalcPerlin(TalDoriaWorldGen.WorldSeed, x, z, 0.1443615f));
			}
		}
		MyVoxelMap.setHeight(rx, ry, perlinValue);
		return perlinValue;
	}

	/// <summary>
	/// Sums the mountain and detail noise layers using the stored parameters, and clamps negative
	/// totals to 0.
	/// </summary>
	protected float calcPerlinAt(float x, float z, int seed) {
		float perlinValue = CUtils.CalcPerlin(seed, x, z, myCurrentBiomeMountainFactor) * myCurrentBiomeMountainHeight;
		float perlinValue1 = perlinValue + CUtils.CalcPerlin(seed, x, z, myCurrentBiomeDetailFactor) * myCurrentBiomeDetailHeight;
		if (perlinValue1 < 0) {
			perlinValue1 = 0f;
		}
		return perlinValue1;
	}

    /// <summary>
    /// spawn a mob for a POI-MobSpawner
    /// </summary>
    /// <param name="specificMob">true = a specific, false = a randomized mob (simple)</param>
    /// <param name="mobID">ID of mob, if specific = true. Else possibly "World" or "Dungeon"</param>
    /// <param name="stage">if randomized mob, what stage</param>
    /// <param name="startPosition"></param>
    /// <param name="uniqueID">can be null, to save group status</param>
    private Mob spawnPOIMob(bool specificMob, string mobID, EMobStage stage, Vector3 startPosition, string uniqueID, float spawnChance, float difficulty) {
		// Unique spawns reuse their stored definition, so an earlier chance roll, a death or the
		// stored mob ID carries over. Spawns without an ID get a fresh definition each time and
		// are never stored. A definition that is not alive spawns nothing.
		bool markDirty = false;
		POIEntityDefinition ar;
		string uid = BiomeCoord.X + "_" + BiomeCoord.Y + "_" + uniqueID;

		if (string.IsNullOrEmpty(uniqueID) || !POIEntityDefinitions.TryGetValue(uid, out ar)) {
			if (!specificMob) {
				mobID = getRandomBiomeMobID(stage);
				if (mobID == null) {
					return null;
				}
			} else {
				// A specific mob ID containing a '%' at either end is resolved through the pattern
				// lookup; a pattern with no match cancels the spawn.
				if (mobID.StartsWith("%") || mobID.EndsWith("%")) {
					mobID = getRandomBiomeMobID(stage, mobID);
					if (mobID == null) {
						return null;
					}
				}
			}
			ar = new POIEntityDefinition(uid, mobID, startPosition);
			if (!string.IsNullOrEmpty(uniqueID)) {
				POIEntityDefinitions.Add(ar.UniqueID, ar);
				markDirty = true;
			}
			// The chance is rolled only when the definition is created, and a miss is kept as
			// State -1, so a stored unique spawner that missed never retries.
			if (UnityEngine.Random.value >= spawnChance) {
				ar.State = -1;
			}
		}
		if (!ar.IsAlive) {
			return null;
		}
		// POI mobs use the top of the region's difficulty range, whereas POI NPCs use the bottom.
		Mob mob = MobDatabase.Instance.SpawnMob(ar.MobID, ar.Position, MaxAreaDifficulty, stage, difficulty, RegionID);
		if (mob == null) {
			return null;
		}

		mob.IsHandledByBiome = true;
		// Only unique mobs report their death, which OnDieEvent records on the stored definition.
		if (!string.IsNullOrEmpty(uniqueID)) {
			mob.UniqueID = uid;
			mob.OnDieEvent += OnDieEvent;
		}

		if (markDirty) {
			markAsDirty();
		}
		return mob;
	}

	/// <summary>
	/// spawn a npc for a POI-MobSpawner
	/// </summary>
	/// <returns>the spawned npc</returns>
	private NPC spawnPOINPC(string mobName, string npcName, Vector3 startPosition, string uniqueID, ENPCBehaviour type, string npcType, bool invulnerable, EMobStage stage, float spawnChance, float difficulty, string textLines, bool repeatTextLines) {
		// Works like spawnPOIMob. The NPC's full state is also stored in the definition's Data, so
		// its name, text and generated data come back unchanged on later spawns.
		bool markDirty = false;
		POIEntityDefinition ar;
		string uid = BiomeCoord.X + "_" + BiomeCoord.Y + "_" + uniqueID;

		if (string.IsNullOrEmpty(uniqueID) || !POIEntityDefinitions.TryGetValue(uid, out ar)) {
			ar = new POIEntityDefinition(uid, mobName, startPosition);
			if (!string.IsNullOrEmpty(uniqueID)) {
				POIEntityDefinitions.Add(ar.UniqueID, ar);
				markDirty = true;
			}
			if (UnityEngine.Random.value >= spawnChance) {
				ar.State = -1;
			}
		}
		if (!ar.IsAlive) {
			return null;
		}
		NPC n = MobDatabase.Instance.SpawnNPC(ar.MobID, ar.Position, MinAreaDifficulty, stage, difficulty, type, npcType, RegionID);
		if (n == null) {
			return null;
		}

		n.IsHandledByBiome = true;
		n.IsInvulnerable = invulnerable;
		if (!string.IsNullOrEmpty(uniqueID)) {
			n.UniqueID = uid;
			n.OnDieEvent += OnDieEvent;
		}
		// Stored NPC data is read from the start. If reading fails, the data is discarded and the
		// NPC is set up fresh below.
		if (ar.Data != null) {
			ar.Data.Position = 0;
			try {
				n.DeserializeNPC(ar.Data);
			} catch {
				ar.Data = null;	//cancel and use standard entity stuff
			}
		}
		if (ar.Data == null ) {
			// Text lines and names are newline-separated lists, and one entry of each is picked at
			// random; an empty text list clears the text.
			string[] textEntries =  textLines.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (textEntries.Length > 0) {
				n.setTextLines(textEntries[UnityEngine.Random.Range(0, textEntries.Length)].Trim());
			} else {
				n.setTextLines(null);
			}
			n.setTextRepeating(repeatTextLines);
			string[] namelist = npcName.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			n.setName(namelist[UnityEngine.Random.Range(0, namelist.Length)].Trim());
		
			n.GenerateData();
		}
		// A dirty NPC is serialized back into its definition so the next spawn restores it, and
		// the region is marked dirty.
		if (n.IsDirty) {
			MemoryStream ms = new MemoryStream();
			n.SerializeNPC(ms);
			ar.Data = ms;
			markDirty = true;
		}
		if (markDirty) {
			markAsDirty();
		}
		return n;
	}

	/// <summary>
	/// spawn a poi chest
	/// </summary>
	/// <returns>the spawned chest</returns>
	private WorldChest spawnPOIChest(EChestType chestType, Vector3 startPosition, float rotation, string uniqueID, float spawnChance) {
		// Chests use the same persistence pattern, with their own roll rule: a chance of 1 or more
		// always spawns. Opening a chest, not destroying it, is what marks its definition as gone.
		bool markDirty = false;
		POIEntityDefinition ar;
		string uid = BiomeCoord.X + "_" + BiomeCoord.Y + "_" + uniqueID;

		if (string.IsNullOrEmpty(uniqueID) || !POIEntityDefinitions.TryGetValue(uid, out ar)) {
			ar = new POIEntityDefinition(uid, startPosition);
			if (!string.IsNullOrEmpty(uniqueID)) {
				POIEntityDefinitions.Add(ar.UniqueID, ar);
				markDirty = true;
			}
			if (spawnChance < 1 && UnityEngine.Random.value > spawnChance) {
				ar.State = -1;
			}
		}
		if (!ar.IsAlive) {
			return null;
		}
		WorldChest c = BaseManager<EntityManager>.Instance.SpawnChest(chestType, ar.Position, RegionID, null, rotation, MaxAreaDifficulty, ChestHelper.getDropContainerFor(chestType, this));
		if (c == null) {
			return null;
		}
		if (!string.IsNullOrEmpty(uniqueID)) {
			c.UniqueID = uid;
			c.OnOpened += OnDieEvent;
		}
		if (markDirty) {
			markAsDirty();
		}
		return c;
	}

	/// <summary>
	/// Records a kill or an opened chest by setting the definition's State to -2. The ID is read
	/// from whichever of Mob or WorldObject the sender is, and unknown IDs are ignored.
	/// </summary>
	private void OnDieEvent(object sender, EventArgs e) {
		string id = null;
		Mob m = sender as Mob;
		if (m != null) {
			id = m.UniqueID;
		}
		WorldObject o = sender as WorldObject;
		if (o != null) {
			id = o.UniqueID;
		}
		if (id == null) {
			return;
		}
		POIEntityDefinition poi;
		if (POIEntityDefinitions.TryGetValue(id, out poi)) {
			poi.State = -2;
			markAsDirty();
		}
	}

	#region world resource public spawn functions

	/// <summary>
	/// Hook for a subclass resource plan, read once by generateResources at generation; the base
	/// class returns an empty plan.
	/// </summary>
	protected virtual List<WorldResourceSpawn> getWorldResourceList() {
		return new List<WorldResourceSpawn>();
	}

	/// <summary>
	/// Runs only on the server. It spawns every resource whose position lies in the chunk and that
	/// still has hits left. Each one's list index becomes its UniqueID so hits can be written back.
	/// </summary>
	public void spawnWorldResources(Chunk chunk, Rect chunkRect) {
		if (!GameVars.Session.IsServer) {
			return;
		}

		for (int i = 0; i < ListResourceDefinitions.Count; i++) {
			WorldResourceDefinition sad = ListResourceDefinitions[i];
			if (sad.HitsLeft == 0) {
				continue;
			}
			if (chunkRect.Contains(sad.Position)) {
				Vector2 worldPosition = BiomePosition + sad.Position;

				WorldResource sa = BaseManager<EntityManager>.Instance.SpawnWorldResource(Level, sad.ResourceCategory, sad.HitsLeft, sad.IsRich,  new Vector3(worldPosition.x, TalDoriaWorldGen.getBiomeEntityHeight(worldPosition), worldPosition.y), RegionID, null, sad.Rotation);
				sa.OnHit += OnHitWorldResource;
				sa.UniqueID = i + "";
				sa.registerOnChunk(chunk);
			}
		}
	}

	/// <summary>
	/// Copies the resource's remaining hits and the current time back into its definition. A
	/// resource whose hits reach 0 is skipped by later spawn passes.
	/// </summary>
	private void OnHitWorldResource(object sender, EventArgs args) {
		WorldResource sa = sender as WorldResource;
		if (sa == null) {
			return;
		}

		ListResourceDefinitions[int.Parse(sa.UniqueID)].HitsLeft = (byte)sa.HitsLeft;
		ListResourceDefinitions[int.Parse(sa.UniqueID)].LastHit = DateTime.Now;
		markAsDirty();
	}

	private void generateResources() {
		List<WorldResourceSpawn> wrs = getWorldResourceList();

			// Walks the plan once; for each entry it makes Amount placement tries, and each try
			// may fail silently.
			for (int i = wrs.Count, idx = 0; idx < i; idx++) {
				int wrsCount = (idx < wrs.Count ? wrs[idx].Amount : 0);
				for (int t = 0; t < wrsCount; t++) {
					generateResource(wrs[idx].Type);
				}
			}
	}

	/// <summary>
	/// Picks a spot between 5% and 95% of the side on each axis using UnityEngine.Random rather
	/// than the region's seeded generator. It reserves a 2 by 2 cell block, and returns false
	/// without retrying when the block is taken.
	/// </summary>
	private bool generateResource(EWorldResourceType resType) {
		float s = (0.05f + UnityEngine.Random.value * 0.9f) * TalDoriaWorldGen.BiomeSideSize;
		float t = (0.05f + UnityEngine.Random.value * 0.9f) * TalDoriaWorldGen.BiomeSideSize;
		int x = CUtils.TransformChunkCoordToRasterCoord(s);
		int y = CUtils.TransformChunkCoordToRasterCoord(t);
		if (MyObjectMap.isOccupied(x, y, 2, 2)) {
			return false;
		}
		MyObjectMap.occupySpace(x, y, 2, 2);
		ListResourceDefinitions.Add(new WorldResourceDefinition(resType, new Vector2(s, t)));
		return true;
	}

	/// <summary>
	/// Persistent record of one resource node: type, local position, remaining hits, richness and
	/// time of the last hit.
	/// </summary>
	public class WorldResourceDefinition : ISerializable {

		public EWorldResourceType ResourceCategory;
		public Vector2 Position;
		/// <summary>
		/// Stores degrees halved so the full circle fits in a byte: 270 degrees is kept as 135 and
		/// read back as 270 through Rotation.
		/// </summary>
		private byte m_rotation;
		public byte HitsLeft;
		public bool IsRich;
		public DateTime LastHit;

		/// <summary>
		/// A random byte from 0 to 180 stands for a random rotation of 0 to 360 degrees.
		/// </summary>
		public WorldResourceDefinition(EWorldResourceType resType, Vector2 position)
            : this(resType, position, (byte)(180f * UnityEngine.Random.value)) {
		}

		/// <summary>
		/// Wraps the angle into one turn first: 450 degrees becomes 90, which is stored as 45.
		/// </summary>
		public WorldResourceDefinition(EWorldResourceType resType, Vector2 position, float rotation) : this(resType, position, (byte)((rotation % 360) / 2f)) { }

		public WorldResourceDefinition(EWorldResourceType resType, Vector2 position, byte rotation) {
			ResourceCategory = resType;
			Position = position;
			m_rotation = rotation;
			// New nodes start at the type's maximum hits, and each one rolls richness
			// independently.
			HitsLeft = WorldResourceHelper.getMaxHitsFor(resType);
			IsRich = (UnityEngine.Random.value <= CGlobals.WORLDRESOURCES_CHANCE_FOR_RICH);
			LastHit = DateTime.Now;
		}

		public WorldResourceDefinition(MemoryStream ms) {
			byte v = CUtils.ReadFromStreamByte(ms);
			if (v >= 0) {
				ResourceCategory = (EWorldResourceType)CUtils.ReadFromStreamInt(ms);
				Position = CUtils.ReadFromStreamVector2(ms);
				m_rotation = CUtils.ReadFromStreamByte(ms);
				HitsLeft = CUtils.ReadFromStreamByte(ms);
				IsRich = CUtils.ReadFromStreamBool(ms);
				LastHit = DateTime.FromBinary(CUtils.ReadFromStreamLong(ms));
			} else {
				throw new Exception("Illegal version");
			}
		}

		public float Rotation {
			get { return ((float)m_rotation)*2; }
		}

		public void Serialize(MemoryStream ms) {
			CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, (int)ResourceCategory);
			CUtils.WriteToStream(ms, Position);
			CUtils.WriteToStream(ms, m_rotation);
			CUtils.WriteToStream(ms, HitsLeft);
			CUtils.WriteToStream(ms, IsRich);
			CUtils.WriteToStream(ms, LastHit.ToBinary());
		}
	}
	#endregion

	/** temp var management **/
	public void setBiomeVar(String name, bool value) {
		// Region variables are world variables whose names are prefixed with this region's
		// coordinates, so the same name in two regions never collides.
		TalDoriaWorldGen.setWorldVar(convertIDVarToBiomeIDVar(name), value);
	}

	public bool getBiomeVarBool(String name, out bool value) {
		return TalDoriaWorldGen.getWorldVarBool(convertIDVarToBiomeIDVar(name), out value);
	}

	public bool hasBiomeVarBool(String name) {
		return TalDoriaWorldGen.hasWorldVarBool(convertIDVarToBiomeIDVar(name));
	}

	public void setBiomeVar(String name, int value) {
		TalDoriaWorldGen.setWorldVar(convertIDVarToBiomeIDVar(name), value);
	}

	public bool getBiomeVarInt(String name, out int value) {
		return TalDoriaWorldGen.getWorldVarInt(convertIDVarToBiomeIDVar(name), out value);
	}

	public bool hasBiomeVarInt(String name) {
		return TalDoriaWorldGen.hasWorldVarInt(convertIDVarToBiomeIDVar(name));
	}

	public void setBiomeVar(String name, float value) {
		TalDoriaWorldGen.setWorldVar(convertIDVarToBiomeIDVar(name), value);
	}

	public bool getBiomeVarFloat(String name, out float value) {
		return TalDoriaWorldGen.getWorldVarFloat(convertIDVarToBiomeIDVar(name), out value);
	}

	public bool hasBiomeVarFloat(String name) {
		return TalDoriaWorldGen.hasWorldVarFloat(convertIDVarToBiomeIDVar(name));
	}

	private String convertIDVarToBiomeIDVar(String id) {
		return BiomeCoord + "_" + id;
	}

	#region public spawn subfunctions
	/// <summary>
	/// Seeded from the world seed, both region coordinates and the given value, so the same inputs
	/// always give the same generator.
	/// </summary>
	protected System.Random getRandom(int somevalue) {
		return CUtils.getSystemRandom(TalDoriaWorldGen.WorldSeed, new int[] { BiomeCoord.X, BiomeCoord.Y, somevalue });
	}

	#endregion

	#region ISerializeable

	/// <summary>
	/// Writes version 5 followed by every field in the order the stream constructor reads them. Mob
	/// groups and mob tables are not written because they are rebuilt on load.
	/// </summary>
	public virtual void Serialize(MemoryStream ms) {
		CUtils.WriteToStream(ms, (byte)5);
		CUtils.WriteToStream(ms, BiomeCoord);
		CUtils.WriteToStream(ms, Level);
		for (int i = 0; i < 4; i++) {
			CUtils.WriteToStream(ms, EntrancesCoord[i]);
		}
		CUtils.WriteToStream(ms, myCurrentBiomeMountainHeight);
		CUtils.WriteToStream(ms, myCurrentBiomeDetailHeight);
		CUtils.WriteToStream(ms, myCurrentBiomeMountainFactor);
		CUtils.WriteToStream(ms, myCurrentBiomeDetailFactor);

		CUtils.WriteToStream(ms, ListPrefabChances.Count);
		foreach (float f in ListPrefabChances) {
			CUtils.WriteToStream(ms, f);
		}
		CUtils.WriteToStream(ms, ListPrefabs.Count);
		foreach (BiomePrefabGroup btf in ListPrefabs) {
			btf.Serialize(ms);
		}
		CUtils.WriteToStream(ms, HugeObjectsDefinitions.Count);
		foreach (HugeObjectDefinition hod in HugeObjectsDefinitions) {
			hod.Serialize(ms);
		}
		CUtils.WriteToStream(ms, POIEntityDefinitions.Count);
		foreach (KeyValuePair<string, WorldBiomeBase.POIEntityDefinition> pair in POIEntityDefinitions) {
			pair.Value.Serialize(ms);
		}
		CUtils.WriteToStream(ms, ListResourceDefinitions.Count);
		foreach (WorldResourceDefinition srd in ListResourceDefinitions) {
			srd.Serialize(ms);
		}
		CUtils.WriteToStream(ms, DungeonDefinitions.Count);
		foreach(KeyValuePair<string, DungeonGeneratorBase> pair in DungeonDefinitions) {
			CUtils.WriteToStream(ms, pair.Key);
			CUtils.WriteToStream(ms, pair.Value.GetType().ToString());
			pair.Value.Serialize(ms);
		}
		MyObjectMap.Serialize(ms);
		MyPathMap.Serialize(ms);
		MyLiquidMap.Serialize(ms);
		MyDungeonController.Serialize(ms);
		MyVoxelMap.Serialize(ms);
	}

	/// <summary>
	/// Carries the type name, coordinates and level that the token constructor restores; no
	/// generated content is included.
	/// </summary>
	public virtual WorldBiomeToken GetProtocolToken() {
		return new WorldBiomeToken {
			BiomeType = this.GetType().ToString(),
			BiomeCoord = BiomeCoord,
			Level = Level
		};
	}

	#endregion

	#region common mob setups

	/// <summary>
	/// Picks the bandit roster by Level tier. In the upper tiers, weights come from nested
	/// multipliers. In the highest tier, six pair groups under 0.5 get 0.5 / 6 ≈ 0.083 each. Six
	/// trio groups under 0.4 get about 0.067 each, and four veteran groups under 0.1 get 0.025
	/// each.
	/// </summary>
	protected void initBandits() {
		if (Level < CGlobals.BIOMES_LEVEL_WEAKMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BanditK1", "BanditK2", "BanditA1", "BanditA2");
			addMobToGenericTable(EMobStage.Normal, "BanditWeakK1", "BanditWeakK2", "BanditWeakA1", "BanditWeakA2");
			registerMobGroups("BanditWeakK1", "BanditWeakK2", "BanditWeakA1", "BanditWeakA2");
		} else if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BanditVetK1", "BanditVetK2", "BanditVetA1", "BanditVetA2");
			addMobToGenericTable(EMobStage.Normal, "BanditK1", "BanditK2", "BanditA1", "BanditA2");
			registerMobGroups("BanditK1", "BanditK2", "BanditA1", "BanditA2");
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BanditVetK1", "BanditVetK2", "BanditVetA1", "BanditVetA2");
			addMobToGenericTable(EMobStage.Normal, "BanditK1", "BanditK2", "BanditA1", "BanditA2");
			// The three tier multipliers 0.4, 0.5 and 0.1 sum to 1, so spawnMobGroup's total
			// weight for this tier is 1.
			startMobGroup(0.4f);
			registerMobGroups("BanditK1", "BanditK2", "BanditA1", "BanditA2");
			endMobGroup();
			startMobGroup(0.5f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BanditK1", "BanditWeakK1" }),
				new MobSpawnGroup(new string[] { "BanditK1", "BanditWeakA2" }),
				new MobSpawnGroup(new string[] { "BanditK2", "BanditWeakK1" }),
				new MobSpawnGroup(new string[] { "BanditK2", "BanditWeakA2" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditWeakA1" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditWeakK2" }),
				new MobSpawnGroup(new string[] { "BanditA2", "BanditWeakA1" }),
				new MobSpawnGroup(new string[] { "BanditA2", "BanditWeakK2" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BanditWeakA2" }).AddVeteran("BanditVetK1"),
				new MobSpawnGroup(new string[] { "BanditWeakA1" }).AddVeteran("BanditVetK2"),
				new MobSpawnGroup(new string[] { "BanditWeakK2" }).AddVeteran("BanditVetA1"),
				new MobSpawnGroup(new string[] { "BanditWeakK1" }).AddVeteran("BanditVetA2"));
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, "BanditVetK1", "BanditVetK2", "BanditVetA1", "BanditVetA2");
			addMobToGenericTable(EMobStage.Normal, "BanditK1", "BanditK2", "BanditA1", "BanditA2");
			startMobGroup(0.5f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BanditK1", "BanditK2" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditA2" }),
				new MobSpawnGroup(new string[] { "BanditK1", "BanditA2" }),
				new MobSpawnGroup(new string[] { "BanditK2", "BanditA1" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditK2" }),
				new MobSpawnGroup(new string[] { "BanditA2", "BanditK1" }));
			endMobGroup();
			startMobGroup(0.4f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BanditK1", "BanditK2", "BanditWeakK2" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditA2", "BanditWeakA1" }),
				new MobSpawnGroup(new string[] { "BanditK1", "BanditA2", "BanditWeakK1" }),
				new MobSpawnGroup(new string[] { "BanditK2", "BanditA1", "BanditWeakA2" }),
				new MobSpawnGroup(new string[] { "BanditA1", "BanditK2", "BanditWeakK2" }),
				new MobSpawnGroup(new string[] { "BanditA2", "BanditK1", "BanditWeakA1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BanditA1", "BanditA2" }).AddVeteran("BanditVetK1"),
				new MobSpawnGroup(new string[] { "BanditA2", "BanditK1" }).AddVeteran("BanditVetK2"),
				new MobSpawnGroup(new string[] { "BanditK1", "BanditK2" }).AddVeteran("BanditVetA1"),
				new MobSpawnGroup(new string[] { "BanditK2", "BanditA1" }).AddVeteran("BanditVetA2"));
			endMobGroup();
		}
	}

	protected void initTreasureGnomes() {
		registerMobGroups("TreasureGnome1", "TreasureGnome2", "TreasureGnome3");
	}

	/// <summary>
	/// Orc rosters by Level tier. The highest tier adds its four veteran groups one by one with
	/// registerMobGroup, so each keeps its own Chance scaled by 0.2 instead of receiving an equal
	/// share.
	/// </summary>
	protected void initOrcs() {
		if (Level < CGlobals.BIOMES_LEVEL_WEAKMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "OrcK1", "OrcA1", "OrcM1");
			addMobToGenericTable(EMobStage.Normal, "OrcWeakK1");
			registerMobGroups("OrcWeakK1");
		} else if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "OrcVetK1", "OrcVetK2", "OrcVetA1", "OrcVetM1");
			addMobToGenericTable(EMobStage.Normal, "OrcK1", "OrcA1", "OrcM1");
			registerMobGroups("OrcK1", "OrcA1", "OrcM1");
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "OrcVetK1", "OrcVetK2", "OrcVetA1", "OrcVetM1");
			addMobToGenericTable(EMobStage.Normal, "OrcK1", "OrcA1", "OrcM1");
			startMobGroup(0.3f);
			registerMobGroups("OrcK1", "OrcA1", "OrcM1");
			endMobGroup();
			startMobGroup(0.5f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "OrcK1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcA1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcM1", "BrownGoblinWeakK1" }));
			endMobGroup();
			startMobGroup(0.2f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BrownGoblinWeakK1" }).AddVeteran("OrcVetK1"),
				new MobSpawnGroup(new string[] { "BrownGoblinWeakK1" }).AddVeteran("OrcVetA1"),
				new MobSpawnGroup(new string[] { "BrownGoblinWeakK1" }).AddVeteran("OrcVetM1"));
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, "OrcVetK1", "OrcVetA1", "OrcVetM1");
			addMobToGenericTable(EMobStage.Normal, "OrcK1", "OrcA1", "OrcM1");
			startMobGroup(0.4f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "OrcK1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcA1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcM1", "BrownGoblinWeakK1" }));
			endMobGroup();
			startMobGroup(0.4f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "OrcK1", "GoblinWeakK1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcA1", "GoblinWeakK1", "BrownGoblinWeakK1" }),
				new MobSpawnGroup(new string[] { "OrcM1", "GoblinWeakK1", "BrownGoblinWeakK1" }));
			endMobGroup();
			startMobGroup(0.2f);
			registerMobGroup(new MobSpawnGroup(new string[] { "BrownGoblinK1", "BrownGoblinA1" }).AddVeteran("OrcVetK1"));
			registerMobGroup(new MobSpawnGroup(new string[] { "BrownGoblinK1", "BrownGoblinA1" }).AddVeteran("OrcVetK2"));
			registerMobGroup(new MobSpawnGroup(new string[] { "BrownGoblinK1", "BrownGoblinA1" }).AddVeteran("OrcVetA1"));
			registerMobGroup(new MobSpawnGroup(new string[] { "BrownGoblinK1", "BrownGoblinA1" }).AddVeteran("OrcVetM1"));
			endMobGroup();
		}
	}

	protected void initGoblins() {
		internInitGoblins(string.Empty);
	}

	protected void initBrownGoblins() {
		internInitGoblins("Brown");
	}

	/// <summary>
	/// Shared setup for goblin variants: the prefix is prepended to every mob ID, so "Brown" yields
	/// "BrownGoblinK1" and so on.
	/// </summary>
	private void internInitGoblins(string type) {
		string goblin = type + "Goblin";
		if (Level < CGlobals.BIOMES_LEVEL_WEAKMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, goblin + "K1", goblin + "A1");
			addMobToGenericTable(EMobStage.Normal, goblin + "WeakK1");
			registerMobGroups(goblin + "WeakK1");
		} else if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, goblin + "VetM1");
			addMobToGenericTable(EMobStage.Normal, goblin + "K1", goblin + "A1");
			registerMobGroups(goblin + "K1", goblin + "A1");
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, goblin + "VetM1");
			addMobToGenericTable(EMobStage.Normal, goblin + "K1", goblin + "A1");
			startMobGroup(0.3f);
			registerMobGroups(goblin + "K1", goblin + "A1");
			endMobGroup();
			startMobGroup(0.6f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { goblin + "K1", goblin + "WeakK1" }),
				new MobSpawnGroup(new string[] { goblin + "A1", goblin + "WeakK1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroup(new MobSpawnGroup(new string[] { goblin + "WeakK1", goblin + "WeakK1" }).AddVeteran(goblin + "VetM1"));
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, goblin + "VetM1");
			addMobToGenericTable(EMobStage.Normal, goblin + "K1", goblin + "A1");
			startMobGroup(0.6f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { goblin + "K1", goblin + "K1" }),
				new MobSpawnGroup(new string[] { goblin + "K1", goblin + "A1" }),
				new MobSpawnGroup(new string[] { goblin + "A1", goblin + "A1" }));
			endMobGroup();
			startMobGroup(0.3f);
			registerMobGroup(new MobSpawnGroup(new string[] { goblin + "WeakK1", goblin + "WeakK1", goblin + "WeakK1" }));
			registerMobGroup(new MobSpawnGroup(new string[] { goblin + "K1", goblin + "A1", goblin + "WeakK1" }));
			registerMobGroup(new MobSpawnGroup(new string[] { goblin + "A1", goblin + "WeakK1", goblin + "WeakK1" }));
			registerMobGroup(new MobSpawnGroup(new string[] { goblin + "K1", goblin + "WeakK1", goblin + "WeakK1" }));
			endMobGroup();
			startMobGroup(0.1f);
			// This group's own chance of 0.040000003 is scaled by the open 0.1, giving 0.004 in
			// the spawn total.
			registerMobGroup(new MobSpawnGroup(0.040000003f, new string[] { goblin + "A1", goblin + "K1" }).AddVeteran(goblin + "VetM1"));
			endMobGroup();
		}
	}

	protected void initSlimesMA() {
		internInitSlimes("MA");
	}

	protected void initSlimesShroom() {
		internInitSlimes("Shroom");
	}

	protected void initSlimesGrave() {
		internInitSlimes("Grave");
	}

	protected void initSlimesJungle() {
		internInitSlimes("Jungle");
	}

	/// <summary>
	/// Slime table entries use a fixed weight of 0.2 each, not an equal split; each stage gets one
	/// entry per tier.
	/// </summary>
	private void internInitSlimes(string type) {
		string slime = "Slime" + type;
		if (Level < CGlobals.BIOMES_LEVEL_WEAKMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, slime + "1", 0.2f);
			addMobToGenericTable(EMobStage.Normal, slime + "Weak1", 0.2f);
			registerMobGroups(slime + "Weak1");
		} else if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, slime + "Vet1", 0.2f);
			addMobToGenericTable(EMobStage.Normal, slime + "1", 0.2f);
			registerMobGroups(slime + "1");
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, slime + "Vet1", 0.2f);
			addMobToGenericTable(EMobStage.Normal, slime + "1", 0.2f);
			startMobGroup(0.5f);
			registerMobGroups(slime + "1");
			endMobGroup();
			startMobGroup(0.4f);
			registerMobGroups(new MobSpawnGroup(new string[] { slime + "1", slime + "Weak1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { slime + "1" }).AddVeteran(slime + "Vet1"),
				new MobSpawnGroup(new string[] { slime + "Weak1", slime + "Weak1" }).AddVeteran(slime + "Vet1"));
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, slime + "Vet1", 0.2f);
			addMobToGenericTable(EMobStage.Normal, slime + "1", 0.2f);
			startMobGroup(0.5f);
			registerMobGroups(slime + "1");
			endMobGroup();
			startMobGroup(0.4f);
			registerMobGroups(new MobSpawnGroup(new string[] { slime + "1", slime + "Weak1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { slime + "1" }).AddVeteran(slime + "Vet1"),
				new MobSpawnGroup(new string[] { slime + "Weak1", slime + "Weak1" }).AddVeteran(slime + "Vet1"));
			endMobGroup();
		}
	}

	/// <summary>
	/// Tribesman rosters by Level tier. In the highest tier, six single groups are registered
	/// outside any multiplier at 1/6 each, adding 1 to the total. The multiplied groups add 0.6 +
	/// 0.3 + 0.1 = 1, so the singles make up half of all spawns.
	/// </summary>
	protected void initBadTribesmen() {
		if (Level < CGlobals.BIOMES_LEVEL_WEAKMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4", "BadTribesmanVetA1", "BadTribesmanVetA2", "BadTribesmanVetA3", "BadTribesmanVetA4", "BadTribesmanVetM1", "BadTribesmanVetM2");
			addMobToGenericTable(EMobStage.Normal, "BadTribesmanWeakK1", "BadTribesmanWeakK2", "BadTribesmanWeakA1", "BadTribesmanWeakA2", "BadTribesmanWeakM1", "BadTribesmanWeakM2");
			registerMobGroups("BadTribesmanWeakK1", "BadTribesmanWeakK2", "BadTribesmanWeakA1", "BadTribesmanWeakA2", "BadTribesmanWeakM1", "BadTribesmanWeakM2");
		} else if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4", "BadTribesmanVetA1", "BadTribesmanVetA2", "BadTribesmanVetA3", "BadTribesmanVetA4", "BadTribesmanVetM1", "BadTribesmanVetM2");
			addMobToGenericTable(EMobStage.Normal, "BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
			registerMobGroups("BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4", "BadTribesmanVetA1", "BadTribesmanVetA2", "BadTribesmanVetA3", "BadTribesmanVetA4", "BadTribesmanVetM1", "BadTribesmanVetM2");
			addMobToGenericTable(EMobStage.Normal, "BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
			startMobGroup(0.3f);
			registerMobGroups("BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
			endMobGroup();
			startMobGroup(0.6f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BadTribesmanK1", "BadTribesmanWeakM2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanK2", "BadTribesmanWeakA2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA1", "BadTribesmanWeakM1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA2", "BadTribesmanWeakK2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanM1", "BadTribesmanWeakA1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanM2", "BadTribesmanWeakK1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM2" }).AddVeteran("BadTribesmanVetK1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM1" }).AddVeteran("BadTribesmanVetK2"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA2" }).AddVeteran("BadTribesmanVetK3"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetK4"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM2" }).AddVeteran("BadTribesmanVetA1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakK2" }).AddVeteran("BadTribesmanVetA2"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA2" }).AddVeteran("BadTribesmanVetA3"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetA4"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakK1" }).AddVeteran("BadTribesmanVetM1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetM2"));
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, "BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4", "BadTribesmanVetA1", "BadTribesmanVetA2", "BadTribesmanVetA3", "BadTribesmanVetA4", "BadTribesmanVetM1", "BadTribesmanVetM2");
			addMobToGenericTable(EMobStage.Normal, "BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
			registerMobGroups("BadTribesmanK1", "BadTribesmanK2", "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanM1", "BadTribesmanM2");
			startMobGroup(0.6f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BadTribesmanK1", "BadTribesmanWeakM2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanK2", "BadTribesmanWeakA2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA1", "BadTribesmanWeakM1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA2", "BadTribesmanWeakK2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanM1", "BadTribesmanWeakA1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanM2", "BadTribesmanWeakK1" }));
			endMobGroup();
			startMobGroup(0.3f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BadTribesmanK1", "BadTribesmanA1", "BadTribesmanWeakM2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanK2", "BadTribesmanM1", "BadTribesmanWeakA1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA2", "BadTribesmanM2", "BadTribesmanWeakK1" }),
				new MobSpawnGroup(new string[] { "BadTribesmanK1", "BadTribesmanA1", "BadTribesmanWeakA2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanK2", "BadTribesmanM1", "BadTribesmanWeakK2" }),
				new MobSpawnGroup(new string[] { "BadTribesmanA2", "BadTribesmanM2", "BadTribesmanWeakM1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM2" }).AddVeteran("BadTribesmanVetK1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM1" }).AddVeteran("BadTribesmanVetK2"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA2" }).AddVeteran("BadTribesmanVetK3"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetK4"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakM2" }).AddVeteran("BadTribesmanVetA1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakK2" }).AddVeteran("BadTribesmanVetA2"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA2" }).AddVeteran("BadTribesmanVetA3"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetA4"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakK1" }).AddVeteran("BadTribesmanVetM1"),
				new MobSpawnGroup(new string[] { "BadTribesmanWeakA1" }).AddVeteran("BadTribesmanVetM2"));
			endMobGroup();
		}
	}

	/// <summary>
	/// Zombie setup also scales generic table entries by the open multipliers. Weak normal zombies
	/// get 1/6 * 0.4 ≈ 0.067 each, and strong ones get 1/6 * 0.6 = 0.1 each. The middle tier nests
	/// a second multiplier inside each outer one.
	/// </summary>
	protected void initZombies() {
		float weakChance = 0.4f;
		if (Level < CGlobals.BIOMES_LEVEL_NORMALMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "ZombieVetK1", "ZombieVetK2", "ZombieVetA1", "ZombieVetA2");
			startMobGroup(weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3");
			registerMobGroups("ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3");
			endMobGroup();
			startMobGroup(1f - weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			registerMobGroups("ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			endMobGroup();
		} else if (Level < CGlobals.BIOMES_LEVEL_EASYGROUPMONSTERS) {
			addMobToGenericTable(EMobStage.Veteran, "ZombieVetK1", "ZombieVetK2", "ZombieVetA1", "ZombieVetA2");
			startMobGroup(weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3");
			startMobGroup(0.3f);
			registerMobGroups("ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3");
			endMobGroup();
			startMobGroup(0.7f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieWeakK1", "ZombieWeakK3" }),
				new MobSpawnGroup(new string[] { "ZombieWeakK2", "ZombieWeakA3" }),
				new MobSpawnGroup(new string[] { "ZombieWeakK3", "ZombieWeakA2" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA1", "ZombieWeakK2" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA2", "ZombieWeakA1" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA3", "ZombieWeakK1" }));
			endMobGroup();
			endMobGroup();
			startMobGroup(1f - weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			startMobGroup(0.4f);
			registerMobGroups("ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			endMobGroup();
			startMobGroup(0.5f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieK1", "ZombieK3" }),
				new MobSpawnGroup(new string[] { "ZombieK2", "ZombieA3" }),
				new MobSpawnGroup(new string[] { "ZombieK3", "ZombieA2" }),
				new MobSpawnGroup(new string[] { "ZombieA1", "ZombieK2" }),
				new MobSpawnGroup(new string[] { "ZombieA2", "ZombieA1" }),
				new MobSpawnGroup(new string[] { "ZombieA3", "ZombieK1" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieK2" }).AddVeteran("ZombieVetK1"),
				new MobSpawnGroup(new string[] { "ZombieA2" }).AddVeteran("ZombieVetK1"),
				new MobSpawnGroup(new string[] { "ZombieK3" }).AddVeteran("ZombieVetA1"),
				new MobSpawnGroup(new string[] { "ZombieA3" }).AddVeteran("ZombieVetA1"));
			endMobGroup();
			endMobGroup();
		} else {
			addMobToGenericTable(EMobStage.Veteran, "ZombieVetK1", "ZombieVetK2", "ZombieVetA1", "ZombieVetA2");
			startMobGroup(weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3");
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieWeakK1", "ZombieWeakK3" }),
				new MobSpawnGroup(new string[] { "ZombieWeakK2", "ZombieWeakA3" }),
				new MobSpawnGroup(new string[] { "ZombieWeakK3", "ZombieWeakA2" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA1", "ZombieWeakK2" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA2", "ZombieWeakA1" }),
				new MobSpawnGroup(new string[] { "ZombieWeakA3", "ZombieWeakK1" }));
			endMobGroup();
			startMobGroup(1f - weakChance);
			addMobToGenericTable(EMobStage.Normal, "ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3");
			startMobGroup(0.5f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieK1", "ZombieK3" }),
				new MobSpawnGroup(new string[] { "ZombieK2", "ZombieA3" }),
				new MobSpawnGroup(new string[] { "ZombieK3", "ZombieA2" }),
				new MobSpawnGroup(new string[] { "ZombieA1", "ZombieK2" }),
				new MobSpawnGroup(new string[] { "ZombieA2", "ZombieA1" }),
				new MobSpawnGroup(new string[] { "ZombieA3", "ZombieK1" }));
			endMobGroup();
			startMobGroup(0.4f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieK1", "ZombieK3", "ZombieWeakA2" }),
				new MobSpawnGroup(new string[] { "ZombieK2", "ZombieA3", "ZombieWeakK1" }),
				new MobSpawnGroup(new string[] { "ZombieK3", "ZombieA2", "ZombieWeakA1" }),
				new MobSpawnGroup(new string[] { "ZombieA1", "ZombieK2", "ZombieWeakA3" }),
				new MobSpawnGroup(new string[] { "ZombieA2", "ZombieA1", "ZombieWeakK3" }),
				new MobSpawnGroup(new string[] { "ZombieA3", "ZombieK1", "ZombieWeakA2" }));
			endMobGroup();
			startMobGroup(0.1f);
			registerMobGroups(
				new MobSpawnGroup(new string[] { "ZombieK2" }).AddVeteran("ZombieVetK1"),
				new MobSpawnGroup(new string[] { "ZombieA2" }).AddVeteran("ZombieVetK1"),
				new MobSpawnGroup(new string[] { "ZombieK3" }).AddVeteran("ZombieVetA1"),
				new MobSpawnGroup(new string[] { "ZombieA3" }).AddVeteran("ZombieVetA1"));
			endMobGroup();
			endMobGroup();
		}
	}

	#endregion


	/// <summary>
	/// A placed huge object: ID, local centre, size, rotation, cached height and opaque data for
	/// the spawned object. The local rectangle built from these serves the footprint and overlap
	/// tests.
	/// </summary>
	public class HugeObjectDefinition : ISerializable {
		public byte ObjectID;
		public Vector2 Position;
		public ObjectSize Size;
		public float Rotation;
		private float m_height;
		public MemoryStream Data;
		private Rect testRect;
		public float tempCenterPerlin;

		public HugeObjectDefinition(byte objId, Vector2 pos, ObjectSize size, float rot, float height, MemoryStream data) {
			ObjectID = objId;
			Position = pos;
			Size = size;
			Rotation = rot;
			m_height = height;
			Data = data;
			// Null data is replaced by an empty stream so Serialize and checkForHugeObjects can
			// read its Length without a null check.
			if (Data == null) {
				Data = new MemoryStream();
			}
			updateRect();
		}
		public HugeObjectDefinition(MemoryStream ms) {
			byte v = CUtils.ReadFromStreamByte(ms);
			if (v >= 0) {
				ObjectID = CUtils.ReadFromStreamByte(ms);
				Position = CUtils.ReadFromStreamVector2(ms);
				Size = new ObjectSize(ms);
				Rotation = CUtils.ReadFromStreamFloat(ms);
				m_height = CUtils.ReadFromStreamFloat(ms);
				int dataLen = CUtils.ReadFromStreamInt(ms);
				Data = new MemoryStream();
				if (dataLen > 0) {
					// Exactly dataLen bytes are copied, leaving the source stream at the start of
					// the next field.
					CUtils.CopyStream(ms, Data, new byte[4096], dataLen);
				}
				updateRect();
			} else {
				throw new Exception("Illegal version");
			}
		}

		/// <summary>
		/// A stored height of zero or less means "not sampled yet". The first call samples the
		/// terrain at the object's world position and caches the result.
		/// </summary>
		public float getHeight(WorldBiomeBase wbb) {
			if (m_height <= 0) {
				m_height = TalDoriaWorldGen.getBiomeEntityHeight(wbb, wbb.BiomePosition+Position);
			}
			return m_height;
		}

		public bool PointTest(Vector2 pos) {
			return testRect.Contains(pos);
		}

		public bool IntersectTest(Rect place) {
			return testRect.Overlaps(place);
		}

		/// <summary>
		/// The rectangle is centred on Position and measures the size in cells times 0.75. A 4 by 2
		/// object at (20,30) spans x 18.5 to 21.5 and y 29.25 to 30.75.
		/// </summary>
		private void updateRect() {
			float sizeX = (Size.X * 0.75f);
			float sizeY = (Size.Y * 0.75f);
			testRect = new Rect(Position.x - 0.5f * sizeX, Position.y - 0.5f * sizeY, sizeX, sizeY);
		}

		public void Serialize(MemoryStream ms) {
			CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, ObjectID);
			CUtils.WriteToStream(ms, Position);
			Size.Serialize(ms);
			CUtils.WriteToStream(ms, Rotation);
			CUtils.WriteToStream(ms, m_height);
			// Length-prefixed, so the reader can copy exactly this many bytes; the data is rewound
			// before copying.
			CUtils.WriteToStream(ms, (int)Data.Length);
			if (Data.Length > 0) {
				Data.Position = 0;
				CUtils.CopyStream(Data, ms, new byte[4096]);
			}
		}
	}

	//HugeObjects
	public class POIEntityDefinition {
		/// <summary>
		/// Persistent state of one POI spawner: full ID, resolved mob ID (empty for chests), spawn
		/// position, state and optional serialized NPC data.
		/// </summary>
		public string UniqueID;
		public string MobID;
		/// <summary>
		/// 0 means alive or not yet spawned, -1 means skipped by its spawn-chance roll, and -2
		/// means killed or opened; IsAlive treats every negative value as gone.
		/// </summary>
		public int State;
		public Vector3 Position;
		public MemoryStream Data;

		public POIEntityDefinition(string uniqueID, Vector3 position)
			: this(uniqueID, string.Empty, position) {
		}

		public POIEntityDefinition(string uniqueID, string mobID, Vector3 position) {
			UniqueID = uniqueID;
			MobID = mobID;
			Position = position;
			State = 0;
		}

		public POIEntityDefinition(MemoryStream ms) {
			byte v = CUtils.ReadFromStreamByte(ms);
			if (v >= 0) {
				UniqueID = CUtils.ReadFromStreamString(ms);
				MobID = CUtils.ReadFromStreamString(ms);
				State = CUtils.ReadFromStreamInt(ms);
				Position = CUtils.ReadFromStreamVector3(ms);
				// A length of 0 leaves Data null, which spawnPOINPC treats as "no stored NPC
				// state".
				int dataLit = CUtils.ReadFromStreamInt(ms);
				if (dataLit > 0) {
					Data = new MemoryStream();
					CUtils.CopyStream(ms, Data, new byte[4096], dataLit);
					Data.Position = 0;
				}
			} else {
				throw new Exception("Illegal version");
			}
		}

		public bool IsAlive {
			get {
				return State >= 0;
			}
		}

		public void Serialize(MemoryStream ms) {
			CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, UniqueID);
			CUtils.WriteToStream(ms, MobID);
			CUtils.WriteToStream(ms, State);
			CUtils.WriteToStream(ms, Position);
			// Data that is null or empty is written as length 0, which reads back as null.
			if (Data != null && Data.Length > 0) {
				CUtils.WriteToStream(ms, (int)Data.Length);
				Data.Position = 0;
				CUtils.CopyStream(Data, ms, new byte[4096]);
			} else {
				CUtils.WriteToStream(ms, 0);
			}
		}
	}
}
