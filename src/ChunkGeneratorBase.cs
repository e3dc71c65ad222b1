/*
 * Looks up the Uniblocks.Chunk on the same object and builds its random source. It then lets a
 * subclass fill the voxels, marks the chunk empty only if every voxel is zero, and sets
 * VoxelsDone.
 */
using System;
using UnityEngine;

public class ChunkGeneratorBase : MonoBehaviour {
	protected Uniblocks.Chunk chunk;
	protected System.Random MyRND;

	public ChunkGeneratorBase() {}

	public void InitializeGenerator() {
		chunk = GetComponent<Uniblocks.Chunk>();
		// Set before GenerateVoxelData so that subclasses can draw from MyRND during generation.
		MyRND = getRND();
		GenerateVoxelData();
		chunk.Empty = true;
		foreach(ushort voxel in chunk.VoxelData) {
			if(voxel != 0) {
				chunk.Empty = false;
				break;
			}
		}
		chunk.VoxelsDone = true;
	}

	public virtual void GenerateVoxelData() {}

	private System.Random getRND() {
		// The random source comes from CUtils.getSystemRandom, called with the world seed and the
		// chunk index in y, x, z order.
		return CUtils.getSystemRandom(TalDoriaWorldGen.WorldSeed, chunk.ChunkIndex.y, chunk.ChunkIndex.x, chunk.ChunkIndex.z);
	}
}
