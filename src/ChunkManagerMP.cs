/*
 * Keeps the registry of loaded voxel chunks and decides, from the positions of registered
 * non-interior world entities, which chunks to spawn, which to flag for removal and when to
 * rebuild their meshes. Update polls entity chunk positions on a timer; when they change it raises
 * a flag that a background task reads to build an ordered list of chunk indices. Once that task
 * clears the flag, Update hands the list to the SpawnMissingChunks coroutine, which instantiates
 * chunks and their six neighbours and queues them. A second loop takes queued chunks whose voxels
 * are done and rebuilds their meshes, and both share a per-frame stopwatch that makes them yield
 * once the budget derived from TargetFPS is spent. A separate table records chunks requested from
 * the server and flags them for removal once the request times out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Uniblocks;
using CielaSpike;


public class ChunkManagerMP : MonoBehaviour {

    [HideInInspector]
    public static ChunkManagerMP Instance;
    public GameObject PrefabChunk;
    /// <summary>
    /// When true, every spawn origin gets the full spawn distance in updateChunkListForPlayer, not
    /// only the current player; Start sets it in batch mode, and volatile lets the background list
    /// task see the change.
    /// </summary>
    public static volatile bool ForceFullDistance = false;

    /// <summary>
    /// Index of the current player in the array last returned by getPlayerCoords, or -1 when that
    /// player is absent or inside an interior; read by the background list task.
    /// </summary>
    private static volatile int currentPlayerID = -1;
    /// <summary>
    /// Starts true, so neither task nor the spawn coroutine starts until something sets
    /// StopSpawning to false.
    /// </summary>
    private static volatile bool m_stopSpawning = true;

    /// <summary>
    /// Per-frame counters that Update resets to zero at its end.
    /// </summary>
    public static int GenerationsThisFrame = 0;
    public static int DestroysThisFrame = 0;
    public static int SavesThisFrame = 0;

    /// <summary>
    /// Loaded chunks keyed by Index.ToString(); RegisterChunk keeps the first chunk for a key and
    /// ignores later duplicates.
    /// </summary>
    public static Dictionary<string, Chunk> ListChunks;
    /// <summary>
    /// Every access shown here locks the list itself, since IsWorking, AddChunkToUpdateQueue,
    /// SpawnMissingChunks and the queue loop all touch it.
    /// </summary>
    private static List<Chunk> m_listChunkUpdates; //Local list with chunks which need updates, we process it async

    /// <summary>
    /// Indices the SpawnMissingChunks coroutine walks; Update replaces it with m_newChunkList and
    /// the coroutine clears it once fully processed.
    /// </summary>
    private List<Index> m_spawnChunkList;
    private Task m_playerUpdateTask = null;
    /// <summary>
    /// Set by Update when spawn origins change and cleared by the background list task after it has
    /// filled m_newChunkList; Update takes a new list and runs the refresh timer only while this is
    /// false.
    /// </summary>
    private volatile bool m_playerUpdateTaskNew = false;
    private Task m_chunkUpdateTask = null;

    private Coroutine m_spawnMissingChunkRoutine = null;

    /// <summary>
    /// Seconds left until Update re-reads entity positions; counts down only while no list build is
    /// pending.
    /// </summary>
    private float m_playerUpdateTime;

    /// <summary>
    /// Restarted at the end of every Update, so hasWorkedTooLong measures time spent since then.
    /// </summary>
    private Stopwatch m_WorkTimer;
    private static int m_TargetFPS = 0;
    /// <summary>
    /// Frame work budget in seconds, 1 / TargetFPS; for example 60 FPS gives about 0.0167 s.
    /// </summary>
    private static float m_targetWorkTime;

    /// <summary>
    /// True while any chunk is still waiting for a mesh rebuild.
    /// </summary>
    public static bool IsWorking
    {
        get
        {
            lock (m_listChunkUpdates) { return m_listChunkUpdates.Count > 0; }
        }
    }
    public static bool StopSpawning { get { return m_stopSpawning; }
        set
        {
            m_stopSpawning = value;
            Debug.Log("StopSpawning = " + value);
        }
    }
    public static bool StopWhenReachingMaxTime { get; set; }

    /// <summary>
    /// While the field is still 0, the first read loads the stored setting or the engine default;
    /// setting it recomputes the work budget and persists the value to PlayerPrefs.
    /// </summary>
    public static int TargetFPS
    {
        get
        {
            if (m_TargetFPS == 0)
            {
                m_TargetFPS = PlayerPrefs.GetInt("TargetFPS", CGlobals.VOXELENGINE_TARGET_FPS);
                m_targetWorkTime = 1.0f / m_TargetFPS;
            }
            return m_TargetFPS;
        }
        set
        {
            m_TargetFPS = value;
            m_targetWorkTime = 1.0f / value;
            PlayerPrefs.SetInt("TargetFPS", value);
        }
    }

    /// <summary>
    /// With StopWhenReachingMaxTime, which Awake sets true, the budget is one target frame;
    /// otherwise it is a fixed 0.2 s.
    /// </summary>
    private static float TargetWorkTime
    {
        get
        {
            return StopWhenReachingMaxTime ? ChunkManagerMP.m_targetWorkTime : 0.2f;
        }
    }

    private static List<WorldEntity> m_listEntities;
    /// <summary>
    /// Registered entities act as spawn origins and keep nearby chunks from being flagged for
    /// removal; an entity already listed is not added again.
    /// </summary>
    public static void addPlayer(WorldEntity p)
    {
        if (!m_listEntities.Contains(p))
            m_listEntities.Add(p);
    }

    public static void remPlayer(WorldEntity p)
    {
        m_listEntities.Remove(p);
    }

    /// <summary>
    /// Builds the spawn-origin array from non-interior entities and recomputes currentPlayerID as
    /// the current player's position in it. Example: entities [A interior, B, C current] give [B,
    /// C] with currentPlayerID 1.
    /// </summary>
    public static Index[] getPlayerCoords()
    {
        currentPlayerID = -1;
        List<Index> a = new List<Index>();
        foreach (WorldEntity we in m_listEntities)
        {
            if (we.IsInterior)
                continue;

            if (we == EntityManager.getCurrentPlayer())
                currentPlayerID = a.Count;

            a.Add(we.ChunkPosition);
        }
        return a.ToArray();
    }

    /// <summary>
    /// Chunks requested from the server with the time of their first request; entries leave only
    /// through removeRequestedChunk or removeAllRequestedChunks.
    /// </summary>
    public static Dictionary<Chunk, DateTime> m_requestedMPChunks;

    public static int AmountOfRequestedChunks
    {
        get { return m_requestedMPChunks.Count; }
    }

    /// <summary>
    /// A repeated request keeps the original timestamp, so the timeout counts from the first
    /// request.
    /// </summary>
    public static void addChunkAsRequested(Chunk chunk)
    {
        if (!m_requestedMPChunks.ContainsKey(chunk))
             m_requestedMPChunks.Add(chunk, DateTime.Now);
    }

    public static void removeRequestedChunk(Chunk chunk)
    {
        if (m_requestedMPChunks.ContainsKey(chunk))
            m_requestedMPChunks.Remove(chunk);
    }

    public static void removeAllRequestedChunks()
    {
        m_requestedMPChunks.Clear();
    }

    void Awake()
    {
        // All shared static collections are recreated here, so state kept by an earlier instance
        // is discarded.
        ListChunks = new Dictionary<string, Chunk>();
        m_listEntities = new List<WorldEntity>();
        m_listChunkUpdates = new List<Chunk>();
        m_spawnChunkList = new List<Index>();
        m_requestedMPChunks = new Dictionary<Chunk, DateTime>();

        m_WorkTimer = new Stopwatch();
        StopWhenReachingMaxTime = true;

        // Chunk scale is taken from the prefab and copied onto the prefab's mesh and collider
        // children, so every instantiated chunk carries it.
        Engine.ChunkScale = PrefabChunk.transform.localScale;
        Chunk chunk = PrefabChunk.GetComponent<Chunk>();
        chunk.MeshContainer.transform.localScale = PrefabChunk.transform.localScale;
        chunk.ChunkCollider.transform.localScale = PrefabChunk.transform.localScale;

        // Destroy receives the previous component, not its GameObject, before this instance takes
        // over the static reference.
        if (Instance != null)
        {
            Destroy(Instance);
        }

        Instance = this;
    }

    void Start()
    {
        // Batch mode overrides the stored FPS with the server value; the work budget is derived
        // only after the final FPS is chosen.
        m_TargetFPS = PlayerPrefs.GetInt("TargetFPS", CGlobals.VOXELENGINE_TARGET_FPS);
        if (GameVars.Session.IsBatchmode)
        {
            m_TargetFPS = CGlobals.VOXELENGINE_TARGET_FPS_SERVER;
            // When the game is in non-graphical mode, force full distances
            ForceFullDistance = true;
        }

        m_targetWorkTime = 1.0f / m_TargetFPS;
    }

    /// <summary>
    /// Cancels both tasks and stops the spawn coroutine so none keeps working on the shared lists
    /// after this component is gone.
    /// </summary>
    void OnDestroy()
    {
        if (m_playerUpdateTask != null)
        {
            m_playerUpdateTask.Cancel();
        }

        if (m_chunkUpdateTask != null)
        {
            m_chunkUpdateTask.Cancel();
        }

        m_playerUpdateTask = null;
        m_chunkUpdateTask = null;
        m_spawnChunkList.Clear();

        StopAllCoroutines();
    }

    private Index[] m_spawnOrigins = null;
    private Index[] m_lastSpawnOrigins;

    void Update()
    {
        // Until world generation is active nothing runs here, including the counter and stopwatch
        // reset at the end.
        if (!TalDoriaWorldGen.IsActive)
            return;

        updateRequestedChunks();

        if (!m_playerUpdateTaskNew)
        {
            m_playerUpdateTime -= BaseManager<SGTimeManager>.Instance.DeltaTime;
            // m_newChunkList is non-null only when the list task has produced a list not yet
            // taken; restarting the coroutine drops progress on the previous list.
            if (m_newChunkList != null && !StopSpawning)
            {
                m_spawnChunkList = m_newChunkList;
                m_newChunkList = null;
                if (m_spawnMissingChunkRoutine != null)
                {
                    StopCoroutine(m_spawnMissingChunkRoutine);
                }
                m_spawnMissingChunkRoutine = this.StartCoroutine(SpawnMissingChunks());
            }
        }
        // A build is scheduled only when the number of origins or any origin's x, y or z differs
        // from the last scheduled set.
        if (m_playerUpdateTime < 0.0f)
        {
            m_spawnOrigins = getPlayerCoords();
            m_playerUpdateTime = CGlobals.TIME_CHUNKMANAGER_POSITIONREFRESH; //Recalculate chunk spawn every 0.5 sec

            bool needSchedule = false;
            if (m_lastSpawnOrigins == null || m_lastSpawnOrigins.Length != m_spawnOrigins.Length)
                needSchedule = true;

            if (!needSchedule)
            {
                for (int i = 0; i < m_lastSpawnOrigins.Length; i++)
                {
                    if (m_lastSpawnOrigins[i].x != m_spawnOrigins[i].x || m_lastSpawnOrigins[i].y != m_spawnOrigins[i].y || m_lastSpawnOrigins[i].z != m_spawnOrigins[i].z)
                    {
                        needSchedule = true;
                        break;
                    }
                }
            }
            m_playerUpdateTaskNew = needSchedule;

            //Copy last spawn origins for comparison on next update
            if (needSchedule)
            {
                // The copy is taken only when scheduling, so later comparisons are against the
                // positions the last list was built from.
                m_lastSpawnOrigins = new Index[m_spawnOrigins.Length];
                for (int i = 0; i < m_lastSpawnOrigins.Length; i++)
                {
                    m_lastSpawnOrigins[i] = m_spawnOrigins[i];
                }
            }
        }

        //Chunk list update task managment
        if (m_playerUpdateTask == null && !StopSpawning && m_playerUpdateTaskNew)
        {//Player list updated - update chunks
            this.StartCoroutineAsync(updateChunkListForPlayer(), out m_playerUpdateTask);
        }
        else if (m_playerUpdateTask != null && m_playerUpdateTask.State == TaskState.Done)
        {//Done with task - prepare for next iteration
            m_playerUpdateTask = null;
        }

        //Chunk process queue task managment
        if (m_chunkUpdateTask == null && !StopSpawning)
        {//Spawn new task
            this.StartCoroutineAsync(ProcessChunkQueueLoop(), out m_chunkUpdateTask);
        }
        else if (m_chunkUpdateTask != null && m_chunkUpdateTask.State == TaskState.Done)
        {//Done with task - prepare for next iteration
            m_chunkUpdateTask = null;
        }

        // Counters and stopwatch restart at the end of Update, so coroutines resumed later in the
        // frame measure their work from here.
        SavesThisFrame = 0;
        GenerationsThisFrame = 0;
        DestroysThisFrame = 0;
        ResetFrameStopwatch();
    }

    private void ResetFrameStopwatch()
    {
        m_WorkTimer.Stop();
        m_WorkTimer.Reset();
        m_WorkTimer.Start();
    }

    /// <summary>
    /// Flags every requested chunk whose request is older than CGlobals.VOXELENGINE_REQUEST_TIMEOUT
    /// seconds; the entry is left in the table, so it is flagged again on each frame until it is
    /// removed.
    /// </summary>
    private void updateRequestedChunks()
    {
        if (m_requestedMPChunks.Count == 0) return;
        foreach (KeyValuePair<Chunk, DateTime> p in m_requestedMPChunks)
        {
            if (DateTime.Now.Subtract(p.Value).TotalSeconds > CGlobals.VOXELENGINE_REQUEST_TIMEOUT)
            {
                Debug.Log("FlagToRemove after " + DateTime.Now.Subtract(p.Value).TotalSeconds);
                p.Key.FlagToRemove();
            }
        }
    }

    /// <summary>
    /// A second chunk with the same index string is logged and not registered.
    /// </summary>
    public static void RegisterChunk(Chunk chunk)
    {
        if (ListChunks.ContainsKey(chunk.ChunkIndex.ToString()))
        {
            Debug.Log("Chunk is duplicate loaded x.x " + chunk.ChunkIndex);
            return;
        }

        ListChunks.Add(chunk.ChunkIndex.ToString(), chunk);
    }

    public static void UnregisterChunk(Chunk chunk)
    {
        ListChunks.Remove(chunk.ChunkIndex.ToString());
    }

    /// <summary>
    /// The lock is shared with the queue loop; a chunk already queued is not added twice.
    /// </summary>
    public static void AddChunkToUpdateQueue(Chunk chunk)
    {
        lock (m_listChunkUpdates)
        {
            if (!m_listChunkUpdates.Contains(chunk))
                m_listChunkUpdates.Add(chunk);
        }
    }

    public static Chunk GetChunk(int x, int y, int z)
    {
        return GetChunk(new Index(x, y, z));
    }

    public static Chunk GetChunk(Index index)
    {
        Chunk chunk = null;
        ListChunks.TryGetValue(index.ToString(), out chunk);
        return chunk;
    }

    public static bool HasLoadedChunkAt(int x, int y, int z)
    {
        return HasLoadedChunkAt(new Index(x, y, z));
    }

    /// <summary>
    /// A chunk counts as loaded only when registered, its voxels are done and it is no longer
    /// Fresh, which the queue loop clears after rebuilding its mesh.
    /// </summary>
    public static bool HasLoadedChunkAt(Index index)
    {
        Chunk chunk = null;
        if (ListChunks.TryGetValue(index.ToString(), out chunk))
        {
            return !chunk.Fresh && chunk.VoxelsDone;
        }
        return false;
    }

    public static Chunk SpawnChunk(int x, int y, int z)
    {
        return SpawnChunk(new Index(x, y, z));
    }

    /// <summary>
    /// Returns an existing chunk unchanged; otherwise instantiates one at the index position and
    /// queues it.
    /// </summary>
    public static Chunk SpawnChunk(Index index)
    {
        Chunk chunk = GetChunk(index);
        if (chunk != null)
        {
            return chunk;
        }
        return Instance.spawnChunk(index);
    }

    public static Chunk SpawnMeshlessChunk(int x, int y, int z)
    {
        return SpawnMeshlessChunk(new Index(x, y, z));
    }

    /// <summary>
    /// An existing chunk keeps its current flags; only a newly spawned one is marked meshless with
    /// timeout. SpawnMissingChunks clears both flags if the chunk later appears in a spawn list.
    /// </summary>
    public static Chunk SpawnMeshlessChunk(Index index)
    {
        Chunk chunk = GetChunk(index);
        if (chunk != null)
        {
            return chunk;
        }
        chunk = Instance.spawnChunk(index);
        chunk.EnableTimeout = true;
        chunk.DisableMesh = true;
        return chunk;
    }

    /// <summary>
    /// Goes through Instance, so the static spawn calls work only after Awake has run.
    /// </summary>
    private Chunk spawnChunk(Index index)
    {
        GameObject newChunk = instantiateChunk(index.ToVector3());
        Chunk chunk = newChunk.GetComponent<Chunk>();
        chunk.AddToQueueWhenReady();
        return chunk;
    }

    /// <summary>
    /// Written by the background list task and taken by Update; null means there is no unclaimed
    /// list.
    /// </summary>
    private List<Index> m_newChunkList = null;

    private IEnumerator SpawnMissingChunks()
    {

        // Drops all pending mesh rebuilds; chunks in the new list are queued again below through
        // AddToQueueWhenReady.
        lock (m_listChunkUpdates)
        {
            m_listChunkUpdates.Clear();
        }

        // Removal radius is spawn plus despawn distance, compared squared on the x-z plane only.
        // Example: with 8 and 2 the limit is 100, so a chunk 6 and 8 chunks away gives 36 + 64 =
        // 100, not below it, and is flagged unless another entity is closer.
        float distance = Engine.ChunkSpawnDistance + Engine.ChunkDespawnDistance;
        distance *= distance;

        foreach (Chunk chunk in ListChunks.Values)
        {
            bool keepChunk = false;
            foreach (WorldEntity we in m_listEntities)
            {
                if (we.IsInterior) continue;
                float idX = Mathf.Abs(chunk.ChunkIndex.x - we.ChunkPosition.x);
                float idZ = Mathf.Abs(chunk.ChunkIndex.z - we.ChunkPosition.z);
                if (idX * idX + idZ * idZ < distance)
                {
                    keepChunk = true;
                    break;
                }
            }
            if (!keepChunk)
                chunk.FlagToRemove();
        }

        // Indices are handled in list order, nearest rings first, as built by
        // updateChunkListForPlayer.
        foreach (Index ind in m_spawnChunkList)
        {
            Chunk currentChunk = GetChunk(ind);
            if (currentChunk != null)
            {//This chunk exists - Check if it must be updated
                // A chunk spawned meshless for a server request becomes a full chunk and is marked
                // Fresh, so its neighbours are linked and it is queued again.
                if (currentChunk.DisableMesh || currentChunk.EnableTimeout)
                {
                    currentChunk.DisableMesh = false;
                    currentChunk.EnableTimeout = false;
                    currentChunk.Fresh = true;
                }
                if (currentChunk.Fresh)
                {
                    for (int side = 0; side < 6; ++side)
                    {
                        // Missing neighbours are instantiated but not queued, so all six
                        // NeighborChunks slots are filled before the chunk is queued.
                        Index neighborIndex = currentChunk.ChunkIndex.GetAdjacentIndex((Direction)side);
                        Chunk neighborChunk = GetChunk(neighborIndex);
                        if (neighborChunk == null)
                        {
                            neighborChunk = instantiateChunk(neighborIndex.ToVector3()).GetComponent<Chunk>();
                        }
                        currentChunk.NeighborChunks[side] = neighborChunk;
                        // Yields per neighbour once the frame budget is spent, so setting up one
                        // chunk can span several frames.
                        if (hasWorkedTooLong(1f))
                        {
                            yield return new WaitForEndOfFrame();
                        }
                    }

                    currentChunk.AddToQueueWhenReady();
                }
            }
            else
            {//This chunk does not exist - Spawn it!
                GameObject newChunk = instantiateChunk(ind.ToVector3());

                currentChunk = newChunk.GetComponent<Chunk>();

                for (int side = 0; side < 6; ++side)
                {
                    Index neighborIndex = currentChunk.ChunkIndex.GetAdjacentIndex((Direction)side);
                    Chunk neighborChunk = GetChunk(neighborIndex);
                    if (neighborChunk == null)
                    {
                        neighborChunk = instantiateChunk(neighborIndex.ToVector3()).GetComponent<Chunk>();
                    }
                    currentChunk.NeighborChunks[side] = neighborChunk;
                    if (hasWorkedTooLong(1f))
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }

                currentChunk.AddToQueueWhenReady();
            }

            if (hasWorkedTooLong(1.0f))
            {
                yield return new WaitForEndOfFrame();
            }

            // Stopping here leaves m_spawnChunkList uncleared; the next list taken by Update
            // replaces it.
            if (StopSpawning)
            {
                yield break;
            }
        }
        m_spawnChunkList.Clear();
    }

    /// <summary>
    /// Started through StartCoroutineAsync and never jumping to Unity, so it runs off the main
    /// thread; it checks the flag every 10 ms and rebuilds the list only when new origins are
    /// pending.
    /// </summary>
    private IEnumerator updateChunkListForPlayer()
    {
        while (!StopSpawning && (m_spawnOrigins != null && m_spawnOrigins.Length > 0))
        {
            if (m_playerUpdateTaskNew)
            {
                m_newChunkList = new List<Index>();

                int distance = Engine.ChunkSpawnDistance;
                int distanceSquared = distance * distance;

                // Vertical offsets ordered by closeness, alternating up and down. Example:
                // HeightRange 2 gives 5 entries, 0, 1, -1, 2, -2.
                int[] heights = new int[Engine.HeightRange * 2 + 1];
                heights[0] = 0;
                int currentOffset = 1;
                for (int i = 1; i < heights.Length; ++i)
                {
                    heights[i] = currentOffset;
                    currentOffset = currentOffset >= 0 ? -currentOffset : -currentOffset + 1;
                }

                // Only the current player, or every origin under ForceFullDistance, gets chunks
                // beyond the near radius of 3.
                bool[] wholeDistanceOfWorldEntitys = new bool[m_spawnOrigins.Length];
                for (int j = 0; j < wholeDistanceOfWorldEntitys.Length; j++)
                    wholeDistanceOfWorldEntitys[j] = ForceFullDistance || j == currentPlayerID;

                // Near pass for all origins: offsets 0 and +1 only, rings 0 to 3 inside a circle
                // of radius 3, and only where the chunk's y lies between 0 and the ring distance.
                // Example: an origin at y 0 gets its +1 layer from ring 1 on.
                for (int layer = 0; layer < 2; ++layer)
                {
                    for (int distA = 0; distA <= 3; distA++)
                    {
                        for (int x = -distA; x <= distA; ++x)
                        {
                            for (int z = -distA; z <= distA; ++z)
                            {
                                for (int j = 0; j < m_spawnOrigins.Length; ++j)
                                {
                                    if (m_spawnOrigins[j].y + heights[layer] < 0 || m_spawnOrigins[j].y + heights[layer] > distA)
                                        continue;
                                    if (x * x + z * z > 9)
                                        continue;
                                    Index index = new Index(m_spawnOrigins[j].x + x, m_spawnOrigins[j].y + heights[layer], m_spawnOrigins[j].z + z);
                                    // Contains keeps each index once when rings or origins
                                    // overlap, at a cost that grows with the list length.
                                    if (!m_newChunkList.Contains(index))
                                        m_newChunkList.Add(index);
                                }
                            }
                        }
                    }
                }

                // Far pass: every height offset, rings 4 up to the spawn distance inside a circle
                // of that radius, with the same bound that the chunk's y lies between 0 and the
                // ring distance.
                for (int i = 0; i < heights.Length; ++i)
                {
                    for (int distA = 4; distA <= distance; distA++)
                    {
                        for (int x = -distA; x <= distA; ++x)
                        {
                            for (int z = -distA; z <= distA; ++z)
                            {
                                for (int j = 0; j < m_spawnOrigins.Length; ++j)
                                {
                                    if (!wholeDistanceOfWorldEntitys[j])
                                        continue;
                                    if (m_spawnOrigins[j].y + heights[i] < 0 || m_spawnOrigins[j].y + heights[i] > distA)
                                        continue;
                                    if (x * x + z * z > distanceSquared)
                                        continue;
                                    Index index = new Index(m_spawnOrigins[j].x + x, m_spawnOrigins[j].y + heights[i], m_spawnOrigins[j].z + z);
                                    if (!m_newChunkList.Contains(index))
                                        m_newChunkList.Add(index);
                                }
                            }
                        }
                    }
                }
                // Clearing the flag is what lets Update take m_newChunkList.
                m_playerUpdateTaskNew = false;
            }
            System.Threading.Thread.Sleep(10);
        }
        // On exit the flag is cleared so Update does not wait for a build that will not happen.
        m_playerUpdateTaskNew = false;
        yield return null;
    }

    /// <summary>
    /// Switches to Unity's main thread first, then takes the first queued chunk whose voxels are
    /// done, rebuilds its mesh and clears Fresh. It continues in the same frame while chunks are
    /// ready and the budget lasts, and waits for the end of frame otherwise.
    /// </summary>
    private IEnumerator ProcessChunkQueueLoop()
    {
        yield return Ninja.JumpToUnity;
        while (!StopSpawning)
        {
            Chunk chunk = null;
            lock (m_listChunkUpdates)
            {
                for (int i = 0; i < m_listChunkUpdates.Count; ++i)
                {
                    if (m_listChunkUpdates[i].VoxelsDone)
                    {
                        chunk = m_listChunkUpdates[i];
                        m_listChunkUpdates.RemoveAt(i);
                        break;
                    }
                }
            }
            if (chunk != null)
            {
                chunk.RebuildMesh();
                chunk.Fresh = false;
            }

            if (chunk == null || hasWorkedTooLong(1.0f))
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Chunks take the manager's rotation and the prefab's scale.
    /// </summary>
    GameObject instantiateChunk(Vector3 position)
    {
        return GameObject.Instantiate(PrefabChunk, position, transform.rotation) as GameObject;
    }

    /// <summary>
    /// Example: at 60 FPS and f of 1, true once more than about 16.7 ms have passed since the
    /// stopwatch restart.
    /// </summary>
    bool hasWorkedTooLong(float f)
    {
        return m_WorkTimer.Elapsed.TotalSeconds > ChunkManagerMP.TargetWorkTime * f;
    }
}
