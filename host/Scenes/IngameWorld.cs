// The Ingame scene's world part: the voxel engine, the chunk manager with its chunk prefab, and the day/night cycles.
using System;
using UnityEngine;
using Uniblocks;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameWorld()
        {
            Make<Engine>("Engine");

            // The chunk prefab sits active inside an inactive holder, as a scene-held prefab reference does.
            GameObject holder = Make("ChunkPrefab");
            holder.SetActive(false);
            GameObject chunk = Make("Chunk", holder.transform);
            chunk.transform.localScale = Vector3.one * CGlobals.BIOMES_CHUNK_BLOCK_SIZE;
            Chunk c = chunk.AddComponent<Chunk>();
            c.MeshContainer = Make("MeshContainer", chunk.transform);
            c.ChunkCollider = Make("ChunkCollider", chunk.transform);
            c.ChunkCollider.layer = LayerMask.NameToLayer("World"); // the layer of the ground, aim and line-of-sight rays
            chunk.AddComponent<ChunkDataFiles>();
            chunk.AddComponent<TalDoriaChunkGenerator>();
            Make<ChunkManagerMP>("ChunkManager").PrefabChunk = chunk;

            // One cycle child per EDayNightCycles name, each with its sky (a running day) and the sun/moon shaft objects.
            Transform cycles = Make<DayNightCycle>("DayNightCycle").transform;
            foreach (EDayNightCycles cycle in Enum.GetValues(typeof(EDayNightCycles)))
            {
                if (cycle == EDayNightCycles.None) continue;
                AzureSkyController sky = Make<AzureSkyController>(cycle.ToString(), cycles);
                sky.Azure_DayCycle = 24f;
                Make("Shaft", Make("SunLight", sky.transform).transform);
                Make("Shaft", Make("MoonLight", sky.transform).transform);
            }
        }
    }
}
