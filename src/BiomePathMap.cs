/*
 * Builds a coarse boolean map of winding paths inside one biome and clears room for them in a
 * shared BiomeObjectMap. Generate picks a jittered centre and marks it and every non-zero
 * entrance. GenerateWay then splits each centre-to-entrance segment at a randomly displaced
 * midpoint, stamping a disc of path cells and blocked object cells at each split, until segments
 * are shorter than 0.75 world units. World coordinates become map cells by dividing by 0.75. Only
 * the path grid is serialized, so a map read back can be queried but needs Generate before
 * GenerateWay.
 */
using System;
using System.IO;
using UnityEngine;


public class BiomePathMap : ISerializable
{
    /// <summary>
    /// Indexed by map cell; one cell spans 0.75 world units on each axis.
    /// </summary>
    private bool[,] m_pathMap;
    private BiomeObjectMap m_objectMap;
    private int m_pathSize;
    private int m_pathSizeSqr;
    private int m_pathDistance;
    private int m_pathDistanceSqr;
    private float m_pathMinDistance;
    private float m_pathBorder;

    public BiomePathMap()
    {
        // 1/0.75f = 4/3 faktor
        m_pathMap = new bool[Uniblocks.Engine.ChunkSideLength * CGlobals.BIOMES_CHUNKS_PER_SIDE + 1, Uniblocks.Engine.ChunkSideLength * CGlobals.BIOMES_CHUNKS_PER_SIDE + 1];
    }

