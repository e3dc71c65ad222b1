/*
 * Saves a jungle biome and loads it back: Start builds one at the origin with all four flags set,
 * serializes it, logs the byte count and starts an asynchronous save. After two seconds the
 * coroutine loads the file. OnFinished rebuilds the biome from the loaded stream and logs its
 * re-serialized size, so the two lengths can be compared.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DebugTest_Biome : MonoBehaviour
{
    private void Start()
    {
        BaseManager<SGDataManager>.createInstance();

        TalDoriaWorldGen.Init();

        WorldBiomeJungleMaya wborg = new WorldBiomeJungleMaya(0, 0, 1, new bool[] { true, true, true, true });

        MemoryStream ms = new MemoryStream();

        wborg.Serialize(ms);

        Debug.Log("BEFORE: " + ms.Length);

        BaseManager<SGDataManager>.Instance.SaveSavegameDataAsync("test.biome", false, null, ms);

        StartCoroutine(test());
    }

    private IEnumerator test()
    {
        // A fixed delay gives the asynchronous save started in Start time to finish before loading
        // begins; nothing else puts the two in order.
        yield return new WaitForSeconds(2);

        Debug.Log("Start loading");
        BaseManager<SGDataManager>.Instance.LoadSavegameDataAsync("test.biome", null, OnFinished, null);
    }

    void OnFinished(string relPath, MemoryStream resultData, object additionalData, bool first)
    {
        Debug.Log("Load finished - " + resultData.Length);

        WorldBiomeJungleMaya wborg = new WorldBiomeJungleMaya(resultData);

        MemoryStream ms = new MemoryStream();

        wborg.Serialize(ms);

        Debug.Log("AFTER: " + ms.Length);
    }
}
