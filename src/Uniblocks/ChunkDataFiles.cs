/*
 * Persists chunk voxel data as run-length-encoded streams grouped into region files of 1000 chunk
 * slots, read and written through SGDataManager. SaveData compresses a dirty chunk into
 * TempChunkData; SaveAllChunks or SaveAllChunksInstant then place each pending stream into its
 * region's slot array in LoadedRegions, loading or creating that region first, and serialize every
 * cached region back to storage. TryLoadData looks for a chunk's stream in pending data, then in a
 * cached region, and otherwise starts an asynchronous region load that finishes in LoadedChunk.
 * Init must run before any load or save, because both static dictionaries are null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Uniblocks
{
    public class ChunkDataFiles : MonoBehaviour
    {
        /// <summary>
        /// Set while the SaveAllChunks coroutine runs so a second call returns at once; only that
        /// coroutine checks or sets it.
        /// </summary>
        public static bool SavingChunks;
        
        /// <summary>
        /// Compressed chunk streams keyed by chunk index string, waiting to be merged into regions;
        /// loading reads this first, so unsaved changes win over region files.
        /// </summary>
        static Dictionary<string, MemoryStream> TempChunkData;
        /// <summary>
        /// Keyed by region index string; the value is a 1000-slot array of per-chunk streams, or
        /// null when the region was found to have no savegame data.
        /// </summary>
        static Dictionary<string, MemoryStream[]> LoadedRegions;
        
        /// <summary>
        /// Callback from the latest TryLoadData; doFailHandler runs it at most once and then clears
        /// it.
        /// </summary>
        Action m_myFailHandler;

        /// <summary>
        /// Snapshot of TempChunkData used by SaveAllChunks, so chunks saved during its yields go
        /// into the emptied live dictionary for a later save.
        /// </summary>
        static Dictionary<string, MemoryStream> write_TempChunkData;
        
        public static void Init()
        {
            TempChunkData = new Dictionary<string, MemoryStream>();
            LoadedRegions = new Dictionary<string, MemoryStream[]>();
        }

        /// <summary>
        /// Needs a Chunk on the same object. When data is at hand it is decoded at once; otherwise
        /// the fail handler fires or LoadedChunk decodes later.
        /// </summary>
        public void TryLoadData(Action fail)
        {
            m_myFailHandler = fail;
            Chunk chunk = GetComponent<Chunk>();
            
            MemoryStream ms;
            if (GetChunkData(chunk, out ms))
            {
                // The stream may have been written or read before, so reading restarts at its
                // beginning.
                ms.Position = 0;
                DecompressData(chunk, ms);
            }
        }

        /// <summary>
        /// Only chunks whose voxels are finished and that are dirty get compressed; the result
        /// replaces any earlier pending stream for the same index.
        /// </summary>
        public void SaveData()
        {
            Chunk chunk = GetComponent<Chunk>();
            if(chunk.VoxelsDone && chunk.IsDirty)
            {
                chunk.RemoveDirtyFlag();
            
                MemoryStream ms = CompressData(chunk);
                WriteChunkData(chunk.ChunkIndex, ms);
            }
        }
        
        /// <summary>
        /// Reads a version byte (only 0 is accepted, anything else throws), biome as int, top and
        /// empty flags, then, for non-empty chunks, ushort pairs of run length and voxel value
        /// until GetDataLength voxels are set, then the chunk's objects. Runs (3,5),(2,0) set
        /// voxels 0 to 2 to 5 and 3 to 4 to 0.
        /// </summary>
        public static void DecompressData(Chunk chunk, MemoryStream ms)
        {
            if (chunk == null || chunk.gameObject == null) return;
            
            byte version = CUtils.ReadFromStreamByte(ms);
            if(version == 0)
            {
                chunk.BiomeType = (EBiomes) CUtils.ReadFromStreamInt(ms);
                chunk.IsTopChunk = CUtils.ReadFromStreamBool(ms);
                chunk.Empty = CUtils.ReadFromStreamBool(ms);
                if(!chunk.Empty)
                {
                    int length = chunk.GetDataLength();
                    int i = 0;
                    while (i < length)
                    {
                        ushort block_count = CUtils.ReadFromStreamUShort(ms);
                        ushort block_value = CUtils.ReadFromStreamUShort(ms);
                        for (int j = i; j < i + block_count; ++j)
                        {
                            chunk.SetVoxelSimple(j, block_value);
                        }
                        i += block_count;
                    }
                }

                chunk.DeserializeObjects(ms);
            }
            else
            {
                throw new Exception("Illegal version");
            }

            // Once decoding finishes the chunk is marked ready: timeout off, mesh enabled, voxels
            // done.
            chunk.EnableTimeout = false;
            chunk.DisableMesh = false;
            chunk.VoxelsDone = true;
        }
        
        /// <summary>
        /// Writes exactly the layout DecompressData reads. Each run starts at i and counts the
        /// following equal voxels, so voxels 7,7,7,0 become (3,7) then (1,0).
        /// </summary>
        public static MemoryStream CompressData(Chunk chunk)
        {
            MemoryStream result = new MemoryStream();
            
            CUtils.WriteToStream(result, (byte)0);
            CUtils.WriteToStream(result, (int)chunk.BiomeType);
            CUtils.WriteToStream(result, chunk.IsTopChunk);
            CUtils.WriteToStream(result, chunk.Empty);
            if(!chunk.Empty)
            {
                int length = chunk.GetDataLength();
                int i = 0;
                while (i < length)
                {
                    ushort block_count = 1;
                    ushort block_value = chunk.GetVoxelSimple(i);
                    for (int j = i + 1; j < length; ++j)
                    {
                        ushort vox_j = chunk.GetVoxelSimple(j);
                        if (vox_j != block_value) break;
                        ++block_count;
                    }
                    CUtils.WriteToStream(result, block_count);
                    CUtils.WriteToStream(result, block_value);
                    i += block_count;
                }
            }
            
            chunk.SerializeObjects(result);
            // Rewound so a reader starts at the version byte.
            result.Position = 0;
            
            return result;
        }
        
        void WriteChunkData(Index index, MemoryStream data)
        {
            TempChunkData[index.ToString()] = data;
        }

        /// <summary>
        /// Lookup order is pending data, cached region, then storage. Returning false without
        /// calling the fail handler means an asynchronous load was started.
        /// </summary>
        bool GetChunkData(Chunk chunk, out MemoryStream ms)
        {
            ms = null;
            
            string chunkIndex = chunk.ChunkIndex.ToString();
            if (TempChunkData.ContainsKey(chunkIndex))
            {
                ms = TempChunkData[chunkIndex];
                return true;
            }
            else
            {
                Index regionIndex = GetParentRegion(chunk.ChunkIndex);
                MemoryStream[] data;
                if (LoadedRegions.TryGetValue(regionIndex.ToString(), out data))
                {
                    // A null entry means the region file was earlier found missing.
                    if (data == null)
                    {
                        //Region loaded - No Chunk
                        doFailHandler();
                        return false;
                    }
                    else
                    {
                        ms = data[GetChunkRegionIndex(chunk.ChunkIndex)];
                        // An empty slot means the chunk was never saved in that region.
                        if (ms == null || ms.Length == 0)
                        {
                            doFailHandler();
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    string regionpath = GetRegionPath(regionIndex);
                    if (!BaseManager<SGDataManager>.Instance.HasSavegameData(regionpath))
                    {
                        // Caches the region as absent so later chunks in it fail without asking
                        // storage again.
                        LoadedRegions.Add(regionIndex.ToString(), null);
                        doFailHandler();
                        return false;
                    }
                
                    //not started loading
                    BaseManager<SGDataManager>.Instance.LoadSavegameDataAsync(
                        regionpath,
                        Engine.WorldSeed,
                        LoadedChunk,
                        chunk 
                        );
                    // The chunk is passed as extra data so LoadedChunk knows which chunk to fill.
                    return false;
                }
            }
        }

        void doFailHandler()
        {
            if(m_myFailHandler != null)
                m_myFailHandler();
            m_myFailHandler = null;
        }

        /// <summary>
        /// Completion callback of the asynchronous region load.
        /// </summary>
        void LoadedChunk(string relpath, MemoryStream resultData, object additionalData, bool first)
        {
            Chunk chunk = (Chunk)additionalData;
            string myRegionIndex = GetParentRegion(chunk.ChunkIndex).ToString();
            
            if (resultData == null)
            {
                //no chunk data
                doFailHandler();
                return;
            }

            // Region bytes are parsed into the cache only when first is true; other callbacks read
            // the array already stored under the region key.
            if (first)
            {
                fillLoadedRegionWithData(myRegionIndex, resultData);
            }
            
            MemoryStream myChunkData = LoadedRegions[myRegionIndex][GetChunkRegionIndex(chunk.ChunkIndex)];
            if (myChunkData == null || myChunkData.Length == 0)
            {
                //no chunk data
                doFailHandler();
                return;
            }

            myChunkData.Position = 0;
            DecompressData(chunk, myChunkData);
        }

        /// <summary>
        /// Mirrors negative coordinates (-1 to 0, -10 to 9), packs them as z*100+y*10+x and wraps
        /// into 0 to 999. Chunk (3,-2,14) gives y 1, so 1400+10+3 = 1413, wrapped to 413.
        /// </summary>
        static int GetChunkRegionIndex(Index index)
        {
            Index tempIndex = new Index(index.x, index.y, index.z);
            if (tempIndex.x < 0)
                tempIndex.setX(-tempIndex.x - 1);
            if (tempIndex.y < 0)
                tempIndex.setY(-tempIndex.y - 1);
            if (tempIndex.z < 0)
                tempIndex.setZ(-tempIndex.z - 1);
            int myID = tempIndex.z * 100 + tempIndex.y * 10 + tempIndex.x;
            while(myID > 999) myID -= 1000;
            return myID;
        }

        /// <summary>
        /// Synchronous load. Returns true when the region key is already cached, even if its value
        /// is null, so callers also check for null.
        /// </summary>
        static bool LoadRegionData(Index regionIndex)
        {
            string regionIndex_s = regionIndex.ToString();
            if (LoadedRegions.ContainsKey(regionIndex_s))
            {
                return true;
            }
            else
            {
                string regionpath = GetRegionPath(regionIndex);
                if (!BaseManager<SGDataManager>.Instance.HasSavegameData(regionpath))
                {
                    LoadedRegions.Add(regionpath, null);
                    return false;
                }

                MemoryStream result_data = BaseManager<SGDataManager>.Instance.LoadSavegameData(
                    regionpath,
                    Engine.WorldSeed
                );

                if (result_data != null && result_data.Length > 0)
                {
                    fillLoadedRegionWithData(regionIndex_s, result_data);
                    return true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// Region format is 1000 entries, each an int length followed by that many bytes; a zero
        /// length gives an empty stream. The parsed array replaces any cached entry for the key.
        /// </summary>
        static void fillLoadedRegionWithData(string indexString, MemoryStream ms)
        {
            ms.Position = 0;
            MemoryStream[] result_data = new MemoryStream[1000];
            for (int i = 0; i < result_data.Length; ++i)
            {
                int data_length = CUtils.ReadFromStreamInt(ms);
                result_data[i] = new MemoryStream();
                
                if (data_length > 0)
                {
                    CUtils.CopyStream(ms, result_data[i], new byte[4096], data_length);
                }
            }

            LoadedRegions[indexString] = result_data;
        }

        static string GetRegionPath(Index regionIndex)
        {
            return Engine.WorldPath + regionIndex.ToString() + ".chunks";
        }

        /// <summary>
        /// Integer division truncates toward zero, so negatives are shifted by 9 first to get floor
        /// division: -1 gives -10/10 = -1, -10 gives -19/10 = -1, -11 gives -20/10 = -2, and 9
        /// gives 0.
        /// </summary>
        static Index GetParentRegion(Index index)
        {
            Index tempIndex = new Index(index.x, index.y, index.z);
            if (index.x < 0)
                tempIndex.setX(tempIndex.x - 9);
            if (index.y < 0)
                tempIndex.setY(tempIndex.y - 9);
            if (index.z < 0)
                tempIndex.setZ(tempIndex.z - 9);

            int newx = tempIndex.x / 10;
            int newy = tempIndex.y / 10;
            int newz = tempIndex.z / 10;

            return new Index(newx, newy, newz);
        }

        /// <summary>
        /// Builds 1000 zero lengths so parsing yields 1000 empty slots; nothing is written to
        /// storage here.
        /// </summary>
        static void CreateEmptyRegionFile(Index index)
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < 1000; ++i)
            {
                CUtils.WriteToStream(ms, 0);
            }

            ms.Position = 0;
            fillLoadedRegionWithData(index.ToString(), ms);
        }
        
        /// <summary>
        /// Coroutine in three phases: compress dirty chunks, merge pending streams into regions,
        /// serialize every cached region. Between items it yields a frame when work exceeds
        /// 1/70*0.8 seconds, about 11.4 ms.
        /// </summary>
        public static IEnumerator SaveAllChunks()
        {
            //--------------------------
            //Saving every Chunk Blocks + Region data
            //--------------------------
            
            if (!Engine.SaveVoxelData)
            {
                UnityEngine.Debug.LogWarning("Voxel-Engine: Saving is disabled. You can enable it in the Engine Settings.");
                yield break;
            }

            // Returns before setting the flag, so a disabled or concurrent call leaves state
            // untouched.
            if (SavingChunks) yield break;
            
            Stopwatch m_WorkTimer = new Stopwatch();
            float m_maxTimePerFrame = 1 / 70f * 0.8f;

            SavingChunks = true;
            
            yield return new WaitForEndOfFrame();
            m_WorkTimer.Start();
            
            
            // 1. - Create Temporary Chunk data
            List<Chunk> chunksToSave = new List<Chunk>(ChunkManagerMP.ListChunks.Values);
            foreach (Chunk chunk in chunksToSave)
            {
                // Skips entries that compare equal to null, such as chunks destroyed during an
                // earlier yield.
                if (chunk == null) continue;
                chunk.gameObject.GetComponent<ChunkDataFiles>().SaveData();
                if(m_WorkTimer.Elapsed.TotalSeconds > m_maxTimePerFrame)
                {
                    yield return new WaitForEndOfFrame();
                    m_WorkTimer.Stop();
                    m_WorkTimer.Reset();
                    m_WorkTimer.Start();
                }
            }

            
            // 2. - Copy Temporary Chunk data to Region Data
            write_TempChunkData = new Dictionary<string, MemoryStream>(TempChunkData);
            TempChunkData.Clear();
            foreach (string chunkString in write_TempChunkData.Keys)
            {
                Index chunkIndex = Index.FromString(chunkString);
                Index regionIndex = GetParentRegion(chunkIndex);
                string regionString = regionIndex.ToString();
                // Missing or absent regions get a blank 1000-slot region, so the slot assignment
                // below has an array.
                if (!LoadRegionData(regionIndex) || LoadedRegions[regionString] == null)
                {
                    CreateEmptyRegionFile(regionIndex);
                }

                int chunkRegionIndex = GetChunkRegionIndex(chunkIndex);

                // Other slots keep their loaded data, because the whole region is rewritten.
                LoadedRegions[regionString][chunkRegionIndex] = write_TempChunkData[chunkString];
                
                if(m_WorkTimer.Elapsed.TotalSeconds > m_maxTimePerFrame)
                {
                    yield return new WaitForEndOfFrame();
                    m_WorkTimer.Stop();
                    m_WorkTimer.Reset();
                    m_WorkTimer.Start();
                }
            }

            
            // 3. - Copy Region data into SGData
            foreach (string regionIndex in new List<string>(LoadedRegions.Keys))
            {
                AddRegionSaveRequest(regionIndex);
                if(m_WorkTimer.Elapsed.TotalSeconds > m_maxTimePerFrame)
                {
                    yield return new WaitForEndOfFrame();
                    m_WorkTimer.Stop();
                    m_WorkTimer.Reset();
                    m_WorkTimer.Start();
                }
            }

            // Cleared so later loads read regions back from storage.
            LoadedRegions.Clear();

            SavingChunks = false;
            
            UnityEngine.Debug.Log("Voxel-Engine: World saved successfully.");
        }
        
        /// <summary>
        /// Same phases without yields; it neither checks nor sets SavingChunks.
        /// </summary>
        public static void SaveAllChunksInstant()
        {
            //--------------------------
            //Saving every Chunk Blocks + Region data
            //--------------------------
            
            if (!Engine.SaveVoxelData)
            {
                UnityEngine.Debug.LogWarning("Voxel-Engine: Saving is disabled. You can enable it in the Engine Settings.");
                return;
            }
            
            // 1. - Create Temporary Chunk data
            foreach (Chunk chunk in ChunkManagerMP.ListChunks.Values)
            {
                chunk.gameObject.GetComponent<ChunkDataFiles>().SaveData();
            }
            
            // 2. - Copy Temporary Chunk data to Region Data and Save Files
            WriteLoadedChunksInstant();
            
            UnityEngine.Debug.Log("Voxel-Engine: World saved successfully. (Instant)");
        }
        
        public static void WriteLoadedChunksInstant()
        {
            // Merges pending streams into regions, queues every cached region for saving, then
            // empties both caches.
            foreach (string chunkString in TempChunkData.Keys)
            {
                Index chunkIndex = Index.FromString(chunkString);
                Index regionIndex = GetParentRegion(chunkIndex);
                string regionString = regionIndex.ToString();
                if (!LoadRegionData(regionIndex) || LoadedRegions[regionString] == null)
                {
                    CreateEmptyRegionFile(regionIndex);
                }

                int chunkRegionIndex = GetChunkRegionIndex(chunkIndex);

                LoadedRegions[regionString][chunkRegionIndex] = TempChunkData[chunkString];
            }

            TempChunkData.Clear();
            foreach (string regionIndex in LoadedRegions.Keys)
            {
                AddRegionSaveRequest(regionIndex);
            }

            LoadedRegions.Clear();
        }

        /// <summary>
        /// Writes each slot as int length plus bytes, the layout fillLoadedRegionWithData reads.
        /// Each stream is rewound first because earlier reads moved its position.
        /// </summary>
        static void AddRegionSaveRequest(string regionIndex)
        {
            MemoryStream[] ms = LoadedRegions[regionIndex];
            // A null region has no slots to write.
            if(ms == null) return; //Never loaded and no changes detected.

            MemoryStream data = new MemoryStream();
            foreach (MemoryStream stream in ms)
            {
                stream.Position = 0;
                CUtils.WriteToStream(data, (int)stream.Length);

                if (stream.Length > 0)
                {
                    CUtils.CopyStream(stream, data, new byte[4096]);
                }
            }

            BaseManager<SGDataManager>.Instance.SaveSavegameDataAsync(
                GetRegionPath(Index.FromString(regionIndex)),
                true,
                Engine.WorldSeed,
                data
                );
        }
    }
}
