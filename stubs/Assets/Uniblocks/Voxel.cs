// Stand-in for the Uniblocks voxel engine asset (Uniblocks.Voxel, VoxelInfo, VoxelEvents): block prefab data, a voxel's address, block events.
using UnityEngine;

namespace Uniblocks
{
    public class Voxel : MonoBehaviour
    {
        public Vector2[] VTexture;
    }

    public class VoxelInfo
    {
        public Index index;
        public Chunk chunk;

        public VoxelInfo(Index setIndex, Chunk setChunk)
        {
            index = setIndex;
            chunk = setChunk;
        }

        public ushort GetVoxel()
        {
            return chunk.GetVoxelSimple(Chunk.FlatIndex(index.x, index.y, index.z));
        }
    }

    public class VoxelEvents : MonoBehaviour
    {
        public virtual void OnBlockEnter(GameObject enteringObject, VoxelInfo voxelInfo) { }
        public virtual void OnBlockStay(GameObject stayingObject, VoxelInfo voxelInfo) { }
    }
}
