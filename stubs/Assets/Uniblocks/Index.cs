// Stand-in for the Uniblocks voxel engine asset (Uniblocks.Index): a chunk or voxel index; ToString/FromString name the chunk files.
using UnityEngine;

namespace Uniblocks
{
    public class Index
    {
        public int x, y, z;

        public Index(int setX, int setY, int setZ)
        {
            x = setX;
            y = setY;
            z = setZ;
        }

        public void setX(int value) { x = value; }
        public void setY(int value) { y = value; }
        public void setZ(int value) { z = value; }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        public Index GetAdjacentIndex(Direction direction)
        {
            switch (direction)
            {
                case Direction.up: return new Index(x, y + 1, z);
                case Direction.down: return new Index(x, y - 1, z);
                case Direction.right: return new Index(x + 1, y, z);
                case Direction.left: return new Index(x - 1, y, z);
                case Direction.forward: return new Index(x, y, z + 1);
                default: return new Index(x, y, z - 1);
            }
        }

        public bool IsEqual(Index other)
        {
            return other != null && x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj) { return IsEqual(obj as Index); }
        public override int GetHashCode() { return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791); }

        public override string ToString()
        {
            return x + "," + y + "," + z;
        }

        public static Index FromString(string indexString)
        {
            string[] parts = indexString.Split(',');
            return new Index(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
        }
    }
}