    public BiomePathMap(MemoryStream ms) : this()
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == (byte)0)
        {
            for (int j = 0; j < m_pathMap.GetLength(1); j++)
            {
                for (int i = 0; i < m_pathMap.GetLength(0); i++)
                {
                    m_pathMap[i, j] = CUtils.ReadFromStreamBool(ms);
                }
            }
        }
        else
        {
            throw new Exception("Illegal version");
        }
    }

    public void Generate(System.Random rnd, Vector2[] entrances, int pathSize, BiomeObjectMap objectMap, int pathDistance)
    {
        m_objectMap = objectMap;
        m_pathSize = pathSize;
        m_pathSizeSqr = pathSize * pathSize;
        m_pathDistance = pathDistance;
        m_pathDistanceSqr = pathDistance * pathDistance;
        // Recursion stops below m_pathMinDistance in world units. The border of 7.875 world units
        // is 10.5 map cells, the margin that the stamp in GenerateWay has for its direct,
        // unchecked writes into m_pathMap.
        m_pathMinDistance = 0.75f;
        m_pathBorder = 63f / 8;

        Vector2 center = new Vector2(CUtils.getRandomPoint(rnd, TalDoriaWorldGen.BiomeSideSize * 0.5f, TalDoriaWorldGen.BiomeSideSize * 0.25f), CUtils.getRandomPoint(rnd, TalDoriaWorldGen.BiomeSideSize * 0.5f, TalDoriaWorldGen.BiomeSideSize * 0.25f));
        m_pathMap[TransformWorld2MapPoint(center.x), TransformWorld2MapPoint(center.y)] = true;

        // Zero vectors are skipped here and in the loop below, so both loops agree on which
        // entrances exist, and all entrance cells are marked before any way is drawn.
        foreach (var entrance in entrances)
            if (entrance != Vector2.zero)
                m_pathMap[TransformWorld2MapPoint(entrance.x), TransformWorld2MapPoint(entrance.y)] = true;

        foreach (var entrance in entrances)
            if (entrance != Vector2.zero)
                GenerateWay(rnd, center, entrance);
    }

    /// <summary>
    /// Counts true cells in the 3x3 block around (x, y), the centre included and off-map cells
    /// skipped. With diagonal false, only the centre and its four edge neighbours count, so the
    /// result is at most 5.
    /// </summary>
    private int calcNeighbours(bool[,] map, int x, int y, bool diagonal)
    {
        int result = 0;
        for (int cy = y - 1; cy <= y + 1; cy++)
            for (int cx = x - 1; cx <= x + 1; cx++)
            {
                if (cx < 0 || cx >= map.GetLength(0) || cy < 0 || cy >= map.GetLength(1))
                    continue;
                if (!diagonal && cy != y && cx != x)
                    continue;
                if (map[cx, cy])
                    result++;
            }
        return result;
    }

    /// <summary>
    /// Sets exactly the cells that calcNeighbours would count, changing the given map in place and
    /// returning that same array.
    /// </summary>
    private bool[,] setNeighbours(bool[,] map, int x, int y, bool diagonal)
    {
        for (int cy = y - 1; cy <= y + 1; cy++)
            for (int cx = x - 1; cx <= x + 1; cx++)
            {
                if (cx < 0 || cx >= map.GetLength(0) || cy < 0 || cy >= map.GetLength(1))
                    continue;
                if (!diagonal && cy != y && cx != x)
                    continue;
                map[cx, cy] = true;
            }
        return map;
    }

    public void GenerateWay(System.Random rnd, Vector2 a, Vector2 b)
    {
        a = new Vector2(Mathf.Clamp(a.x, m_pathBorder, TalDoriaWorldGen.BiomeSideSize - m_pathBorder), Mathf.Clamp(a.y, m_pathBorder, TalDoriaWorldGen.BiomeSideSize - m_pathBorder));
        b = new Vector2(Mathf.Clamp(b.x, m_pathBorder, TalDoriaWorldGen.BiomeSideSize - m_pathBorder), Mathf.Clamp(b.y, m_pathBorder, TalDoriaWorldGen.BiomeSideSize - m_pathBorder));
        float distance = Vector2.Distance(a, b);
        if (distance < m_pathMinDistance) // Needed for memory limit
            return;

        // The midpoint is displaced with a spread of a quarter of the segment length on each axis
        // and then pulled back inside the border. Recursing on a–r and b–r bends the path at every
        // level while the pieces shrink.
        Vector2 r = new Vector2(CUtils.getRandomPoint(rnd, 0.5f * (a.x + b.x), distance * 0.25f), CUtils.getRandomPoint(rnd, 0.5f * (a.y + b.y), distance * 0.25f));
        if (r.x < m_pathBorder)
            r = new Vector2(m_pathBorder, r.y);
        if (r.x > TalDoriaWorldGen.BiomeSideSize - m_pathBorder)
            r = new Vector2(TalDoriaWorldGen.BiomeSideSize - m_pathBorder, r.y);
        if (r.y < m_pathBorder)
            r = new Vector2(r.x, m_pathBorder);
        if (r.y > TalDoriaWorldGen.BiomeSideSize - m_pathBorder)
            r = new Vector2(r.x, TalDoriaWorldGen.BiomeSideSize - m_pathBorder);

        int dx = TransformWorld2MapPoint(r.x);
        int dy = TransformWorld2MapPoint(r.y);

        // Optimized method - instead of looping through all chunks of the incomplete map, only the necessary chunks are drawn
        int max = Mathf.Max(m_pathDistance, m_pathSize);
        int maxSqr = max * max;
        for (int cy = -max; cy <= max; cy++)
            for (int cx = -max; cx <= max; cx++)
            {
                int distSqr = cx * cx + cy * cy;
                // This test is strict. With pathSize 2 and pathDistance 3, max is 3 and cells up
                // to distSqr 8 are visited. So blocking reaches distSqr 8, not 9, even though 9
                // equals m_pathDistanceSqr, and path cells reach distSqr 4.
                if (distSqr >= maxSqr)
                    continue;

                // Path free space
                if (distSqr <= m_pathDistanceSqr)
                    m_objectMap.blockVoxel(dx + cx, dy + cy);

                // Path cells use map coordinates directly, while the blockVoxel call above doubles
                // the same coordinates into the object map's 2x2 raster.
                if (distSqr <= m_pathSizeSqr)
                    m_pathMap[dx + cx, dy + cy] = true;
            }

        // Each half recurses from its end toward r, and the fixed end is clamped again on entry.
        // Depth grows with distance, because splitting goes on until the pieces fall below
        // m_pathMinDistance.
        GenerateWay(rnd, a, r);
        GenerateWay(rnd, b, r);
    }

    public bool isPathAt(float x, float y)
    {
        // The cast truncates toward zero, so inputs just above -0.75 up to just below 0.75 all
        // land in cell 0. Inputs at -0.75 or below leave the map and read as no path.
        int rx = (int)TransformWorld2MapCoord(x);
        int ry = (int)TransformWorld2MapCoord(y);
        if (rx < 0 || rx >= m_pathMap.GetLength(0) || ry < 0 || ry >= m_pathMap.GetLength(1))
            return false;

        return m_pathMap[rx, ry];
    }

    public UInt16 getNeighbourID(float x, float y)
    {
        int rx = (int)TransformWorld2MapCoord(x);
        int ry = (int)TransformWorld2MapCoord(y);
        // Example: path cells only at (rx-1, ry) and (rx, ry+1) give gradient (-1, 1) and ID 2.
        // Opposite neighbours cancel, so a straight run through the cell gives 0 on that axis and
        // ID 0.
        Index2D gradient = getGradient(rx, ry);

        if (gradient.X == -1)
        {
            if (gradient.Y == -1)
                return 1;
            else if (gradient.Y == 1)
                return 2;
        }
        else if (gradient.X == 1)
        {
            if (gradient.Y == 1)
                return 3;
            else if (gradient.Y == -1)
                return 4;
        }
        return 0;
    }

    private Index2D getGradient(int dx, int dy)
    {
        int x = 0;
        int y = 0;

        // Only the four edge neighbours are read; the cell itself is ignored, and internIsAt
        // treats off-map cells as empty.
        if (internIsAt(dx, dy + 1))
            y++;
        if (internIsAt(dx + 1, dy))
            x++;
        if (internIsAt(dx, dy - 1))
            y--;
        if (internIsAt(dx - 1, dy))
            x--;

        return new Index2D(x, y);
    }

    private bool internIsAt(int dx, int dy)
    {
        if (dx < 0 || dx >= m_pathMap.GetLength(0) || dy < 0 || dy >= m_pathMap.GetLength(1))
            return false;

        return m_pathMap[dx, dy];
    }

    private int TransformWorld2MapPoint(float x)
    {
        return (int)TransformWorld2MapCoord(x);
    }

    private float TransformWorld2MapCoord(float x)
    {
        return x / 0.75f;
    }

    /// <summary>
    /// Converts a path-map cell to the first cell of its 2x2 block in the object map, the same
    /// doubling that blockVoxel applies.
    /// </summary>
    private int TransformMapCoord2RasterCoord(int x)
    {
        return x * 2;// 2x2 raster;
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        // Uses the same row-major order as the stream constructor. The generation parameters and
        // the object map are not written.
        for (int j = 0; j < m_pathMap.GetLength(1); j++)
        {
            for (int i = 0; i < m_pathMap.GetLength(0); i++)
            {
                CUtils.WriteToStream(ms, m_pathMap[i, j]);
            }
        }
    }
}
