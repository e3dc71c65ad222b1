/*
 * Builds and tracks the game world as a grid of biomes, each addressed by short (x, y) coordinates
 * found by dividing world x and z by BiomeSideSize. Init finds biome generator classes and prefab
 * enums by reflection, fills the prefab tables keyed by biome × BIOMES_MAX_PREFABS + id, loads
 * world variables on the server, and starts a timed Update that unloads biomes far from every
 * player. On the server getBiomeAt returns a cached biome, else loads its save file, else creates
 * one by a seeded, weighted choice among generators whose level range covers the distance-based
 * level, saving it at once. Clients get null from getBiomeAt and rely on the biome passed to
 * setMainPlayerBiome. Other helpers spawn pooled prefabs, reference-count multi-chunk objects,
 * cache dungeon room info, derive terrain heights and persist typed world variables.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.IO;
using System.Linq;
using Uniblocks;

public static class TalDoriaWorldGen
{
  #region Config
  /// <summary>
  /// Copied from Uniblocks.Engine.WorldSeed in Init on the server; it seeds both the biome type
  /// choice and the generator choice, so the same seed and coordinates give the same biome.
  /// </summary>
  public static int WorldSeed = 0;
  #endregion

  private static bool m_isActive = false;
  public static bool IsActive { 
    get { return m_isActive; }
    set { 
      m_isActive = value; 
      UnityEngine.Debug.Log("IsActive = " + value); 
    } 
  }
  /// <summary>
  /// World-unit length of one biome side: block size × chunk side length in blocks × chunks per
  /// biome side. TransformWorldCoordToBiomeID divides world coordinates by this value.
  /// </summary>
  public static float BiomeSideSize = CGlobals.BIOMES_CHUNK_BLOCK_SIZE * Uniblocks.Engine.ChunkSideLength * CGlobals.BIOMES_CHUNKS_PER_SIDE;
  public static float BiomeSideSizeHalf = BiomeSideSize * 0.5f;
  public static bool ForceBiomeMode = false;
  public static EBiomes ForcedBiome;

  /// <summary>
  /// One registered generator class for a biome type, with the inclusive level range it serves and
  /// its relative weight in the weighted choice made by createBiome.
  /// </summary>
  private class BiomeRegistry
  {
      public System.Type ClassType;
      public ushort MinLevel;
      public ushort MaxLevel;
      public float Chance;

      public BiomeRegistry(System.Type classType, ushort minLevel, ushort maxLevel, float chance)
      {
          ClassType = classType;
          MinLevel = minLevel;
          MaxLevel = maxLevel;
          Chance = chance;
      }
  }

  // Gegenstände, die aus vielen Chunks bestehen, müssen erstellt werden, wenn die Chunks geladen werden.
  // Das sind vor allem Dungeons mit ihren vielen Dungeonchunks
  private static Dictionary<string, HugeObject> m_loadedHugeObjects = new Dictionary<string, HugeObject>();
  /// <summary>
  /// Reference-counted holder for an object that spans many chunks. The count rises for each chunk
  /// that shows it and falls as chunks unload; TryUnloadHugeObject destroys it when the count
  /// reaches zero.
  /// </summary>
  public class HugeObject
  {
    public GameObject GO;
    private int m_loadingChunks = 0;
    public List<WorldEntity> AttachedEntityList;

    /// <summary>
    /// The constructor already counts one chunk, so the chunk that creates the object does not call
    /// AddChunk again.
    /// </summary>
    public HugeObject(GameObject go)
    {
      AttachedEntityList = new List<WorldEntity>();
      GO = go;
      AddChunk();
    }

    public int ChunkAmount { get { return m_loadingChunks; } }
    public void AddChunk()
    {
      m_loadingChunks++;
    }
    public void RemChunk()
    {
      m_loadingChunks--;
    }
    public bool IsShowing { get { return m_loadingChunks > 0; } }
  }

  // Local biome of non-hosting clients
  private static WorldBiomeBase m_multiplayerLocalBiome = null;

  // List of all registered prefabs from possible biomes 
  private static Dictionary<EBiomes, List<BiomeRegistry>> BiomeTypes;
  /// <summary>
  /// Keyed by the combined prefab id biome × BIOMES_MAX_PREFABS + enum value, so every biome owns
  /// its own block of ids.
  /// </summary>
  private static Dictionary<int, GameObject> Prefabs;
  private static Dictionary<int, ObjectSize> PrefabSizes;
  private static Dictionary<int, POIInfo> PrefabPOIs;

  // List of all room-types in dungeons
  private static Dictionary<string, DungeonRoomInfo> DungeonRoomInfo;

  // Generated biomes
  private static Dictionary<string, WorldBiomeBase> WorldBiomes;


  // Basic variables
  private static int m_timeIdForUpdate = 0;

  /// <summary>
  /// Init resets this to 12 before LoadWorldVars may overwrite it from the save file.
  /// </summary>
  private static float m_worldTime = 0;
  public static float WorldTime { get { return m_worldTime; } }
  public static void setWorldTime(float time) {
    m_worldTime = time;
  }
  private static float m_worldSeconds = 0;
  public static float WorldSeconds { get { return m_worldSeconds; } }
  public static void addWorldSeconds(float time) {
    m_worldSeconds += time;
  }


  /// <summary>
  /// These three dictionaries are created only in LoadWorldVars, which Init calls only on the
  /// server or in singleplayer.
  /// </summary>
  private static Dictionary<string, bool> m_worldBoolVars;
  private static Dictionary<string, int> m_worldIntVars;
  private static Dictionary<string, float> m_worldFloatVars;




  #region Init / Update

  /// <summary>
  /// The order matters: all tables are recreated first, prefabs are registered before generator
  /// classes, world variables are loaded, and only then is IsActive set and the periodic Update
  /// scheduled, because getBiomeAt and Update do nothing while inactive.
  /// </summary>
  public static void Init()
  {
    Prefabs = new Dictionary<int, GameObject>();
    PrefabSizes = new Dictionary<int, ObjectSize>();
    PrefabPOIs = new Dictionary<int, POIInfo>();
    BiomeTypes = new Dictionary<EBiomes, List<BiomeRegistry>>();
    WorldBiomes = new Dictionary<string, WorldBiomeBase>();
    m_loadedHugeObjects = new Dictionary<string, HugeObject>();
    DungeonRoomInfo = new Dictionary<string, DungeonRoomInfo>();

    m_worldTime = 12;

    if (GameVars.Session.IsServerOrSingleplayer)
    {
      // Init World Seed
      while (Uniblocks.Engine.WorldSeed == 0)
      {
        Uniblocks.Engine.GetSeed();
      }
      WorldSeed = Uniblocks.Engine.WorldSeed;
      UnityEngine.Debug.Log("Init World with Seed [" + WorldSeed + "]");
    }
    else
    {
      // Load World Seed Information from Server
      WorldSeed = 1;
    }


    // Detect and load all types that are biomes
    Assembly thisAssembly = Assembly.GetExecutingAssembly();

    // Find all biome-prefab possibilities
    foreach (var type in CUtils.GetTypesWithAttribute<BiomePrefabListAttribute>(thisAssembly))
    {
      object[] attrs = type.GetCustomAttributes(typeof(BiomePrefabListAttribute), false);
      if (attrs.Length > 0)
      {
        // Found
        BiomePrefabListAttribute biomeAttr = (BiomePrefabListAttribute)attrs[0];
        // The prefab list is expected as a nested enum named Prefabs inside the attributed class,
        // looked up by its full type name with "+Prefabs" added.
        var prefabTypesEnum = Type.GetType(type.ToString() + "+Prefabs");
        if (prefabTypesEnum == null)
        {
          UnityEngine.Debug.LogError("Could not find '" + type.ToString() + ".Prefabs' enum with a prefab-id list. Skipping it ...");
          continue;
        }

        registerPrefab(prefabTypesEnum, biomeAttr.Biome);
      }
    }

    // And load the proper class
    foreach (var type in CUtils.GetTypesWithAttribute<BiomeGen>(thisAssembly))
    {
      object[] attrs = type.GetCustomAttributes(typeof(BiomeGen), false);
      if (attrs.Length > 0)
      {
        // Found
        BiomeGen biomeAttr = (BiomeGen)attrs[0];

        // registerBiome may skip this type when ForceBiomeMode is on, but the log line below is
        // written either way.
        registerBiome(type, biomeAttr.Biome, biomeAttr.MinLevel, biomeAttr.MaxLevel, biomeAttr.Chance);
        UnityEngine.Debug.Log("Registering class [" + type.ToString() + "] for biome type [" + biomeAttr.Biome + "]. Level " + biomeAttr.MinLevel + "-" + biomeAttr.MaxLevel);
      }
    }

    // Only the server handles saved/random worlds. So we load it here
    // For connected client data will be sent by a Server Event
    if (GameVars.Session.IsServerOrSingleplayer){
      // Clients get their variables through a server event, so their world variable dictionaries
      // stay unset until then.
      LoadWorldVars();
    }

    ChunkManagerMP.StopSpawning = false;
    IsActive = true;
    if (GameVars.Session.IsBatchmode) {
      // Switch day/night cycle to DayNightCycle.Dungeon for Server in order to make
      // sure the sky simulation is fast and the colours are dark
      DayNightCycle.Instance.ChangeCycle(EDayNightCycles.Dungeon);
    }
    // The timed call returns an id that Update uses to re-arm the timer and DeInit uses to remove
    // it.
    m_timeIdForUpdate = BaseManager<SGTimeManager>.Instance.addTimedCall(Update, CGlobals.BIOMES_GENERATOR_UPDATE_INTERVAL, true);
  }

  /// <summary>
  /// Stops spawning, marks the generator inactive and cancels the update timer before clearing the
  /// prefab and biome tables. Biomes still in WorldBiomes are not saved here, so callers needing
  /// persistence should call SaveChangedBiomes first.
  /// </summary>
  public static void DeInit()
  {
    ChunkManagerMP.StopSpawning = true;
    IsActive = false;
    BaseManager<SGTimeManager>.Instance.remTimedCall(m_timeIdForUpdate);

    if (Prefabs != null) { Prefabs.Clear(); }
    if (PrefabSizes != null) { PrefabSizes.Clear(); }
    if (PrefabPOIs != null) { PrefabPOIs.Clear(); }
    if (BiomeTypes != null) { BiomeTypes.Clear(); }
    if (WorldBiomes != null) { WorldBiomes.Clear(); }
  }

  /// <summary>
  /// Runs every BIOMES_GENERATOR_UPDATE_INTERVAL seconds. Each run unloads at most one unneeded
  /// biome and then resets the same timer id for the next run.
  /// </summary>
  private static void Update()
  {
    if (!IsActive)
    {
      UnityEngine.Debug.LogWarning("WorldGenerator update is not possible when it is inactive. This shouldn't happen actually!");
      return;
    }
    cleanUpBiomeList();
    
    BaseManager<SGTimeManager>.Instance.setTimedCall(m_timeIdForUpdate, CGlobals.BIOMES_GENERATOR_UPDATE_INTERVAL);
  }

  #endregion

  #region Biome Registers

  /// <summary>
  /// Adds a generator class to the list for its biome type, creating the list on first use. Several
  /// classes may serve one biome, each with its own level range and weight.
  /// </summary>
  private static void registerBiome(Type biomeType, EBiomes biome, ushort minLevel, ushort maxLevel, float chance)
  {
    // Don't register if it is forced and a different type
    if (ForceBiomeMode && biome != ForcedBiome) { return; }

    BiomeRegistry reg = new BiomeRegistry(biomeType, minLevel, maxLevel, chance);
    if (!BiomeTypes.ContainsKey(biome))
    {
      // Add new Key
      List<BiomeRegistry> regList = new List<BiomeRegistry>();
      regList.Add(reg);
      BiomeTypes.Add(biome, regList);
    }
    else
    {
      // Add to list
      BiomeTypes[biome].Add(reg);
    }
  }

  // Registers all objects relevant for the client sided terrain-creation
  private static void registerPrefab(Type enumType, EBiomes biome)
  {
    // Each enum member name is also the prefab name passed to LoadPrefabBiomesOverworld, and its
    // numeric value is the local prefab id.
    String[] names = System.Enum.GetNames(enumType);
    foreach (string colorName in names)
    {
      int val = Convert.ToInt32(System.Enum.Parse(enumType, colorName));
      // Values of BIOMES_MAX_PREFABS or more are skipped because they would run into the id block
      // of the next biome.
      if (enumType == null || val >= CGlobals.BIOMES_MAX_PREFABS)
      {
        UnityEngine.Debug.LogError("Prefab-IDs should never be more than " + 255 + ". Skipping this entry [ID #'" + val + "'] ...");
        continue;
      }

      // Example: biome index 2 with enum value 5 gives id 2 × BIOMES_MAX_PREFABS + 5.
      // getPrefabFromBiome and the other byte-id helpers build the same number.
      int prefabId = CGlobals.BIOMES_MAX_PREFABS * (int)biome + val;
      // An id already registered is kept, so the first registration of an id wins.
      if (Prefabs.ContainsKey(prefabId)) { 
        continue; 
      }

      GameObject prefab = BaseManager<SGDataManager>.Instance.LoadPrefabBiomesOverworld(biome, colorName);
      if (prefab == null)
      {
        UnityEngine.Debug.LogError("Could not load Tile-Prefab [" + biome.ToString() + "/" + colorName + "]");
        continue;
      }
      Prefabs.Add(prefabId, prefab);
      // Size and POI data are stored only when the prefab carries the matching component; the
      // getters return defaults otherwise.
      ObjectSizeMB os = prefab.GetComponent<ObjectSizeMB>();
      if (os != null) { PrefabSizes.Add(prefabId, os.ObjectSize); }
      POIInfoMB pi = prefab.GetComponent<POIInfoMB>();
      if (pi != null) { PrefabPOIs.Add(prefabId, pi.POIInfo); }
    }
  }

  #endregion

  /// <summary>
  /// Forces the ambient to the area the entity is currently in
  /// </summary>
  /// <returns>reference ambient area</returns>
  public static ICalledArea RefreshCurrentAmbient(WorldEntity entity)
  {
    // Returns null when there is no entity, the generator is inactive, or no biome is known for
    // the entity's position.
    if (entity == null || !IsActive) { return null; }

    // In Multiplayer a client receives this only for local player. So instead of getting a position
    // 	here we receive the biome directly from a ServerEvent
    WorldBiomeBase bb = (entity == EntityManager.getCurrentPlayer() ? getMainPlayerBiome() : getBiomeFromPosition(entity.Position));

    if (bb == null) { return null; }

    // Both interfaces start as the biome. For interior entities whose dungeon exists they are
    // switched to the dungeon, so music, day/night cycle and the returned area then follow the
    // dungeon.
    ILightingScene ais = bb;
    ICalledArea ica = bb;

    if (entity.IsInterior)
    {
      // Current biome player is inside
      DungeonGeneratorBase dungeon = BaseManager<DungeonManager>.Instance.getDungeon(entity.DungeonID);
      if (dungeon != null)
      {
        ais = dungeon;
        ica = dungeon;
        UnityEngine.Debug.LogWarning("Player changed to '" + bb.BiomeType + "'-dungeon at " + bb.BiomeCoord);
      }
      else
      {
        UnityEngine.Debug.LogError("Could not find dungeon '" + entity.DungeonID + "' at biome " + bb.BiomeCoord);
      }
    }
    else
    {
      UnityEngine.Debug.LogWarning("Player changed to '" + bb.BiomeType + "'-biome at " + bb.BiomeCoord);
    }

    if (IngameScreen.Instance != null)
    {
      // Music, cycle and camera changes are each applied only when their singleton exists.
      BaseManager<SGAudioManager>.Instance.PlayMusic(IngameScreen.Instance.AudioMusic, ais.AudioBGM);
    }

    if (DayNightCycle.Instance != null)
    {
      DayNightCycle.Instance.ChangeCycle(ais.DayNightCycle);
    }

    if (CameraSetup.Instance != null)
    {
      // Set FarPlane
      CameraSetup.Instance.setFarPlane(BaseManager<QualityManager>.Instance.getDistanceFactor(QualityManager.FOG_DISTANCE));
      CameraSetup.Instance.setShaftObjects(DayNightCycle.Instance.GetSunshaftGO(), DayNightCycle.Instance.GetMoonshaftGO());
    }

    return ica;
  }


  #region Prefab Management

  /// <summary>
  /// Looks up a prefab by biome and local byte id through the same combined id used at
  /// registration; returns null for ids never registered.
  /// </summary>
  public static GameObject getPrefabFromBiome(EBiomes biome, byte id)
  {
    return getPrefab((int)biome * CGlobals.BIOMES_MAX_PREFABS + id);
  }
  public static GameObject getPrefab(int prefabid)
  {
    GameObject go;
    if (Prefabs.TryGetValue(prefabid, out go))
    {
      return go;
    }
    return null;
  }

  public static GameObject spawnObjectForBiome(Vector3 position, float rotation, EBiomes biome, byte id)
  {
    return spawnObject(position, rotation, (int)biome * CGlobals.BIOMES_MAX_PREFABS + id);
  }

  // Returns the gameobject it is created and then set up
  public static GameObject spawnObject(Vector3 position, float rotation, int prefabid)
  {
    // Check whether object pool has it
    GameObject po;
    if (BaseManager<ObjectPoolingManager>.Instance.TryGetObject(prefabid, out po))
    {
      po.transform.position = position;
      po.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
      return po;
    }

    // Object pool could not provide.. go with the actual object
    po = getPrefab(prefabid);
    if (po == null) { return null; }
    GameObject go = UnityEngine.Object.Instantiate(po);
    go.transform.position = position;
    go.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
    return go;
  }

  public static ObjectSize getObjectSize(EBiomes biome, byte id)
  {
    return getObjectSize(biome, (int)biome * CGlobals.BIOMES_MAX_PREFABS + id);
  }
  /// <summary>
  /// The biome parameter is not used; the lookup uses only the combined prefab id. An unknown id
  /// gives a new ObjectSize(0, 0).
  /// </summary>
  public static ObjectSize getObjectSize(EBiomes biome, int prefabid)
  {
    ObjectSize size;
    if (PrefabSizes.TryGetValue(prefabid, out size))
    {
      return size;
    }
    // Default ObjectSize
    return new ObjectSize(0,0); // Default
  }


  public static POIInfo getPOIInfo(EBiomes biome, byte id)
  {
      return getPOIInfo(biome, (int)biome * CGlobals.BIOMES_MAX_PREFABS + id);
  }
  /// <summary>
  /// The biome parameter is not used; an id without POI data gives a new, default POIInfo.
  /// </summary>
  public static POIInfo getPOIInfo(EBiomes biome, int prefabid)
  {
      POIInfo info;
      if (PrefabPOIs.TryGetValue(prefabid, out info))
      {
          return info;
      }
      // Default POIInfo
      return new POIInfo();
  }

  // Currently only used by procedural dungeons
  public static void SetHugeObject(string id, GameObject go, List<WorldEntity> entities)
  {
    // The constructor's empty entity list is replaced by the given list, and the count starts at
    // one for the calling chunk. Dictionary.Add throws if the id is already stored.
    HugeObject ho = new HugeObject(go);
    ho.AttachedEntityList = entities;
    m_loadedHugeObjects.Add(id, ho);
  }

  // Returns true if the object is not loaded yet and has to be spawned
  public static bool TrySpawnHugeObject(string id)
  {
    // An object already loaded just gains one chunk reference and false tells the caller not to
    // spawn it again; true means the caller must build it and register it with SetHugeObject.
    HugeObject ho;
    if (m_loadedHugeObjects.TryGetValue(id, out ho))
    {
      ho.AddChunk();
      return false;
    }
    return true;
  }

  /// <summary>
  /// Drops one chunk reference; when none remain, every attached entity is destroyed, then the
  /// GameObject, and the id is removed so a later TrySpawnHugeObject returns true again. Unknown
  /// ids are ignored.
  /// </summary>
  public static void TryUnloadHugeObject(string id)
  {
    HugeObject ho;
    if (m_loadedHugeObjects.TryGetValue(id, out ho))
    {
      ho.RemChunk();
      if (!ho.IsShowing)
      {
        // Destroy HugeObject
        if (ho.AttachedEntityList != null)
        {
          foreach (WorldEntity we in ho.AttachedEntityList)
          {
            we.DestroyMe();
          }
        }

        if (ho.GO != null)
        {
          UnityEngine.Object.Destroy(ho.GO);
        }
        m_loadedHugeObjects.Remove(id);
        return;
      }
    }
    return;
  }
  #endregion


  #region Room-Types Management
  /// <summary>
  /// Caches room info per biome and room id under the key "Biome_id". On the first request the room
  /// prefab is loaded, its RoomInfo is taken from DungeonRoomInfoMB and linked back to the prefab.
  /// A missing prefab returns null without caching, so the next call tries to load again.
  /// </summary>
  public static DungeonRoomInfo getDungeonRoomInfo(EBiomes biomeType, string id)
  {
    string key = biomeType.ToString() + "_" + id;
    DungeonRoomInfo ri;
    if (!DungeonRoomInfo.TryGetValue(key, out ri))
    {
      GameObject prefab_ROOM = BaseManager<SGDataManager>.Instance.LoadPrefabBiomesDungeon(biomeType, SGDataManager.EBiomeDungeonSubtype.Rooms, id);
      if (prefab_ROOM == null) { UnityEngine.Debug.Log("Tried to load '" + biomeType + "-" + id + "'"); return null; }

      ri = prefab_ROOM.GetComponent<DungeonRoomInfoMB>().RoomInfo;
      ri.RoomPrefab = prefab_ROOM;
      DungeonRoomInfo.Add(key, ri);    
    }
    return ri;
  }
  #endregion


  #region World Data Management

  /// <summary>
  /// True only for biomes held in memory; saved but unloaded biomes count as not loaded.
  /// </summary>
  private static bool isBiomeLoadedAt(short x, short y)
  {
    return WorldBiomes.ContainsKey(getBiomeKey(x, y));
  }


  public static bool hasBiomeAt(Index2D index) { return hasBiomeAt((short)index.X, (short)index.Y); }
  /// <summary>
  /// True when the biome is in memory or has save data; it never loads or creates a biome, which
  /// lets calcEntrancesForBiome test neighbours without generating them.
  /// </summary>
  public static bool hasBiomeAt(short x, short y)
  {
    string biomeKey = getBiomeKey(x, y);
    if (WorldBiomes.ContainsKey(biomeKey))
    {
      return true;
    }
    string location = getBiomeSaveLocation(x, y);
    return BaseManager<SGDataManager>.Instance.HasSavegameData(location);
  }

  /// <summary>
  /// Turns a region id back into biome coordinates and fetches that biome, with all getBiomeAt
  /// rules applied.
  /// </summary>
  public static WorldBiomeBase getBiomeFromRegionID(int regionID)
  {
    int x, y;
    retrieveCoordFromRegionID(regionID, out x, out y);
    return getBiomeAt((short)x, (short)y);
  }

  public static WorldBiomeBase getBiomeAt(Index2D pos) { return getBiomeAt((short)pos.X, (short)pos.Y); }
  /// <summary>
  /// Returns null while inactive and always on clients, because only the server branch fills wb. On
  /// the server the order is cache, then save file, then new generation.
  /// </summary>
  public static WorldBiomeBase getBiomeAt(short x, short y)
  {
    if (!IsActive)
    {
      return null;
    }

    string biomeKey = getBiomeKey(x, y);
    WorldBiomeBase wb = null;

    if (GameVars.Session.IsServerOrSingleplayer)
    {
      // In case of a real multiplayer server it should only get the client's own biome
      // Otherwise there would be performance issues

      if (!WorldBiomes.TryGetValue(biomeKey, out wb))
      {
        // was not loaded before
        // try to load
        if (!ForceBiomeMode) { wb = loadBiome(x, y); }
        if (wb == null)
        {
          // did not exist before, create it                
          wb = createBiome(x, y);
        }
        // Save to list
        if (wb != null && !WorldBiomes.ContainsKey(biomeKey))
        {
          WorldBiomes.Add(biomeKey, wb);
        }
      }
    }
    return wb;
  }

  // Saves all changed biomes into the file
  // Should happen in conjunction with chunk changes
  public static void SaveChangedBiomes()
  {
    // Only dirty biomes are written, and each is marked saved so the next call skips it until it
    // changes again.
    foreach (WorldBiomeBase biome in WorldBiomes.Values)
    {
      if (biome.IsDirty)
      {
        saveBiome(biome);
        biome.markAsSaved();
      }
    }
  }

  /// <summary>
  /// The save record is the biome's type name followed by the biome's own serialised data;
  /// loadBiome and BiomeAsyncHandler read the name first to pick the class. The write goes through
  /// the async saver to the file named by coordinates.
  /// </summary>
  private static void saveBiome(WorldBiomeBase biome)
  {
    MemoryStream ms = new MemoryStream();
    CUtils.WriteToStream(ms, biome.GetType().ToString());
    biome.Serialize(ms);
    string path = getBiomeSaveLocation((short)biome.BiomeCoord.X, (short)biome.BiomeCoord.Y);
    BaseManager<SGDataManager>.Instance.SaveSavegameDataAsync(path, true, Uniblocks.Engine.WorldSeed, ms);
  }

  /// <summary>
  /// Returns null for missing or empty data and for a type name that no longer resolves, in both
  /// cases letting getBiomeAt generate the biome. The class needs a constructor that takes the
  /// stream positioned after the type name.
  /// </summary>
  private static WorldBiomeBase loadBiome(short bx, short by)
  {
    // Try load existing biome
    string location = getBiomeSaveLocation(bx, by);
    MemoryStream data = BaseManager<SGDataManager>.Instance.LoadSavegameData(location, Uniblocks.Engine.WorldSeed);

    if (data == null || data.Length == 0) { return null; }

    // Get Class
    System.Type biomeType = System.Type.GetType(CUtils.ReadFromStreamString(data));
    // A saved biome whose type can no longer be resolved is generated afresh by the caller.
    if (biomeType == null) { return null; }
    WorldBiomeBase wb = (WorldBiomeBase)Activator.CreateInstance(biomeType, data);
    return wb;
  }


  /// <summary>
  /// Picks the biome type and level for the coordinates, builds it with the four-argument overload
  /// and saves it straight away, so hasBiomeAt reports it from then on even if it is never cached.
  /// Returns null when no generator serves that type and level.
  /// </summary>
  private static WorldBiomeBase createBiome(short bx, short by)
  {
    EBiomes biome = getBiomeTypeAt(bx, by);
    ushort biomelevel = getBiomeLevel(bx, by);

    WorldBiomeBase wb = createBiome(bx, by, biome, biomelevel);
    if (wb == null)
    {
      UnityEngine.Debug.LogError("No world gen available for '" +biome+"' it level '"+biomelevel+"'");
      return null;
    }
    saveBiome(wb);
    return wb;
  }


  /// <summary>
  /// Keeps a biome while any player is in its region or its biome distance from a player is within
  /// the unload distance. The first unneeded biome is saved if dirty and removed.
  /// </summary>
  public static void cleanUpBiomeList()
  {
    // Check which biomes are no longer necessary
    foreach (var elem in WorldBiomes)
    {
      Index2D biomeCoord = elem.Value.BiomeCoord;

      bool currentBiomeNeeded = false;
      foreach (var playa in BaseManager<EntityManager>.Instance.getAllPlayer())
      {
        // Only care about server-side Players
        if (elem.Value.RegionID == playa.RegionID) { currentBiomeNeeded = true; break; }

        Index2D playerCurrentBiome = new Index2D((int)TransformWorldCoordToBiomeID(playa.Position.x), (int)TransformWorldCoordToBiomeID(playa.Position.z));

        int dist = Index2D.DistanceSqr(biomeCoord, playerCurrentBiome);
        float biomeDistance = BaseManager<QualityManager>.Instance.getBiomeUnloadDistance(true);
        if (dist <= biomeDistance)
        {
          currentBiomeNeeded = true; break;
        }
      }

      // Unload biome
      if (!currentBiomeNeeded)
      {
        // Save changed biome
        if (elem.Value.IsDirty)
        {
          saveBiome(elem.Value);
        }

        // Remove from loaded data
        WorldBiomes.Remove(elem.Key);
        // Stopping after one removal is required: removing from the Dictionary during the foreach
        // would make the enumerator throw on its next step. So each Update run unloads at most one
        // biome.
        break;
      }
    }
  }


	/// <summary>
	/// Preloads neighbour biomes around each outdoor player; players inside dungeons are skipped.
	/// Nothing happens when there is no current player.
	/// </summary>
	public static void LoadBiomesAroundPlayersAsync()
	{
		if (EntityManager.getCurrentPlayer() == null)
		{
			return;
		}
		foreach(var playa in BaseManager<EntityManager>.Instance.getAllPlayer()){
			if(!playa.IsInterior)
				loadBiomeAroundPlayerAsync(playa);
		}
	}

	/// <summary>
	/// Collects the up to eight missing neighbours of the player's biome, the four edge neighbours
	/// first and then the four diagonals, so edge neighbours are scheduled first. The player's own
	/// biome is not included. Each one is loaded by a timed call after 1.0 second.
	/// </summary>
	private static void loadBiomeAroundPlayerAsync(Player p)
	{
		// Check in square around player position which biomes have not been loaded yet
		List<Index2D> biomesToLoad = new List<Index2D>();
    int playerBiomePosX = TransformWorldCoordToBiomeID(p.Position.x);
    int playerBiomePosY = TransformWorldCoordToBiomeID(p.Position.z);
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				// Skip if j==0 && i == 0 or one of them is != 0 (only cross)
				if (j == 0 && i == 0) { continue; }
        if (j != 0 && i != 0) { continue; }

				Index2D pos = new Index2D(playerBiomePosX + j, playerBiomePosY + i);
				if (!biomesToLoad.Contains(pos) && !isBiomeLoadedAt((short)pos.X, (short)pos.Y))
				{
					biomesToLoad.Add(pos);
				}
			}
		}

    // diagonals
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				// Skip if one of them is 0 (only diagonals)
				if (j == 0 || i == 0) { continue; }

				Index2D pos = new Index2D(playerBiomePosX + j, playerBiomePosY + i);
				if (!biomesToLoad.Contains(pos) && !isBiomeLoadedAt((short)pos.X, (short)pos.Y))
				{
					biomesToLoad.Add(pos);
				}
			}
		}
		foreach (Index2D ind in biomesToLoad)
		{
			// Call asynchronous biome creation
			BaseManager<SGTimeManager>.Instance.addTimedCall(() => 
      {
        loadBiomeAsync((short)ind.X, (short)ind.Y); 
      }, 1.0f, true);
		}
	}
	
	/// <summary>
	/// Skips biomes already cached. If LoadSavegameDataAsync returns false the biome is created and
	/// saved synchronously, but it is not added to WorldBiomes here; a later getBiomeAt reads it
	/// from disk.
	/// </summary>
	private static void loadBiomeAsync(short x, short y)
	{
		// Try load existing biome

		string biomeKey = getBiomeKey(x, y);
		if (WorldBiomes.ContainsKey(biomeKey))
		{
			return;
		}

		string location = getBiomeSaveLocation(x, y);
		
		bool asynchartLoad =
		BaseManager<SGDataManager>.Instance.LoadSavegameDataAsync(location, Uniblocks.Engine.WorldSeed, BiomeAsyncHandler, new short[] { x, y });

		if (!asynchartLoad){
			createBiome(x, y);
			return;
		}
	}

	/// <summary>
	/// Callback for LoadSavegameDataAsync; additionalData is the short[] {x, y} passed in
	/// loadBiomeAsync. Empty data does nothing. A type name that does not resolve leads to a new,
	/// saved biome that is not cached here. A loaded biome is added unless getBiomeAt cached the
	/// key in the meantime.
	/// </summary>
	private static void BiomeAsyncHandler(string relPath, MemoryStream resultData, object additionalData, bool first)
  {
    if (resultData == null || resultData.Length == 0) { return; }

		short[] data = (short[])additionalData;
		// Get Class
		System.Type biomeType = System.Type.GetType(CUtils.ReadFromStreamString(resultData));
		if (biomeType == null)
		{
			// Error: No Biome-Type class set up.. although biome is saved
			createBiome(data[0], data[1]);
			return;
		}
		WorldBiomeBase wb = (WorldBiomeBase)Activator.CreateInstance(biomeType, resultData);
		string biomeKey = getBiomeKey(data[0], data[1]);
		if (wb != null && !WorldBiomes.ContainsKey(biomeKey))
		{
			WorldBiomes.Add(biomeKey, wb);
		}
  }


  #region World Data Generation Management
  /// <summary>
  /// Files are named "x_y.biome" under the world path, for example "-2_5.biome" for (-2, 5).
  /// </summary>
  private static string getBiomeSaveLocation(short x, short y)
  {
    return Uniblocks.Engine.WorldPath + x + "_" + y + ".biome";
  }

  /// <summary>
  /// Forced mode returns ForcedBiome, and the origin (0, 0) is always Middleages. Elsewhere every
  /// biome type with at least one generator covering the level is a candidate; with none the result
  /// falls back to Middleages after logging, with one it is taken directly.
  /// </summary>
  public static EBiomes getBiomeTypeAt(short x, short y)
  {
    if (ForceBiomeMode) { return ForcedBiome; }

    if (x == 0 && y == 0)
    {
      return EBiomes.Middleages;
    }
    // Array-Count parts
    ushort biomelevel = getBiomeLevel(x, y);
    List<EBiomes> possibleBiomes = new List<EBiomes>();
    foreach (var biome in BiomeTypes)
    {
      foreach (var biomeReg in biome.Value)
      {
        if (biomeReg.MinLevel <= biomelevel && biomelevel <= biomeReg.MaxLevel
          && !possibleBiomes.Contains(biome.Key))
        {
          possibleBiomes.Add(biome.Key);
        }
      }
    }
    if (possibleBiomes.Count == 0)
    {
      UnityEngine.Debug.LogError("Couldn't find any biome generator for level " + biomelevel + " at (" + x + ", " + y + ")");
      return EBiomes.Middleages;
    }
    else if (possibleBiomes.Count == 1)
    {
      return possibleBiomes[0];
    }


    // The random generator is seeded from WorldSeed and the coordinates, so the same world always
    // picks the same type at a spot. NextDouble is below 1, so the index stays in range; with
    // three candidates 0.7 × 3 = 2.1 gives index 2.
    System.Random rnd = CUtils.getSystemRandom(WorldSeed, 11, x, 6, y);
    int choice = (int)(rnd.NextDouble() * possibleBiomes.Count);
    return possibleBiomes[choice];
  }

  /// <summary>
  /// The level grows with the Manhattan distance from the origin. Example: (2, -3) has distance 5,
  /// giving 1 + 5 × BIOME_DISTANCE_LEVEL_FACTOR, cut to a whole number by the ushort cast. The
  /// origin is always level 1.
  /// </summary>
  public static ushort getBiomeLevel(short x, short y)
  {
    return (ushort)(1 + getDistance(x, y) * CGlobals.BIOME_DISTANCE_LEVEL_FACTOR);
  }

  private static float getDistance(short x, short y)
  {
    return Mathf.Abs(x) + Mathf.Abs(y);
  }

  /// <summary>
  /// Returns null when the biome type has no registered generators. Otherwise it makes a weighted
  /// random choice among generators whose level range covers biomelevel and creates the chosen
  /// class through its (x, y, level, entrances) constructor.
  /// </summary>
  private static WorldBiomeBase createBiome(short bx, short by, EBiomes biome, ushort biomelevel)
  {
    if (!BiomeTypes.ContainsKey(biome))
    {
      return null;
    }

    // Prepare the chance list
    float allChances = 0;
    List<BiomeRegistry> chanceList = new List<BiomeRegistry>();
    foreach (var biomegen in BiomeTypes[biome])
    {
      if (biomegen.MinLevel <= biomelevel && biomelevel <= biomegen.MaxLevel)
      {
        chanceList.Add(biomegen);
        allChances += biomegen.Chance;
      }
    }

    // returns a number from [0..allChances] range
    System.Random rnd = CUtils.getSystemRandom(WorldSeed, bx, by);
    // Example: weights 2, 1 and 1 give allChances 4. A choice of 2.5 is above 2, so 0.5 remains;
    // 0.5 is not above 1, so the second generator wins. A choice equal to a weight selects that
    // entry.
    float choice = (float)(rnd.NextDouble() * allChances);

    // Search for the chosen biome
    BiomeRegistry chosenBiome = null;
    foreach (BiomeRegistry br in chanceList)
    {
      if (choice > br.Chance)
      {
        choice -= br.Chance;
        continue;
      }
      else
      {
        chosenBiome = br;
        break;
      }
    }
    // chosenBiome stays null when no generator covers the level: allChances is then 0 and the loop
    // has nothing to visit.
    if (chosenBiome == null) { UnityEngine.Debug.LogError("Couldn't find any possible BiomeRegistry. This should not happen :("); return null; }

    // The same seeded generator continues into the entrance calculation, so the entrance layout
    // also depends only on seed and coordinates.
    bool[] entrances = calcEntrancesForBiome(rnd, bx, by);
    WorldBiomeBase wb = (WorldBiomeBase)Activator.CreateInstance(chosenBiome.ClassType, bx, by, biomelevel, entrances);
    return wb;
  }

  /// <summary>
  /// Fills entrances in north, east, south, west order. A side with an existing neighbour copies
  /// that neighbour's facing entrance, open or closed, so both sides of a border agree, and counts
  /// as decided. Open sides are then added among the free sides until the target count is reached.
  /// </summary>
  private static bool[] calcEntrancesForBiome(System.Random rnd, short bx, short by)
  {
    // entrances [north,east,south,west]
    bool[] entrances = new bool[4];
    // Collect all entrances without correct entrances from another biome
    List<int> entrancesWithoutPredecessor = new List<int>();

    Index2D biomeIndex = new Index2D(bx, by);
    int entranceAmount = 0;

    // Looking for neighbor biomes that are already existing

    // Collect all possible entrances of present neighbored biomes that lead into this one
    if (hasBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.North)))
    {
      // Checking hasBiomeAt first means a neighbour is only loaded, never generated, so creating
      // one biome does not spread into creating others.
      entrances[0] = getBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.North)).EntranceSouth;
      entranceAmount++;
    }
    else
    {
      entrancesWithoutPredecessor.Add(0);
    }
    if (hasBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.East)))
    {
      entrances[1] = getBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.East)).EntranceWest;
      entranceAmount++;
    }
    else
    {
      entrancesWithoutPredecessor.Add(1);
    }
    if (hasBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.South)))
    {
      entrances[2] = getBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.South)).EntranceNorth;
      entranceAmount++;
    }
    else
    {
      entrancesWithoutPredecessor.Add(2);
    }
    if (hasBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.West)))
    {
      entrances[3] = getBiomeAt(biomeIndex.GetAdjacentIndex(EDirection.West)).EntranceEast;
      entranceAmount++;
    }
    else
    {
      entrancesWithoutPredecessor.Add(3);
    }

    float distance = getDistance(bx, by);

    int desiredAmountOfEntrances = 2;
    if (distance == 0)
    {
      desiredAmountOfEntrances = 4;
    }
    else
    {
      // rnd.Next(2) yields 0 or 1, so biomes away from the origin aim for 3 or 4 entrances; the
      // origin aims for all 4.
      desiredAmountOfEntrances = 3 + rnd.Next(2);
    }

    // Example: north and east neighbours exist, north's EntranceSouth open and east's EntranceWest
    // closed, so the count is 2. With a target of 3, the shuffle decides whether south or west
    // opens. Decided sides are counted even when closed, so a biome may end with fewer open sides
    // than the target.
    CUtils.Shuffle<int>(entrancesWithoutPredecessor, rnd);
    while (entranceAmount < desiredAmountOfEntrances && entrancesWithoutPredecessor.Count > 0)
    {
      entrances[entrancesWithoutPredecessor[0]] = true;
      entrancesWithoutPredecessor.RemoveAt(0);
      entranceAmount++;
    }
    return entrances;
  }

  #endregion


  #endregion
  
  #region Entity Handling
  // Used to set the height of a gameobject depending on the local biome
  public static float getBiomeEntityHeight(Vector3 position)
  {
    // Positions below -900 on y are treated as interior, the same rule the overload below expects.
    bool IsInterior = (position.y < -900f);
    return getBiomeEntityHeight(position, IsInterior);
  }

  // Used to set the height of a gameobject depending on the local biome
  public static float getBiomeEntityHeight(Vector3 position, bool IsInterior)
  {
    // Dungeon?
    if (!IsInterior) { return getBiomeEntityHeight(new Vector2(position.x, position.z)); }
    else { return 1000f * Mathf.Floor(position.y / 1000f); }
  }

  /// <summary>
  /// Looks up the biome for the xz position and samples its terrain; without a biome, as on
  /// clients, the height is 0.
  /// </summary>
  public static float getBiomeEntityHeight(Vector2 position_xz)
  {
    WorldBiomeBase biome = getBiomeFromPosition(position_xz);
    return getBiomeEntityHeight(biome, position_xz);
  }

  public static float getBiomeEntityHeight(WorldBiomeBase biome, Vector2 position_xz)
  {
    if (biome == null) { return 0.0f; }

    // The noise value is cut to a whole number and placed on the middle of that block: a value of
    // 3.7 gives 3.5 × BIOMES_CHUNK_BLOCK_SIZE.
    return CGlobals.BIOMES_CHUNK_BLOCK_SIZE * ((int)biome.getPerlinAt(position_xz.x, position_xz.y) + 0.5f);
  }
  #endregion

  #region Biome Position Handling



  // Gets the biome of the player, if available it tries to load it, if not it tries to create it
  public static WorldBiomeBase getMainPlayerBiome()
  {
    // On server and singleplayer the biome comes from the player's position through getBiomeAt,
    // which may load or create it; on clients it is whatever setMainPlayerBiome stored last,
    // possibly null.
    Player p = EntityManager.getCurrentPlayer();
    if (GameVars.Session.IsServerOrSingleplayer)
    {
      return getBiomeAt(TransformWorldCoordToBiomeID(p.Position.x), TransformWorldCoordToBiomeID(p.Position.z));
    }

    // Non-hosting clients only know their own biome
    return m_multiplayerLocalBiome;
  }
  /// <summary>
  /// Used on clients to store the biome sent by the server for the local player.
  /// </summary>
  public static void setMainPlayerBiome(WorldBiomeBase wbb)
  {
    m_multiplayerLocalBiome = wbb;
  }

  public static WorldBiomeBase getBiomeFromPosition(Vector2 position_xz)
  {
    return getBiomeAt(TransformWorldCoordToBiomeID(position_xz.x), TransformWorldCoordToBiomeID(position_xz.y));
  }
  public static WorldBiomeBase getBiomeFromPosition(Vector3 position)
  {
    return getBiomeAt(TransformWorldCoordToBiomeID(position.x), TransformWorldCoordToBiomeID(position.z));
  }

  /// <summary>
  /// Turns a chunk index into biome coordinates by adding 0.5 to x and z and dividing by 32 before
  /// rounding to short.
  /// </summary>
  public static WorldBiomeBase getBiomeFromChunkIndex(Index position)
  {
    return getBiomeAt(CUtils.MathRoundToShort((position.x + 0.5f) / 32f), CUtils.MathRoundToShort((position.z + 0.5f) / 32f));
  }

  // Returns the biome position for world coordinate
  public static Vector2 getBiomePositionFromWorldPosition(Vector3 position)
  {
    return new Vector2(TransformWorldCoordToBiomeID(position.x), TransformWorldCoordToBiomeID(position.z));
  }


  /// <summary>
  /// Both overloads map the position to biome coordinates first, so every position in one biome
  /// shares one region id.
  /// </summary>
  public static int getRegionID(Vector3 position)
  {
    return calcRegionID(TransformWorldCoordToBiomeID(position.x), TransformWorldCoordToBiomeID(position.z));
  }
  public static int getRegionID(Vector2 position)
  {
    return calcRegionID(TransformWorldCoordToBiomeID(position.x), TransformWorldCoordToBiomeID(position.y));
  }
  public static int calcRegionID(int x, int y)
  {
    // The region id packs the biome coordinates as y * 65535 + x. Example: (3, 2) gives 131073,
    // and retrieveCoordFromRegionID turns that back into (3, 2).
    return (y * 65535) + x;
  }
  /// <summary>
  /// The round trip holds while |x| stays below 32767.5, half of 65535, so that rounding the
  /// quotient returns y unchanged.
  /// </summary>
  public static void retrieveCoordFromRegionID(int regionID, out int x, out int y)
  {
    // The nearest row, so that negative coordinates come back too: -65534 is (1, -1).
    y = (int)System.Math.Round(regionID / 65535.0);
    x = regionID - y * 65535;
  }

  #endregion

  #region World Variables management
  /// <summary>
  /// The indexer adds a new name or overwrites an existing one; the dictionary must already exist,
  /// which LoadWorldVars ensures.
  /// </summary>
  public static void setWorldVar(string name, bool value)
  {
    m_worldBoolVars[name] = value;
  }
  /// <summary>
  /// Returns false and leaves value at false when the name is unknown.
  /// </summary>
  public static bool getWorldVarBool(string name, out bool value)
  {
    if (!m_worldBoolVars.TryGetValue(name, out value)) { return false; }
    return true;
  }
  public static bool hasWorldVarBool(string name) { return m_worldBoolVars.ContainsKey(name); }

  public static void setWorldVar(string name, int value)
  {
    m_worldIntVars[name] = value;
  }
  /// <summary>
  /// Returns false with value 0 when the name is unknown.
  /// </summary>
  public static bool getWorldVarInt(string name, out int value)
  {
    if (!m_worldIntVars.TryGetValue(name, out value)) { return false; }
    return true;
  }
  public static bool hasWorldVarInt(string name) { return m_worldIntVars.ContainsKey(name); }

  public static void setWorldVar(string name, float value)
  {
    m_worldFloatVars[name] = value;
  }
  /// <summary>
  /// Returns false with value 0 when the name is unknown.
  /// </summary>
  public static bool getWorldVarFloat(string name, out float value)
  {
    if (!m_worldFloatVars.TryGetValue(name, out value)) { return false; }
    return true;
  }
  public static bool hasWorldVarFloat(string name) { return m_worldFloatVars.ContainsKey(name); }

  /// <summary>
  /// Writes a version byte of 1, world time, world seconds, then the bool, int and float variables,
  /// each as a count followed by name and value pairs. LoadWorldVars must read in exactly this
  /// order.
  /// </summary>
  public static void SaveWorldVars()
  {
    MemoryStream ms = new MemoryStream();
    byte version = 1;
    CUtils.WriteToStream(ms, version);
    CUtils.WriteToStream(ms, m_worldTime);
    CUtils.WriteToStream(ms, m_worldSeconds);

    CUtils.WriteToStream(ms, m_worldBoolVars.Count);
    foreach (var elem in m_worldBoolVars)
    {
      CUtils.WriteToStream(ms, elem.Key);
      CUtils.WriteToStream(ms, elem.Value);
    }
    CUtils.WriteToStream(ms, m_worldIntVars.Count);
    foreach (var elem in m_worldIntVars)
    {
      CUtils.WriteToStream(ms, elem.Key);
      CUtils.WriteToStream(ms, elem.Value);
    }
    CUtils.WriteToStream(ms, m_worldFloatVars.Count);
    foreach (var elem in m_worldFloatVars)
    {
      CUtils.WriteToStream(ms, elem.Key);
      CUtils.WriteToStream(ms, elem.Value);
    }

    BaseManager<SGDataManager>.Instance.SaveSavegameDataAsync(Uniblocks.Engine.WorldPath + "world.data", true, Uniblocks.Engine.WorldSeed, ms);
  }

  // Assigns proper values
  public static void LoadWorldVars()
  {
    m_worldBoolVars = new Dictionary<string, bool>();
    m_worldIntVars = new Dictionary<string, int>();
    m_worldFloatVars = new Dictionary<string, float>();
    MemoryStream ms = BaseManager<SGDataManager>.Instance.LoadSavegameData(Uniblocks.Engine.WorldPath + "world.data", Uniblocks.Engine.WorldSeed);

    if (ms == null || ms.Length == 0) { return; }

    byte version = CUtils.ReadFromStreamByte(ms);
    if (version >= 0)
    {
      m_worldTime = CUtils.ReadFromStreamFloat(ms);
      // Version 0 data has no seconds field, so seconds reset to 0 and the variable counts follow
      // directly after world time.
      if (version >= 1)
      {
        m_worldSeconds = CUtils.ReadFromStreamFloat(ms);
      }
      else
      {
        m_worldSeconds = 0f;
      }
      int count = CUtils.ReadFromStreamInt(ms);
      for (int i = 0; i < count; i++)
      {
        m_worldBoolVars.Add(CUtils.ReadFromStreamString(ms), CUtils.ReadFromStreamBool(ms));
      }
      count = CUtils.ReadFromStreamInt(ms);
      for (int i = 0; i < count; i++)
      {
        m_worldIntVars.Add(CUtils.ReadFromStreamString(ms), CUtils.ReadFromStreamInt(ms));
      }
      count = CUtils.ReadFromStreamInt(ms);
      for (int i = 0; i < count; i++)
      {
        m_worldFloatVars.Add(CUtils.ReadFromStreamString(ms), CUtils.ReadFromStreamFloat(ms));
      }
    }
    else
    {
      throw new Exception("Illegal version");
    }
  }

  #endregion


  #region Utility

  /// <summary>
  /// Builds the WorldBiomes key as "x_y", for example "-2_5" for (-2, 5), so each coordinate pair
  /// maps to one key.
  /// </summary>
  public static String getBiomeKey(short x, short y)
  {
    return x + "_" + y;
  }

  // Transform World Position round up
  public static short TransformWorldCoordToBiomeID(float value)
  {
    // Should never happen that it throws an exception
    return CUtils.MathRoundToShort(value / BiomeSideSize);
  }


  // Calculates for a given world position if the gradient to the right and left/front and back is too high

  public static bool checkNullGradient(Vector3 objPosition)
  {
    return checkNullGradient(getBiomeFromPosition(objPosition), objPosition, 1, 1);
  }

  public static bool checkNullGradient(Vector3 objPosition, int diffX, int diffZ)
  {
    return checkNullGradient(getBiomeFromPosition(objPosition), objPosition, diffX, diffZ);
  }

  public static bool checkNullGradient(WorldBiomeBase biome, Vector3 objPosition)
  {
    return checkNullGradient(biome, objPosition, 1, 1);
  }

  /// <summary>
  /// Returns true when no axis has a positive offset. Along each axis with a positive offset, it
  /// compares heights sampled at ±offset × 0.375 around the position and fails on any difference.
  /// Example: diffX = 2 samples x - 0.75 and x + 0.75.
  /// </summary>
  public static bool checkNullGradient(WorldBiomeBase biome, Vector3 objPosition, int diffX, int diffZ)
  {
    if (diffX <= 0 && diffZ <= 0) { return true; }

    float heightDiffFactor = 0.375f;
    // The Vector3 built from (x, z) converts implicitly to a Vector2 that keeps its first two
    // parts, so the Vector2 overload gets x and world z.
    if (diffX > 0 && !isSameHeight(getBiomeEntityHeight(biome, new Vector3(objPosition.x - diffX * heightDiffFactor, objPosition.z)),
         getBiomeEntityHeight(biome, new Vector3(objPosition.x + diffX * heightDiffFactor, objPosition.z))))
    {
      // Height not good
      return false;
    }

    if (diffZ > 0 && !isSameHeight(getBiomeEntityHeight(biome, new Vector3(objPosition.x, objPosition.z - diffZ * heightDiffFactor)),
         getBiomeEntityHeight(biome, new Vector3(objPosition.x, objPosition.z + diffZ * heightDiffFactor))))
    {
      // Height not good
      return false;
    }
    return true;
  }

  /// <summary>
  /// Exact comparison works here because the sampled heights are cut to whole noise steps, so
  /// nearby points on one step give equal values.
  /// </summary>
  private static bool isSameHeight(float a, float b)
  {
    return a == b;
  }

  #endregion
}
