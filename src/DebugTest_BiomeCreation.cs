/*
 * Shows biome generation step by step with primitive cubes. Start seeds the world generator and
 * queues the origin and its eight neighbours, with (-1,1) last. Each time nextStep is set in the
 * inspector, Update takes the next queued coordinate, fetches the biome there and starts a
 * coroutine. The coroutine draws each biome not yet drawn as a ground cube, adds small cubes for
 * its entrances and logs them. m_generating keeps a single coroutine running; the coroutine clears
 * both flags when it ends, so every step needs nextStep set again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugTest_BiomeCreation : MonoBehaviour
{
    public bool nextStep;
    public int WorldSeed;

    Dictionary<string, WorldBiomeBase> m_allBiomes;
    List<string> m_generatedList;

    /// <summary>
    /// Coordinates still to be fetched, consumed from the front one per step.
    /// </summary>
    public List<Index2D> m_steps;

    bool m_generating;

    private void Start()
    {
        Uniblocks.Engine.WorldSeed = WorldSeed;
        TalDoriaWorldGen.Init();

        m_allBiomes = new Dictionary<string, WorldBiomeBase>();

        m_generatedList = new List<string>();
        m_steps = new List<Index2D>();

        m_steps.Add(new Index2D(0, 0));

        for (int y = -1; y <= 1; y++)
            for (int x = -1; x <= 1; x++)
            {
                if (x == 0 && y == 0)
                    continue;

                // (-1,1) is left out of the loop and appended after it, so it is the final step.
                if (x == -1 && y == 1)
                    continue;

                m_steps.Add(new Index2D(x, y));
            }
        m_steps.Add(new Index2D(-1, 1));

    }

    private void Update()
    {
        if (nextStep && !m_generating && m_steps.Count > 0)
        {
            m_generating = true;

            createBiomeAt(m_steps[0].X, m_steps[0].Y);
            m_steps.RemoveAt(0);
            StartCoroutine(generateBiomes());
        }
    }

    private void createBiomeAt(int x, int y)
    {
        addBiome(x, y);
    }

    private void loadAround(int x, int y)
    {
        for (int Y = -1; Y <= 1; Y++)
            for (int X = -1; X <= 1; X++)
            {
                if (X == 0 && Y == 0)
                    continue;

                addBiome(x + X, y + Y);
            }
    }

    private void addBiome(int x, int y)
    {
        // The key is "x_y", for example "-1_1" for (-1,1); a coordinate that is already present is
        // never fetched again.
        string key = x + "_" + y;

        if (m_allBiomes.ContainsKey(key))
            return;

        // The result may be null; generateBiomes skips null entries, but the key is still stored,
        // so that coordinate is not retried.
        WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt(new Index2D(x, y));

        m_allBiomes.Add(key, biome);
    }

    private IEnumerator generateBiomes()
    {
        Debug.Log("Seed: " + TalDoriaWorldGen.WorldSeed);
        yield return new WaitForSeconds(2f);

        // Each biome takes a cell of groundSize + 2 * entranceSize = 1.2 units, so biome (1,-1) is
        // centred at x = 1.2, z = -1.2, leaving a 0.2 gap between neighbours for entrance cubes.
        float groundSize = 1f;
        float entranceSize = 0.1f;

        foreach (var keyValuePair in m_allBiomes)
        {
            // Keys drawn earlier are skipped, so a later step adds cubes only for newly fetched
            // biomes.
            if (keyValuePair.Value == null || m_generatedList.Contains(keyValuePair.Key))
                continue;

            m_generatedList.Add(keyValuePair.Key);

            // The position comes from the biome's own BiomeCoord, not from the dictionary key.
            int x = keyValuePair.Value.BiomeCoord.X;
            int y = keyValuePair.Value.BiomeCoord.Y;

            GameObject ground = createCube(new Vector3(x * (groundSize + 2 * entranceSize), 0, y * (groundSize + 2 * entranceSize)), groundSize);

            MeshRenderer renderer = ground.GetComponent<MeshRenderer>();

            // Middleages biomes are yellow; every other type is green.
            renderer.material.color = keyValuePair.Value.BiomeType == EBiomes.Middleages ? Color.yellow : Color.green;

            string targets = string.Empty;

            if (keyValuePair.Value.hasEntranceAt(EDirection.North))
            {
                // Entrance cubes sit one unit up, offset 0.5 + 0.05 = 0.55 from the ground centre
                // towards their side: north is +z, east +x, south -z, west -x.
                GameObject entranceNorth = createCube(new Vector3(x * (groundSize + 2 * entranceSize), groundSize, y * (groundSize + 2 * entranceSize) + 0.5f * groundSize + 0.5f * entranceSize), entranceSize);
                // Parenting to the ground cube keeps each entrance grouped under its biome in the
                // hierarchy.
                entranceNorth.transform.SetParent(ground.transform);
                targets += "N";
            }
            if (keyValuePair.Value.hasEntranceAt(EDirection.East))
            {
                GameObject entranceEast = createCube(new Vector3(x * (groundSize + 2 * entranceSize) + 0.5f * groundSize + 0.5f * entranceSize, groundSize, y * (groundSize + 2 * entranceSize)), entranceSize);
                entranceEast.transform.SetParent(ground.transform);
                targets += "E";
            }
            if (keyValuePair.Value.hasEntranceAt(EDirection.South))
            {
                GameObject entranceSouth = createCube(new Vector3(x * (groundSize + 2 * entranceSize), groundSize, y * (groundSize + 2 * entranceSize) - 0.5f * groundSize - 0.5f * entranceSize), entranceSize);
                entranceSouth.transform.SetParent(ground.transform);
                targets += "S";
            }
            if (keyValuePair.Value.hasEntranceAt(EDirection.West))
            {
                GameObject entranceWest = createCube(new Vector3(x * (groundSize + 2 * entranceSize) - 0.5f * groundSize - 0.5f * entranceSize, groundSize, y * (groundSize + 2 * entranceSize)), entranceSize);
                entranceWest.transform.SetParent(ground.transform);
                targets += "W";
            }

            Debug.Log("[" + x + "," + y + "] Entraces at [" + targets + "]");
        }

        // Clearing both flags lets Update run the next queued step once nextStep is set again.
        nextStep = false;
        m_generating = false;
    }

    private GameObject createCube(Vector3 position, float size)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);

        go.transform.position = position;
        go.transform.localScale = Vector3.one * size;

        return go;
    }
}
