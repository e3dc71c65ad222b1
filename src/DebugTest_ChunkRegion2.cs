/*
 * Spawns a flat square of chunks in the single layer at height Y, (2·Range+1)² of them centred on
 * the inspector's X and Z, then waits three seconds and queues every chunk for an immediate save.
 * For example, Range 1 around (0,0,0) spawns nine chunks, from (-1,0,-1) to (1,0,1).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugTest_ChunkRegion2 : MonoBehaviour
{
    public int X;
    public int Y;
    public int Z;
    public int Range;

    private void Start()
    {
        TalDoriaWorldGen.Init();

        StartCoroutine(spawnRoutine());
    }

    private IEnumerator spawnRoutine()
    {
        UnityEngine.Debug.Log("SpawnChunks starting in 1s");
        yield return new WaitForSeconds(1f);

        for (int x = -Range; x <= Range; x++)
            for (int y = 0; y <= 0; y++)
                for (int z = -Range; z <= Range; z++)
                {
                    ChunkManagerMP.SpawnChunk(X + x, Y + y, Z + z);
                }

        UnityEngine.Debug.Log("Finished spawning chunks. Saving chunks in 3s");
        yield return new WaitForSeconds(3f);

        Uniblocks.ChunkDataFiles.SaveAllChunksInstant();
        UnityEngine.Debug.Log("Chunks are queued to be saved...");
    }
}
