/*
 * Holds a square height field and per-column top block IDs for one biome, with bounds-checked
 * access where out-of-range reads give 0. Heights set through setForcedHeight are also recorded in
 * a dictionary, and only those entries are serialized. Reading them back replays them into the
 * height field, so plain setHeight values and top blocks start empty after a load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BiomeVoxelMap : ISerializable
{
    private static int VOXELS = CGlobals.BIOMES_CHUNKS_PER_SIDE * Uniblocks.Engine.ChunkSideLength;

    private float[,] HeightMap;
    /// <summary>
    /// Keyed by y * VOXELS + x; for example, (5, 2) maps to 2 * VOXELS + 5.
    /// </summary>
    private Dictionary<int, UInt16> TopBlockList;
    private Dictionary<Index2D, float> m_forcedHeights;

    public BiomeVoxelMap()
    {
        HeightMap = new float[VOXELS, VOXELS];
        TopBlockList = new Dictionary<int, UInt16>();
        m_forcedHeights = new Dictionary<Index2D, float>();
    }

    public BiomeVoxelMap(MemoryStream ms) : this()
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == (byte)0)
        {
            int count = CUtils.ReadFromStreamInt(ms);
            for (int i = 0; i < count; i++)
            {
                Index2D c = new Index2D(CUtils.ReadFromStreamUShort(ms), CUtils.ReadFromStreamUShort(ms));
                float v = CUtils.ReadFromStreamFloat(ms);
                // Add throws if the stream repeats a coordinate, whereas setForcedHeight
                // overwrites.
                m_forcedHeights.Add(c, v);
                setHeight(c.X, c.Y, v);
            }
        }
        else
        {
            throw new Exception("Illegal version");
        }
    }

    public bool hasHeight(int x, int y)
    {
        // Zero, negative and out-of-range heights all count as no height.
        return getHeight(x, y) > 0;
    }

    public float getHeight(int x, int y)
    {
        if ((x < 0) || (y < 0)
            || (x >= HeightMap.GetLength(0)) || (y >= HeightMap.GetLength(1)))
            return 0;

        return HeightMap[x, y];
    }

    public void setHeight(int x, int y, float value)
    {
        if ((x < 0) || (y < 0)
            || (x >= HeightMap.GetLength(0)) || (y >= HeightMap.GetLength(1)))
            return;
        HeightMap[x, y] = value;
    }

    public void setForcedHeight(int x, int y, float value)
    {
        setHeight(x, y, value);
        // The dictionary entry is kept even when (x, y) lies outside the height field and
        // setHeight ignored it.
        m_forcedHeights[new Index2D(x, y)] = value;
    }

    public bool tryGetTopBlock(int x, int y, out ushort block)
    {
        return TopBlockList.TryGetValue(y * VOXELS + x, out block);
    }

    public void setTopBlock(int x, int y, ushort value)
    {
        int key = y * VOXELS + x;
        if (!TopBlockList.ContainsKey(key))
            TopBlockList.Add(key, value);
        else
            TopBlockList[key] = value;
    }

    // This is not needed if all height values are set forced in the current implementation
    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_forcedHeights.Count);
        foreach (var pair in m_forcedHeights)
        {
            // Coordinates are stored as UInt16, so only values in 0..65535 round-trip unchanged.
            CUtils.WriteToStream(ms, (UInt16)pair.Key.X);
            CUtils.WriteToStream(ms, (UInt16)pair.Key.Y);
            CUtils.WriteToStream(ms, pair.Value);
        }
    }
}
