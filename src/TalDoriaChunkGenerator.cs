/*
 * For each x,z column of the chunk, samples the biome elevation once and fills every voxel at or
 * below it with the biome's block. On the topmost filled voxel, it either tries four object spawns
 * on a 2×2 raster or places the biome liquid. Returns without touching the chunk when world
 * generation is inactive or no biome is found; the empty check in the base class then runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TalDoriaChunkGenerator : ChunkGeneratorBase {

	public TalDoriaChunkGenerator() {}

	public override void GenerateVoxelData() {
		if(! TalDoriaWorldGen.IsActive) return;
		WorldBiomeBase currentBiome = TalDoriaWorldGen.getBiomeFromChunkIndex(chunk.ChunkIndex);

		if(currentBiome == null) return;
		// Stored on the chunk so trySpawn can pass the biome type on to spawnObjectForBiome.
		chunk.BiomeType = currentBiome.BiomeType;

		for(byte x = 0; x < Uniblocks.Engine.ChunkSideLength; x++) {
			for(byte z = 0; z < Uniblocks.Engine.ChunkSideLength; z++) {
				Vector3 horPos = chunk.VoxelIndexToPosition(x, 0, z);

				// Sampled at y 0, since elevation depends only on the horizontal position.
				float elevation = currentBiome.getPerlinAt(horPos.x,horPos.z);

				for(byte y = 0; y < Uniblocks.Engine.ChunkSideLength; y++) {
					Vector3 voxelPos = chunk.VoxelIndexToPosition(x, y, z);
					// World voxel height. For example, a side length of 16, chunk y 2 and local y
					// 3 give 35.
					int voxelPosY = (int)y + Uniblocks.Engine.ChunkSideLength * chunk.ChunkIndex.y;
					if(voxelPosY <= elevation) {
						// The top slice is the single voxel with voxelPosY at or below elevation
						// and elevation below voxelPosY + 1. For example, an elevation of 35.4
						// makes voxel 35 the top.
						bool topSlice = voxelPosY + 1 > elevation;
						if(topSlice) chunk.IsTopChunk = true;
						chunk.SetVoxelSimple(x, y, z, currentBiome.getBlockAt(voxelPos, topSlice));
						if(topSlice) { //spawn on top
							if(!currentBiome.hasLiquidAt(voxelPos.x, voxelPos.z)) {
								// dx and dy each take 0 and 1, giving four spawn attempts per
								// surface voxel.
								for(int dx = 0; dx < 2; dx++) for(int dy = 0; dy < 2; dy++) trySpawn(voxelPos, x, y, z, currentBiome, dx, dy);
							} else {
								spawnLiquidAt(voxelPos, x, y, z, currentBiome);
							}
						}
					}
				}
			}
		}
	}

	private void trySpawn(Vector3 voxelPos, byte x, byte y, byte z, WorldBiomeBase currentBiome, int dx, int dy) {
		int raster_x = CUtils.TransformWorldPosToRasterPosition(voxelPos.x);
		int raster_z = CUtils.TransformWorldPosToRasterPosition(voxelPos.z);
		// A return of 0 means nothing spawns at this raster cell.
		byte objectID = currentBiome.trySpawnObject(raster_x + dx, raster_z + dy, MyRND);

		if(objectID != 0) {
			// Offsets fall at one third and two thirds across the tile. With dx 0 the offset is
			// -1/6 of TileFactor from the centre, and with dx 1 it is +1/6; y is raised by half a
			// tile.
			Vector3 pos = new Vector3(voxelPos.x - 0.5f*chunk.TileFactor+(dx+1)*chunk.TileFactor/3, voxelPos.y + 0.5f*chunk.TileFactor, voxelPos.z - 0.5f*chunk.TileFactor+(dy+1)*chunk.TileFactor/3);
			ObjectSize oSize = TalDoriaWorldGen.getObjectSize(currentBiome.BiomeType, objectID);
			// The spawn is dropped when checkNullGradient rejects the object's footprint at this
			// position.
			if(! TalDoriaWorldGen.checkNullGradient(currentBiome, pos, oSize.X, oSize.Y)) return;
			// The integer Range gives 0 to 179. It is passed doubled (0 to 358) to
			// spawnObjectForBiome, while the chunk stores the halved value, which fits in a byte.
			byte rot = (byte)(UnityEngine.Random.Range(0, 180));
			GameObject spawnedObject = TalDoriaWorldGen.spawnObjectForBiome(pos, 2 * rot, chunk.BiomeType, objectID);
			if(spawnedObject != null) chunk.AddObject(x, y, z, rot, objectID, spawnedObject);
		}
	}

	private void spawnLiquidAt(Vector3 voxelPos, byte x, byte y, byte z, WorldBiomeBase currentBiome) {
		GameObject spawnedLiquid = Liquids.spawnLiquidAt(new Vector3(voxelPos.x, voxelPos.y, voxelPos.z), currentBiome.Liquid_Prefab);
		// The liquid is recorded on the chunk only when a GameObject came back.
		if(spawnedLiquid != null) chunk.AddLiquid(voxelPos, x, y, z, (byte)currentBiome.Liquid_Prefab, spawnedLiquid);
	}
}
