/*
 * Sends voxel enter and stay events for the object it is attached to. Each frame it finds the
 * chunk and voxel under the object's position and instantiates that voxel's prefab for a moment to
 * reach its VoxelEvents component. It calls OnBlockEnter when the chunk or index changed since the
 * last frame and OnBlockStay otherwise, then destroys the copy.
 */
using System;
using UnityEngine;

namespace Uniblocks
{
    public class ColliderEventsSender : MonoBehaviour
    {
        private Index LastIndex;
        private Chunk LastChunk;

        public void Update()
        {
            Chunk chunk = Engine.PositionToChunk(this.transform.position);
            // Outside any chunk nothing is sent and the last voxel is kept, so coming back into
            // that same voxel counts as a stay.
            if (chunk == null)
                return;
            Index voxelIndex = chunk.PositionToVoxelIndex(this.transform.position);
            VoxelInfo voxelInfo = new VoxelInfo(voxelIndex, chunk);
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Engine.GetVoxelGameObject(voxelInfo.GetVoxel()));
            VoxelEvents component = gameObject.GetComponent<VoxelEvents>();
            if (component != null)
            {
                if (chunk != this.LastChunk || !voxelIndex.IsEqual(this.LastIndex))
                    component.OnBlockEnter(this.gameObject, voxelInfo);
                else
                    component.OnBlockStay(this.gameObject, voxelInfo);
            }
            // Stored even when the prefab has no VoxelEvents, so the next frame compares against
            // this voxel.
            this.LastChunk = chunk;
            this.LastIndex = voxelIndex;
            UnityEngine.Object.Destroy((UnityEngine.Object)gameObject);
        }
    }
}
