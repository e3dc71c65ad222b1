/*
 * Builds and stores a square grid of liquid flags for one biome, with each map cell 0.75 biome
 * units wide. Generate must run first, because it stores the biome, object map and voxel map and
 * the sea and river sizes that GenerateSea and GenerateRiver then read. Each sea stamps a
 * noise-shaped disc into the grid and reserves those cells in the object map. It also forces their
 * voxel height below the biome surface, then blends the surrounding rings back to the natural
 * height. Rivers are carved by recursive midpoint splitting between two points, and Serialize and
 * the stream constructor round-trip only the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class BiomeLiquidMap : ISerializable
{
    /// <summary>
    /// Indexed [x, y] in map cells; the two lookup methods treat any index outside the grid as dry.
    /// </summary>
    private bool[,] m_liquidMap;
    private WorldBiomeBase m_wbb;
    private BiomeObjectMap m_objectMap;
    private BiomeVoxelMap m_voxelmap;

    private int m_min_seaSize;
    private int m_max_seaSize;

    private int m_riverSize;
    private int m_riverSizeSqr;

    private float m_perlinFactor;
    private float m_pathMinDistance;
    private float m_pathBorder;

    public BiomeLiquidMap()
    {
        // The side length is fixed by these constants, and Serialize and the stream constructor
        // both walk exactly this many cells, so saved data only loads back with the same
        // constants.
        m_liquidMap = new bool[Uniblocks.Engine.ChunkSideLength * CGlobals.BIOMES_CHUNKS_PER_SIDE + 1, Uniblocks.Engine.ChunkSideLength * CGlobals.BIOMES_CHUNKS_PER_SIDE + 1];
        // Scale passed to CUtils.CalcPerlin for the separate noise field that shapes seas.
        m_perlinFactor = 0.001713f;
    }

    public BiomeLiquidMap(MemoryStream ms)
        : this()
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        // Only version 0 is read; cells come row by row (y outer, x inner), the same order
        // Serialize writes them.
        if (version == 0)
        {
            for (int y = 0; y < m_liquidMap.GetLength(1); y++)
                for (int x = 0; x < m_liquidMap.GetLength(0); x++)
                    m_liquidMap[x, y] = CUtils.ReadFromStreamBool(ms);
        }
        else
            throw new Exception("Illegal version");
    }

    public void Generate(System.Random rnd, WorldBiomeBase wbb, BiomeObjectMap objectmap, BiomeVoxelMap voxelmap, 
        int nb_of_seas, int min_size_sea, int max_size_sea, int size_river)
    {
        m_wbb = wbb;
        m_objectMap = objectmap;
        m_voxelmap = voxelmap;

        m_min_seaSize = min_size_sea;
        m_max_seaSize = max_size_sea;
        m_riverSize = size_river;
        // Squared once so the disc test in GenerateRiver can compare x*x + y*y without a square
        // root.
        m_riverSizeSqr = m_riverSize * m_riverSize;
        // Rivers stop subdividing below this length, which is one map cell.
        m_pathMinDistance = 0.75f;
        // Keeps river bend points at least this far inside every biome edge.
        m_pathBorder = 7.875f;

        for (int i = 0; i < nb_of_seas; i++)
        {
            // Each axis is 0.5 plus or minus 0.1 to 0.3 of the side, so centres land in the
            // 0.2–0.4 or 0.6–0.8 band and never in the middle. Example: draws 0.3 (sign +) and 0.5
            // give 0.5 + 0.2 = 0.7 × BiomeSideSize. The four draws per sea happen in a fixed
            // order, so the same rnd seed gives the same seas.
            Vector2 pos = new Vector2((0.5f + (rnd.NextDouble() < 0.5 ? 1 : -1) * (float)(0.1f + rnd.NextDouble() * 0.2f)) 
                * TalDoriaWorldGen.BiomeSideSize,
                (0.5f + (rnd.NextDouble() < 0.5 ? 1 : -1) * (float)(0.1f + rnd.NextDouble() * 0.2f)) * TalDoriaWorldGen.BiomeSideSize);

            // The per-sea noise seed is drawn after the position.
            GenerateSea(rnd, rnd.Next(0, 65535), pos);
        }
    }

    /// <summary>
    /// Takes biome-local coordinates, divides by 0.75 and truncates to a cell; anything outside the
    /// grid reads as no liquid. Example: (7.5, 3) maps to cell (10, 4).
    /// </summary>
    public bool isLiquidAt(float x, float y)
    {
        int ix = (int)TransformBiom2MapCoord(x);
        int iy = (int)TransformBiom2MapCoord(y);

        if (ix < 0 || ix >= m_liquidMap.GetLength(0) || iy < 0 || iy >= m_liquidMap.GetLength(1))
            return false;

        return m_liquidMap[ix, iy];
    }

    private bool internIsLiquidAt(int cx, int cy)
    {
        if (cx < 0 || cx >= m_liquidMap.GetLength(0) || cy < 0 || cy >= m_liquidMap.GetLength(1))
            return false;

        return m_liquidMap[cx, cy];
    }

    public void GenerateRiver(System.Random rnd, Vector2 a, Vector2 b)
    {
        float distance = Vector2.Distance(a, b);
        // Ends the recursion once a segment is shorter than one map cell.
        if (distance < m_pathMinDistance)
            return;

        // The river bends at c, a random point around the segment midpoint with spread 0.25 ×
        // distance as given to CUtils.getRandomPoint.
        Vector2 c = new Vector2(CUtils.getRandomPoint(rnd, 0.5f * (a.x + b.x), 0.25f * distance),
            CUtils.getRandomPoint(rnd, 0.5f * (a.y + b.y), 0.25f * distance));

        // These four checks clamp c into [m_pathBorder, BiomeSideSize − m_pathBorder] on both
        // axes.
        if (c.x < m_pathBorder)
            c = new Vector2(m_pathBorder, c.y);
        if (c.x > TalDoriaWorldGen.BiomeSideSize - m_pathBorder)
            c = new Vector2(TalDoriaWorldGen.BiomeSideSize - m_pathBorder, c.y);
        if (c.y < m_pathBorder)
            c = new Vector2(c.x, m_pathBorder);
        if (c.y > TalDoriaWorldGen.BiomeSideSize - m_pathBorder)
            c = new Vector2(c.x, TalDoriaWorldGen.BiomeSideSize - m_pathBorder);

        int ix = TransformBiom2MapPoint(c.x);
        int iy = TransformBiom2MapPoint(c.y);

        // Only the bend point c is stamped, never a or b themselves. The test is strict, so
        // m_riverSize 2 marks the 9 cells with x² + y² < 4. Unlike seas, rivers change neither the
        // object map nor voxel heights.
        for (int y = -m_riverSize; y <= m_riverSize; y++)
            for (int x = -m_riverSize; x <= m_riverSize; x++)
            {
                int r = x * x + y * y;
                if (r >= m_riverSizeSqr)
                    continue;

                m_liquidMap[ix + x, iy + y] = true;
            }

        // Recurses on both halves, and each half bends again at its own random point.
        GenerateRiver(rnd, a, c);
        GenerateRiver(rnd, b, c);
    }

    public void GenerateSea(System.Random rnd, int seaseed, Vector2 center)
    {
        // Size in map cells, uniform between min and max and truncated; min 4, max 10 and a draw
        // of 0.5 give 7.
        int seaSize = (int)(m_min_seaSize + rnd.NextDouble() * (m_max_seaSize - m_min_seaSize));

        int distSqr = seaSize * seaSize;
        // Sea cells are forced one unit below the biome height at the centre; improveSea blends
        // outward from this value + 1, the centre height itself.
        float max_perlinHeight = getBiomePerlinFromBiomeCoords(center.x, center.y) - 1;
        // A cell is kept only if its sea noise stays within seaPerlinDiff of this centre value, so
        // the shoreline follows the noise rather than a circle.
        float biomePerlinFromCenter = CUtils.CalcPerlin(seaseed, center.x, center.y, m_perlinFactor);
        float seaPerlinDiff = getSeaPerlinDiff(seaseed, seaSize, biomePerlinFromCenter, center.x, center.y);
        int seacenterX = TransformBiom2MapPoint(center.x);
        int seacenterY = TransformBiom2MapPoint(center.y);

        List<Index2D> currentPoints = new List<Index2D>();

        for (int y = -seaSize; y <= seaSize; y++)
        {
            for (int x = -seaSize; x <= seaSize; x++)
            {
                int r = x * x + y * y;
                // The test is strict, so a seaSize of 0 yields no cells.
                if (r >= distSqr)
                    continue;

                if (Mathf.Abs(CUtils.CalcPerlin(seaseed, center.x + x, center.y + y, m_perlinFactor) - biomePerlinFromCenter) > seaPerlinDiff)
                    continue;

                // Cells already taken in the object map stay dry; the rest are reserved through
                // blockVoxel.
                if (m_objectMap.isOccupied(seacenterX + x, seacenterY + y))
                    continue;

                m_objectMap.blockVoxel(seacenterX + x, seacenterY + y);
                m_liquidMap[seacenterX + x, seacenterY + y] = true;
                m_voxelmap.setForcedHeight(seacenterX + x, seacenterY + y, max_perlinHeight);
                currentPoints.Add(new Index2D(seacenterX + x, seacenterY + y));
            }
        }

        // The blend width grows with the square root of the size: seaSize 10 gives ceil(3.16) = 4.
        improveSea(currentPoints, Mathf.CeilToInt(Mathf.Sqrt(seaSize)), max_perlinHeight + 1);
    }

    /// <summary>
    /// zweite Runde wird verschmiert
    /// </summary>
    private void improveSea(List<Index2D> currentPoints, int distance, float targetHeight)
    {
        // Writes heights outward from the sea ring by ring. The first pass gives every non-liquid
        // neighbour of a sea cell exactly targetHeight as a shore. Each round r then steps one
        // cell further out and sets height to c × native biome height + (1 − c) × targetHeight
        // with c = r / rounds. With distance 4, rounds is 5, so ring 1 is 20 % native and ring 5
        // is fully native.
        int rounds = 1 + distance;

        List<Index2D> pastPoints = new List<Index2D>();
        List<Index2D> nextPoints = new List<Index2D>();

        foreach (Index2D a in currentPoints)
            for (int y = -1; y <= 1; y++)
                for (int x = -1; x <= 1; x++)
                {
                    if (x == 0 && y == 0)
                        continue;

                    if (internIsLiquidAt(a.X + x, a.Y + y))
                        continue;

                    Index2D ind = new Index2D(a.X + x, a.Y + y);
                    // The duplicate check writes each shore cell once, even when several sea cells
                    // touch it.
                    if (nextPoints.Contains(ind))
                        continue;

                    nextPoints.Add(ind);
                    m_voxelmap.setForcedHeight(ind.X, ind.Y, targetHeight);
                }

        // pastPoints gathers the rings that came before the current one, and their cells are
        // skipped.
        for (int r = 1; r < rounds+1; r++)
        {
            foreach (Index2D a in currentPoints)
                pastPoints.Add(a);

            // On the first round this empties the list GenerateSea passed in; its points are
            // already copied into pastPoints.
            currentPoints.Clear();
            currentPoints = nextPoints;
            nextPoints = new List<Index2D>();

            foreach (Index2D a in currentPoints)
                for (int y = -1; y <= 1; y++)
                    for (int x = -1; x <= 1; x++)
                    {
                        if (x == 0 && y == 0)
                            continue;

                        Index2D ind = new Index2D(a.X + x, a.Y + y);
                        if (pastPoints.Contains(ind) || nextPoints.Contains(ind))
                            continue;

                        nextPoints.Add(ind);

                        // r runs from 1 to rounds inclusive, so the last ring reaches c = 1.
                        float c = r / (float)rounds;
                        m_voxelmap.setForcedHeight(ind.X, ind.Y, c * getBiomePerlinFromMapCoords(ind.X, ind.Y) + (1 - c) * targetHeight);
                    }
        }
    }

    private float getBiomePerlinFromBiomeCoords(float x, float y)
    {
        // Shifts biome-local coordinates by BiomePosition before sampling, so the value matches
        // the biome's own surface.
        return m_wbb.getPerlinAt(x + m_wbb.BiomePosition.x, y + m_wbb.BiomePosition.y);
    }

    private float getBiomePerlinFromMapCoords(int x, int y)
    {
        // Converts map cells back to biome units (× 0.75) first, the inverse of
        // TransformBiom2MapCoord.
        return m_wbb.getPerlinAt(TransformMap2BiomCoord(x) + m_wbb.BiomePosition.x, TransformMap2BiomCoord(y) + m_wbb.BiomePosition.y);
    }

    /// <summary>
    /// findet für die angegebene Entfernung den Unterschied in der max. Höhe
    /// </summary>
    private float getSeaPerlinDiff(int seaseed, int distance, float centerperlin, float x, float y)
    {
        // Samples the sea noise at the four compass points distance away and keeps the smallest
        // absolute difference from the centre, so the threshold comes from the direction where the
        // noise changes least.
        float[] perlins = {CUtils.CalcPerlin(seaseed, x + distance, y, m_perlinFactor),
                            CUtils.CalcPerlin(seaseed, x, y + distance, m_perlinFactor),
                            CUtils.CalcPerlin(seaseed, x - distance, y, m_perlinFactor),
                            CUtils.CalcPerlin(seaseed, x, y - distance, m_perlinFactor)};

        float min = Mathf.Abs(centerperlin - perlins[0]);
        for (int i = 1; i < perlins.Length; i++)
        {
            float  c = Mathf.Abs(centerperlin - perlins[i]);
            if (c < min)
                min = c;
        }

        return min;
    }

    private int TransformBiom2MapPoint(float x)
    {
        return (int)TransformBiom2MapCoord(x);
    }

    private float TransformBiom2MapCoord(float x)
    {
        return x / 0.75f;
    }

    private float TransformMap2BiomCoord(int x)
    {
        return x * 0.75f;
    }

    private int TransformMapCoord2RasterCoord(int x)
    {
        return x * 2;
    }

    public void Serialize(MemoryStream ms)
    {
        // Version byte 0, then every cell in the order the stream constructor reads them.
        CUtils.WriteToStream(ms, (byte)0);
        for (int y = 0; y < m_liquidMap.GetLength(1); y++)
            for (int x = 0; x < m_liquidMap.GetLength(0); x++)
                CUtils.WriteToStream(ms, m_liquidMap[x, y]);
    }
}
