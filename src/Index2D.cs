using System;
using UnityEngine;

/// <summary>
/// Integer 2D grid coordinate (region coordinates, room cells); North is +Y, East is +X.
/// </summary>
public struct Index2D : IEquatable<Index2D>
{
    public int X;
    public int Y;

    public Index2D(int x, int y)
    {
        X = x;
        Y = y;
    }

    public Index2D(Vector2 v) : this((int)v.x, (int)v.y)
    {
    }

    public Index2D GetAdjacentIndex(EDirection direction)
    {
        switch (direction)
        {
            case EDirection.North: return new Index2D(X, Y + 1);
            case EDirection.East: return new Index2D(X + 1, Y);
            case EDirection.South: return new Index2D(X, Y - 1);
            default: return new Index2D(X - 1, Y);
        }
    }

    public static int DistanceSqr(Index2D a, Index2D b)
    {
        int dx = a.X - b.X, dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    public bool Equals(Index2D other) { return X == other.X && Y == other.Y; }
    public override bool Equals(object obj) { return obj is Index2D && Equals((Index2D)obj); }
    public override int GetHashCode() { return X * 73856093 ^ Y * 19349663; }

    /// <summary>
    /// "X_Y", the same form the region keys use.
    /// </summary>
    public override string ToString() { return X + "_" + Y; }
}
