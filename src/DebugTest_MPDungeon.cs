/*
 * Tests a dungeon's multiplayer serialization: it generates a dungeon from a jungle biome with
 * seed 1106, serializes it, then rebuilds an instance of the same concrete type through its
 * (stream, bool) constructor and logs both serialized lengths.
 */
using System;
using System.IO;
using UnityEngine;

public class DebugTest_MPDungeon : MonoBehaviour
{

    private void Start()
    {
        TalDoriaWorldGen.Init();

        WorldBiomeJungleMaya biome = new WorldBiomeJungleMaya(0, 0, 1, new bool[] { true, true, true, true });

        DungeonGeneratorBase dungeon = biome.generateDungeon(CUtils.getSystemRandom(1106), "406");

        dungeon.DoGeneration();
        MemoryStream stream = new MemoryStream();
        dungeon.SerializeMP(stream);

        Debug.Log("BEFORE: " + stream.Length);

        // Writing leaves the stream at its end, so it must be rewound before the constructor reads
        // from it.
        stream.Position = 0;
        DungeonGeneratorBase dungeon2 = (DungeonGeneratorBase)Activator.CreateInstance(dungeon.GetType(), new object[] { stream, true });
        stream = new MemoryStream();
        dungeon2.SerializeMP(stream);

        Debug.Log("AFTER: " + stream.Length);
    }
}
