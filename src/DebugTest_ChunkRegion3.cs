/*
 * Initializes world generation and spawns the chunks at (2,0,0) and (0,0,0). When PortingScreen is
 * set, it also activates MainObject and moves it twenty times, WaitTime seconds apart, to a point
 * from CUtils.GetRandomizedCirclePoint around (0, Height, 0) with Radius.
 */
using System.Collections;
using System.Collections.Generic;
using Uniblocks;
using UnityEngine;
using UnityEngine.Networking;

public class DebugTest_ChunkRegion3 : MonoBehaviour
{
    public GameObject MainObject;

    public bool PortingScreen;

    public float Radius = 100f;
    public float WaitTime = 3f;
    public float Height = 5f;

    private void Start()
    {
        TalDoriaWorldGen.Init();

        if (PortingScreen)
        {
            MainObject.SetActive(true);
            StartCoroutine(work());
        }

        StartCoroutine(test());
    }

    private IEnumerator work()
    {
        for (int i = 0; i < 20; i++)
        {
            this.MainObject.transform.position = CUtils.GetRandomizedCirclePoint(new Vector3(0, Height, 0f), Radius);

            yield return new WaitForSeconds(WaitTime);
        }
    }

    private IEnumerator test()
    {
        ChunkManagerMP.SpawnChunk(new Index(2, 0, 0));
        ChunkManagerMP.SpawnChunk(new Index(0, 0, 0));

        yield return new WaitForSeconds(1f);
    }
}
