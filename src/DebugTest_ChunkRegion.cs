/*
 * Tests saving and reloading chunks. The code builds a list of chunk indices around the origin and
 * spawns them one at a time, each only after the chunk spawned before it reports its voxels done.
 * It then saves the world, flags every loaded chunk for removal and, after a wait, spawns the same
 * indices again from the backup list. Both lists are filled identically, so the second pass
 * replays the first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Uniblocks;

public class DebugTest_ChunkRegion : MonoBehaviour
{
    private List<Index> chunks;
    private List<Index> backupchunks;

    /// <summary>
    /// The chunk spawned most recently; the next spawn waits until its voxels are done.
    /// </summary>
    private Chunk m_lastChunk;

    private void Awake()
    {
        TalDoriaWorldGen.Init();
    }

    private void Start()
    {
        createChunkList(1);

        StartCoroutine(spawnChunks());
    }

    private IEnumerator spawnChunks()
    {
        UnityEngine.Debug.Log("SpawnChunks starting in 1s");
        yield return new WaitForSeconds(1f);

        m_lastChunk = null;

        while (chunks.Count > 0)
        {
            // At most one chunk generates at a time; the end-of-frame yield keeps polling until
            // the previous chunk is finished.
            if (m_lastChunk == null || m_lastChunk.VoxelsDone)
            {
                Index element = chunks[0];
                chunks.RemoveAt(0);

                UnityEngine.Debug.Log("Spawn chunk " + element);

                m_lastChunk = ChunkManagerMP.SpawnChunk(element);
            }

            yield return new WaitForEndOfFrame();
        }

        UnityEngine.Debug.Log("Chunks spawned. Start saving!");

        // save activity

        yield return new WaitForSeconds(1f);
        Uniblocks.Engine.SaveWorld();

        // destroy activity
        yield return new WaitForSeconds(5f);

        // Every chunk in the manager's list is flagged, not just the ones spawned here.
        foreach (Uniblocks.Chunk chunk in ChunkManagerMP.ListChunks.Values)
        {
            chunk.FlagToRemove();
        }

        UnityEngine.Debug.Log("All chunks get destroyed now.");

        yield return new WaitForSeconds(5f);

        // restart spawning
        UnityEngine.Debug.Log("All chunks get destroyed now. Restart spawning");
        yield return new WaitForSeconds(1f);

        m_lastChunk = null;

        while (backupchunks.Count > 0)
        {
            if (m_lastChunk == null || m_lastChunk.VoxelsDone)
            {
                Index element = backupchunks[0];
                backupchunks.RemoveAt(0);

                UnityEngine.Debug.Log("Spawn chunk " + element);

                m_lastChunk = ChunkManagerMP.SpawnChunk(element);
            }

            yield return new WaitForEndOfFrame();
        }

        UnityEngine.Debug.Log("Chunks spawned. Start saving!");
    }

    private void createChunkList(int distance)
    {
        chunks = new List<Index>();
        backupchunks = new List<Index>();

        int radius = distance;
        int sqrRadius = radius * radius;
        int flatness = 2;

        // With distance 1, i takes 0 and 1; Contains drops indices already added for i = 0.
        // Columns with x²+z² > 1 are skipped, leaving the origin and (±1,y,0), (0,y,±1) for y from
        // -1 to 1: 15 indices. Flatness 2 only trims layers once the radius exceeds 2.
        for (int i = 0; i <= radius; i++)
            for (int x = -i; x <= i; x++)
            {
                for (int y = -i; y <= i; y++)
                {
                    if (Mathf.Abs(y) > flatness)
                        continue;

                    for (int z = -i; z <= i; z++)
                    {
                        if ((x * x) + (z * z) > sqrRadius)
                            continue;

                        Index i1 = new Index(x, y, z);

                        if (!chunks.Contains(i1))
                        {
                            chunks.Add(i1);
                            backupchunks.Add(i1);
                        }
                    }
                }
            }
    }
}
