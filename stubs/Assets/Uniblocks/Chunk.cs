// Stand-in for the Uniblocks voxel engine asset (Uniblocks.Chunk): index, voxel data, objects and flags; loads/generates, queues, saves and unloads itself; builds no render mesh, only its collision half (boxes over the solid voxels).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Uniblocks
{
    public class Chunk : MonoBehaviour
    {
        public GameObject MeshContainer;
        public GameObject ChunkCollider;

        public Index ChunkIndex;
        public ushort[] VoxelData;
        public Chunk[] NeighborChunks;
        public EBiomes BiomeType;
        public bool IsTopChunk;
        public bool Empty;
        public bool VoxelsDone;
        public bool Fresh;
        public bool DisableMesh;
        public bool EnableTimeout;
        public float Lifetime;
        public float TileFactor; // world size of one voxel

        public event EventHandler OnUnload;

        class ChunkObject
        {
            public byte X, Y, Z, Rot, ID;
            public Vector3 Position;
            public GameObject GO;
        }

        List<ChunkObject> m_objects;
        List<ChunkObject> m_liquids;
        List<string> m_hugeObjects;
        bool m_dirty, m_loadStarted, m_generate, m_spawned, m_flaggedToRemove;

        public bool IsDirty { get { return m_dirty; } }

        // Instantiated at its index (Index.ToVector3); moves itself to its place in the world.
        void Awake()
        {
            Vector3 p = transform.position;
            ChunkIndex = new Index(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
            TileFactor = Engine.ChunkScale.x;
            transform.position = new Vector3(ChunkIndex.x * Engine.ChunkScale.x, ChunkIndex.y * Engine.ChunkScale.y, ChunkIndex.z * Engine.ChunkScale.z) * Engine.ChunkSideLength;

            VoxelData = new ushort[Engine.SquaredSideLength * Engine.ChunkSideLength];
            NeighborChunks = new Chunk[6];
            m_objects = new List<ChunkObject>();
            m_liquids = new List<ChunkObject>();
            m_hugeObjects = new List<string>();
            OnUnload = null;
            IsTopChunk = Empty = VoxelsDone = DisableMesh = EnableTimeout = false;
            m_dirty = m_loadStarted = m_generate = m_spawned = m_flaggedToRemove = false;
            Fresh = true;
            Lifetime = 0f;

            ChunkManagerMP.RegisterChunk(this);
        }

        void Update()
        {
            if (m_flaggedToRemove)
            {
                TryUnload();
                return;
            }
            if (!VoxelsDone)
            {
                LoadOrGenerate();
                return;
            }
            if (!m_spawned)
            {
                m_spawned = true;
                // One chunk of a column holds the surface: it spawns the biome's huge objects and resources.
                if (IsTopChunk)
                {
                    WorldBiomeBase biome = TalDoriaWorldGen.getBiomeFromChunkIndex(ChunkIndex);
                    if (biome != null) biome.OnChunkSpawned(this);
                }
            }
            Lifetime += Time.deltaTime;
            if (EnableTimeout && Lifetime > CGlobals.VOXELENGINE_CHUNK_TIMEOUT)
            {
                FlagToRemove();
            }
        }

        // Server/single player: saved data, else the generator (within the per-frame limit). Client: ask the server.
        void LoadOrGenerate()
        {
            if (!m_loadStarted)
            {
                m_loadStarted = true;
                if (GameVars.Session.IsServerOrSingleplayer)
                {
                    GetComponent<ChunkDataFiles>().TryLoadData(() => { m_generate = true; });
                }
                else
                {
                    MultiplayerChunkManager.Instance.RequestChunkFromServer(ChunkIndex);
                    ChunkManagerMP.addChunkAsRequested(this);
                }
            }
            if (m_generate && ChunkManagerMP.GenerationsThisFrame < Engine.MaxChunkGenerations)
            {
                ChunkManagerMP.GenerationsThisFrame++;
                m_generate = false;
                GetComponent<ChunkGeneratorBase>().InitializeGenerator();
                m_dirty = true;
            }
        }

        void TryUnload()
        {
            if (m_dirty && ChunkManagerMP.SavesThisFrame >= Engine.MaxChunkSaves) return;
            if (ChunkManagerMP.DestroysThisFrame >= Engine.MaxChunkDestroys) return;
            if (m_dirty)
            {
                ChunkManagerMP.SavesThisFrame++;
                GetComponent<ChunkDataFiles>().SaveData();
            }
            ChunkManagerMP.DestroysThisFrame++;

            if (OnUnload != null) OnUnload(this, EventArgs.Empty);
            foreach (string id in m_hugeObjects) TalDoriaWorldGen.TryUnloadHugeObject(id);
            // Spawned objects go back to the pools that TalDoriaWorldGen.spawnObject and Liquids.spawnLiquidAt take from.
            foreach (ChunkObject o in m_objects) BaseManager<ObjectPoolingManager>.Instance.AddObject((int)BiomeType * 256 + o.ID, o.GO);
            foreach (ChunkObject o in m_liquids) BaseManager<ObjectPoolingManager>.Instance.AddObject(-o.ID, o.GO);
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (ChunkManagerMP.GetChunk(ChunkIndex) == this) ChunkManagerMP.UnregisterChunk(this);
            ChunkManagerMP.removeRequestedChunk(this);
        }

        public void FlagToRemove()
        {
            m_flaggedToRemove = true;
        }

        /// <summary>
        /// This stub queues the chunk at once, even before its voxels are done. Uniblocks first
        /// waits for them in a coroutine.
        /// </summary>
        public void AddToQueueWhenReady()
        {
            // The queue takes a chunk once its voxels are done.
            ChunkManagerMP.AddChunkToUpdateQueue(this);
        }

        // The collision half of the mesh: boxes on ChunkCollider over the solid voxels, one per run along y, merged along x, then z.
        public void RebuildMesh()
        {
            // Uniblocks builds the render mesh and a mesh collider here. This stub builds no
            // render mesh and uses box colliders instead.
            int n = Engine.ChunkSideLength;
            var boxes = new List<(int x0, int x1, int y0, int y1, int z0, int z1)>();
            for (int z = 0; z < n; z++)
            {
                int row = boxes.Count;
                for (int x = 0; x < n; x++)
                    for (int y = 0; y < n; y++)
                    {
                        if (VoxelData[FlatIndex(x, y, z)] == 0) continue;
                        int y0 = y;
                        while (y + 1 < n && VoxelData[FlatIndex(x, y + 1, z)] != 0) y++;
                        int i = boxes.FindIndex(row, b => b.x1 == x - 1 && b.y0 == y0 && b.y1 == y);
                        if (i >= 0) boxes[i] = (boxes[i].x0, x, y0, y, z, z); else boxes.Add((x, x, y0, y, z, z));
                    }
                for (int j = boxes.Count - 1; j >= row; j--)
                {
                    var b = boxes[j];
                    int i = boxes.FindIndex(0, row, a => a.z1 == z - 1 && a.x0 == b.x0 && a.x1 == b.x1 && a.y0 == b.y0 && a.y1 == b.y1);
                    if (i < 0) continue;
                    boxes[i] = (b.x0, b.x1, b.y0, b.y1, boxes[i].z0, z);
                    boxes.RemoveAt(j);
                }
            }
            Transform t = ChunkCollider.transform;
            List<BoxCollider> colliders = new List<BoxCollider>(ChunkCollider.GetComponents<BoxCollider>());
            while (colliders.Count < boxes.Count) colliders.Add(ChunkCollider.AddComponent<BoxCollider>());
            for (int i = 0; i < colliders.Count; i++)
            {
                if (i >= boxes.Count) { Destroy(colliders[i]); continue; }
                var b = boxes[i];
                Vector3 lo = VoxelIndexToPosition(b.x0, b.y0, b.z0), hi = VoxelIndexToPosition(b.x1, b.y1, b.z1);
                colliders[i].center = t.InverseTransformPoint((lo + hi) / 2);
                colliders[i].size = Vector3.Scale(hi - lo + Vector3.one * TileFactor, new Vector3(1 / t.lossyScale.x, 1 / t.lossyScale.y, 1 / t.lossyScale.z));
            }
        }

        public void RemoveDirtyFlag()
        {
            m_dirty = false;
        }

        public static int FlatIndex(int x, int y, int z)
        {
            return x + Engine.ChunkSideLength * (z + Engine.ChunkSideLength * y);
        }

        public int GetDataLength() { return VoxelData.Length; }
        public ushort GetVoxelSimple(int index) { return VoxelData[index]; }
        public void SetVoxelSimple(int index, ushort data) { VoxelData[index] = data; }
        public void SetVoxelSimple(int x, int y, int z, ushort data) { VoxelData[FlatIndex(x, y, z)] = data; }

        public Vector3 VoxelIndexToPosition(int x, int y, int z)
        {
            return transform.position + new Vector3(x, y, z) * TileFactor;
        }

        public Index PositionToVoxelIndex(Vector3 position)
        {
            Vector3 local = (position - transform.position) / TileFactor;
            return new Index(Mathf.RoundToInt(local.x), Mathf.RoundToInt(local.y), Mathf.RoundToInt(local.z));
        }

        public void AddHugeObject(string id) { m_hugeObjects.Add(id); }
        public void RemHugeObject(string id) { m_hugeObjects.Remove(id); }

        public void AddObject(byte x, byte y, byte z, byte rotation, byte objectId, GameObject go)
        {
            m_objects.Add(new ChunkObject { X = x, Y = y, Z = z, Rot = rotation, ID = objectId, Position = go.transform.position, GO = go });
            go.transform.parent = transform;
        }

        public void AddLiquid(Vector3 position, byte x, byte y, byte z, byte liquidPrefab, GameObject go)
        {
            m_liquids.Add(new ChunkObject { X = x, Y = y, Z = z, ID = liquidPrefab, Position = position, GO = go });
            go.transform.parent = transform;
        }

        // Layout: int count, then per object x, y, z, rotation, id (bytes) and position (3 floats); objects, then liquids.
        public void SerializeObjects(MemoryStream ms)
        {
            WriteObjects(ms, m_objects);
            WriteObjects(ms, m_liquids);
        }

        static void WriteObjects(MemoryStream ms, List<ChunkObject> list)
        {
            CUtils.WriteToStream(ms, list.Count);
            foreach (ChunkObject o in list)
            {
                CUtils.WriteToStream(ms, o.X);
                CUtils.WriteToStream(ms, o.Y);
                CUtils.WriteToStream(ms, o.Z);
                CUtils.WriteToStream(ms, o.Rot);
                CUtils.WriteToStream(ms, o.ID);
                CUtils.WriteToStream(ms, o.Position.x);
                CUtils.WriteToStream(ms, o.Position.y);
                CUtils.WriteToStream(ms, o.Position.z);
            }
        }

        // Spawns the objects again, the way TalDoriaChunkGenerator placed them (rotation byte doubled).
        public void DeserializeObjects(MemoryStream ms)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                int count = CUtils.ReadFromStreamInt(ms);
                for (int i = 0; i < count; i++)
                {
                    byte x = CUtils.ReadFromStreamByte(ms), y = CUtils.ReadFromStreamByte(ms), z = CUtils.ReadFromStreamByte(ms);
                    byte rot = CUtils.ReadFromStreamByte(ms), id = CUtils.ReadFromStreamByte(ms);
                    Vector3 pos = new Vector3(CUtils.ReadFromStreamFloat(ms), CUtils.ReadFromStreamFloat(ms), CUtils.ReadFromStreamFloat(ms));
                    if (pass == 0)
                    {
                        GameObject go = TalDoriaWorldGen.spawnObjectForBiome(pos, 2 * rot, BiomeType, id);
                        if (go != null) AddObject(x, y, z, rot, id, go);
                    }
                    else
                    {
                        GameObject go = Liquids.spawnLiquidAt(pos, (Liquids.Prefabs)id);
                        if (go != null) AddLiquid(pos, x, y, z, id, go);
                    }
                }
            }
        }
    }
}
