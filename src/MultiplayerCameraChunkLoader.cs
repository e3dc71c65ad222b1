/*
 * Ties a world entity to the chunk manager: it registers the entity as a spawn origin on Start,
 * removes it on destroy, and handles the entity's area-change event. Each frame outside interiors
 * it refreshes the ambient when the entity's chunk index changes and that move also lands on a new
 * biome position. Key presses log biome details (F1, F2), draw entrance markers (F2) and trigger
 * nearby teleporters (F).
 */
using UnityEngine;
using Uniblocks;

public class MultiplayerCameraChunkLoader : MonoBehaviour
{

    /// <summary>
    /// Last chunk index seen; biome checks run only when the index changes.
    /// </summary>
    Index LastPos;
    Index currentPos;

    Transform m_myTransform;

    /// <summary>
    /// Starts at (0.5, 0.5); the ambient is refreshed only when the computed biome position differs
    /// from the stored one.
    /// </summary>
    Vector2 LastBiomePos = new Vector2(0.5f, 0.5f);

    WorldEntity m_myEntity;

    /// <summary>
    /// The WorldEntity is looked up once here so Start and OnDestroy register and unregister the
    /// same reference.
    /// </summary>
    private void Awake()
    {
        m_myTransform = transform;
        m_myEntity = GetComponent<WorldEntity>();
    }

    // Use this for initialization
    void Start()
    {
        // Registration makes this entity count for chunk spawning and for the removal distance
        // check in ChunkManagerMP.
        ChunkManagerMP.addPlayer(m_myEntity);
        m_myEntity.OnAreaChanged += OnAreaChanged;
    }

    private void OnDestroy()
    {
        ChunkManagerMP.remPlayer(m_myEntity);
        m_myEntity.OnAreaChanged -= OnAreaChanged;
    }

    // Update is called once per frame
    void Update()
    {
        if (!Engine.Initialized || !TalDoriaWorldGen.IsActive)
            return;

        // Interior entities skip position tracking, as the chunk manager also ignores them as
        // spawn origins.
        if (!m_myEntity.IsInterior)
        {
            currentPos = Engine.PositionToChunkIndex(m_myTransform.position);
            if (!currentPos.IsEqual(LastPos))
            {
                LastPos = currentPos;
                // The biome lookup runs only on a chunk change, not on every frame.
                Vector2 newBiomePos = TalDoriaWorldGen.getBiomePositionFromWorldPosition(m_myTransform.position);
                if (newBiomePos != LastBiomePos)
                {
                    LastBiomePos = newBiomePos;
                    TalDoriaWorldGen.RefreshCurrentAmbient(m_myEntity);
                }
            }
        }

        // F1 logs the biome found from the world position next to the one found from the chunk
        // index, so the two lookups can be compared.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            currentPos = Engine.PositionToChunkIndex(m_myTransform.position);
            float height = TalDoriaWorldGen.getBiomeEntityHeight(m_myTransform.position);
            WorldBiomeBase biome = TalDoriaWorldGen.getBiomeFromPosition(m_myTransform.position);
            WorldBiomeBase biome2 = TalDoriaWorldGen.getBiomeFromChunkIndex(currentPos);
            Debug.LogWarning("Camera position at (" + m_myTransform.position + "); World height is " + height + "; Biome at (" + biome.BiomeCoord + ") is " + biome.BiomeType + " and it's level is " + biome.Level);
            Debug.LogWarning("Test (" + currentPos + "): Biome at (" + biome2.BiomeCoord + ") is " + biome2.BiomeType + " and it's level is " + biome2.Level);
        }

        if (Input.GetKeyDown(KeyCode.F2))
        {
            float height = TalDoriaWorldGen.getBiomeEntityHeight(m_myTransform.position);
            WorldBiomeBase biome = TalDoriaWorldGen.getBiomeFromPosition(m_myTransform.position);
            Debug.LogWarning("Camera position at (" + m_myTransform.position + "); World height is " + height + "; Biome at (" + biome.BiomeCoord + ") is " + biome.BiomeType + " and it's level is " + biome.Level);
            Debug.LogWarning("Entrances at [North: " + (biome.hasEntranceAt(EDirection.North) ? biome.getEntranceCoord(EDirection.North).ToString() : "no") + ",East: " + (biome.hasEntranceAt(EDirection.East) ? biome.getEntranceCoord(EDirection.East).ToString() : "no") + ",South: " + (biome.hasEntranceAt(EDirection.South) ? biome.getEntranceCoord(EDirection.South).ToString() : "no") + ",West: " + (biome.hasEntranceAt(EDirection.West) ? biome.getEntranceCoord(EDirection.West).ToString() : "no") + "]");
            // Entrance coordinates are 2D with y used as world z; each marker is a 10-unit red ray
            // at height 0 shown for 10 seconds.
            if (biome.hasEntranceAt(EDirection.North))
            {
                Debug.DrawRay(new Vector3(biome.getEntranceCoord(EDirection.North).x, 0, biome.getEntranceCoord(EDirection.North).y), 10 * Vector3.up, Color.red, 10);
            }
            if (biome.hasEntranceAt(EDirection.East))
            {
                Debug.DrawRay(new Vector3(biome.getEntranceCoord(EDirection.East).x, 0, biome.getEntranceCoord(EDirection.East).y), 10 * Vector3.up, Color.red, 10);
            }
            if (biome.hasEntranceAt(EDirection.South))
            {
                Debug.DrawRay(new Vector3(biome.getEntranceCoord(EDirection.South).x, 0, biome.getEntranceCoord(EDirection.South).y), 10 * Vector3.up, Color.red, 10);
            }
            if (biome.hasEntranceAt(EDirection.West))
            {
                Debug.DrawRay(new Vector3(biome.getEntranceCoord(EDirection.West).x, 0, biome.getEntranceCoord(EDirection.West).y), 10 * Vector3.up, Color.red, 10);
            }
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            // Every collider within 10 units that has a WorldTeleporter gets Interact, so several
            // nearby teleporters all fire.
            Collider[] cols = Physics.OverlapSphere(m_myTransform.position, 10.0f);
            foreach (Collider c in cols)
            {
                WorldTeleporter wt = c.GetComponent<WorldTeleporter>();
                if (wt != null)
                    wt.Interact(m_myEntity);
            }
        }
    }

    /// <summary>
    /// Spawns the dungeon first when a DungeonID is set, then refreshes the ambient in every case.
    /// </summary>
    void OnAreaChanged(System.Object sender, System.EventArgs e)
    {
        if (!string.IsNullOrEmpty(m_myEntity.DungeonID))
            BaseManager<DungeonManager>.Instance.trySpawnDungeon(m_myEntity.DungeonID);
        TalDoriaWorldGen.RefreshCurrentAmbient(m_myEntity);
    }
}
