// Stand-in for the Uniblocks voxel engine asset (Uniblocks.Engine): world name/path/seed, chunk dimensions and limits, position lookups, saving.
using System.IO;
using UnityEngine;

namespace Uniblocks
{
    public class Engine : MonoBehaviour
    {
        public static string WorldName;
        public static string WorldPath; // relative to Application.persistentDataPath, as SGDataManager takes it
        public static int WorldSeed;

        public static int ChunkSideLength = CGlobals.VOXELENGINE_CHUNK_SIDE_LENGTH;
        public static int SquaredSideLength = ChunkSideLength * ChunkSideLength;
        public static int HeightRange = CGlobals.VOXELENGINE_HEIGHT_RANGE;
        public static int ChunkSpawnDistance = CGlobals.VOXELENGINE_CHUNK_SPAWN_DISTANCE;
        public static int ChunkDespawnDistance = CGlobals.VOXELENGINE_CHUNK_DESPAWN_DISTANCE;
        public static Vector3 ChunkScale = Vector3.one;
        public static bool SaveVoxelData = CGlobals.VOXELENGINE_SAVE_VOXEL_DATA;

        public static int MaxChunkSaves = CGlobals.VOXELENGINE_MAX_CHUNK_SAVES;
        public static int MaxChunkGenerations = CGlobals.VOXELENGINE_MAX_CHUNK_GENERATIONS;
        public static int MaxChunkDestroys = CGlobals.VOXELENGINE_MAX_CHUNK_DESTROYS;

        public static bool Initialized;
        public static Engine EngineInstance;

        public GameObject[] Blocks; // block prefabs by voxel id

        void Awake()
        {
            EngineInstance = this;
            ChunkSpawnDistance = BaseManager<QualityManager>.Instance.getChunkSpawnDistance();
            ChunkDataFiles.Init();
            Initialized = true;
        }

        void OnDestroy()
        {
            if (EngineInstance != this) return;
            EngineInstance = null;
            Initialized = false;
        }

        public static void SetWorldName(string worldName)
        {
            WorldName = worldName;
            WorldPath = "Worlds/" + worldName + "/";
            WorldSeed = 0; // another world: GetSeed reads or makes its own
        }

        // The seed is made once per world and kept in the world folder; 0 means "none yet, ask again".
        public static void GetSeed()
        {
            if (CGlobals.VOXELENGINE_FORCED_SEED != 0)
            {
                WorldSeed = CGlobals.VOXELENGINE_FORCED_SEED;
                return;
            }
            string file = Path.Combine(Application.persistentDataPath, WorldPath + "seed");
            if (File.Exists(file))
            {
                WorldSeed = int.Parse(File.ReadAllText(file));
                return;
            }
            WorldSeed = Random.Range(int.MinValue, int.MaxValue);
            if (WorldSeed == 0) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, WorldSeed.ToString());
        }

        public static void SaveWorld()
        {
            EngineInstance.StartCoroutine(ChunkDataFiles.SaveAllChunks());
        }

        public static void SaveWorldInstant()
        {
            ChunkDataFiles.SaveAllChunksInstant();
        }

        // A chunk's origin is the centre of its voxel (0,0,0), so it spans half a voxel below that.
        public static Index PositionToChunkIndex(Vector3 position)
        {
            return new Index(ToChunk(position.x, ChunkScale.x), ToChunk(position.y, ChunkScale.y), ToChunk(position.z, ChunkScale.z));
        }

        static int ToChunk(float position, float voxelSize)
        {
            return Mathf.FloorToInt((position / voxelSize + 0.5f) / ChunkSideLength);
        }

        public static Chunk PositionToChunk(Vector3 position)
        {
            return ChunkManagerMP.GetChunk(PositionToChunkIndex(position));
        }

        public static GameObject GetVoxelGameObject(ushort voxelId)
        {
            return EngineInstance.Blocks[voxelId];
        }
    }
}
