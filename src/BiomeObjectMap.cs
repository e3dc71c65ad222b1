/*
 * Tracks which cells of a square occupancy grid are taken, so objects can be placed without
 * overlap and path corridors stay clear of them. tryToPlace checks a rectangle and claims it only
 * when every cell is free and inside the grid. blockVoxel marks whole 2x2 blocks for callers that
 * work on a half-resolution grid, as BiomePathMap does. The grid round-trips through a stream as
 * one bool per cell.
 */
using System;
using System.IO;
using UnityEngine;


public class BiomeObjectMap : ISerializable
{
    private bool[,] OccupyMap;

    public BiomeObjectMap()
    {
        OccupyMap = new bool[64 * Uniblocks.Engine.ChunkSideLength, 64 * Uniblocks.Engine.ChunkSideLength];
    }

    public BiomeObjectMap(MemoryStream ms) : this()
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == (byte)0)
        {
            for (int j = 0; j < OccupyMap.GetLength(1); j++)
            {
                for (int i = 0; i < OccupyMap.GetLength(0); i++)
                {
                    OccupyMap[i, j] = CUtils.ReadFromStreamBool(ms);
                }
            }
        }
        else
        {
            throw new Exception("Illegal version");
        }
    }

    public bool tryToPlace(int rx, int ry, int sx, int sy)
    {
        // Cells outside the grid count as occupied, so any rectangle that touches the edge is
        // refused. Example: rx=10, ry=4, sx=1, sy=0 checks and then claims x 9..11 on row 4.
        bool canAccept = !isOccupied(rx, ry, sx, sy);
        if (canAccept)
            occupySpace(rx, ry, sx, sy);
        return canAccept;
    }

    public bool isOccupied(int rx, int ry)
    {
        if ((rx < 0) || (ry < 0)
            || (rx >= OccupyMap.GetLength(0)) || (ry >= OccupyMap.GetLength(1)))
            return true;

        return OccupyMap[rx, ry];
    }

    public void blockVoxel(int bx, int by)
    {
        // Doubling maps a coarse coordinate to its 2x2 block, e.g. (3,5) marks x 6..7 and y
        // 10..11. Only the block's top-left cell is range checked here; setOccupy clips the rest.
        bx = bx * 2;
        by = by * 2;
        if ((bx < 0) || (by < 0)
            || (bx >= OccupyMap.GetLength(0)) || (by >= OccupyMap.GetLength(1)))
            return;

        // 2x2 Raster = 64x64 Voxel
        for (int cy = by; cy < by + 2; cy++)
            for (int cx = bx; cx < bx + 2; cx++)
                setOccupy(cx, cy, true);
    }

    public void occupySpace(int rx, int ry, int sx, int sy)
    {
        for (int cx = rx - sx; cx <= rx + sx; cx++)
            for (int cy = ry - sy; cy <= ry + sy; cy++)
                setOccupy(cx, cy, true);
    }

    public bool isOccupied(int rx, int ry, int sx, int sy)
    {
        for (int cx = rx - sx; cx <= rx + sx; cx++)
            for (int cy = ry - sy; cy <= ry + sy; cy++)
                if (isOccupied(cx, cy))
                    return true;
        return false;
    }

    private void setOccupy(int rx, int ry, bool b)
    {
        if ((rx < 0) || (ry < 0)
            || (rx >= OccupyMap.GetLength(0)) || (ry >= OccupyMap.GetLength(1)))
            return;

        OccupyMap[rx, ry] = b;
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        // Rows go in the outer loop and columns in the inner one, the same order the stream
        // constructor reads. The array size fixes the cell count, so writer and reader must agree
        // on ChunkSideLength.
        for (int j = 0; j < OccupyMap.GetLength(1); j++)
        {
            for (int i = 0; i < OccupyMap.GetLength(0); i++)
            {
                CUtils.WriteToStream(ms, OccupyMap[i, j]);
            }
        }
    }
}
