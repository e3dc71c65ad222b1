using Uniblocks;
using UnityEngine;

public class BiomeTest : MonoBehaviour {

	public WorldEntity MainEntity;
	public EBiomes ForcedBiome;
	public short BiomeX;
	public short BiomeY;
	public string DungeonID;

	/// <summary>
	/// Forces the world generator into a single biome so test scenes start at a known place.
	/// </summary>
	void Start() {

		// world name is stored in world seed, make it unique to keep it easy to spawn dungeons at calculated places
		Engine.SetWorldName("BiomeTest_"+ForcedBiome.ToString());

		TalDoriaWorldGen.ForceBiomeMode = true;
		TalDoriaWorldGen.ForcedBiome = ForcedBiome;
		TalDoriaWorldGen.Init();
		ChunkManagerMP.ForceFullDistance = true;

		// no unloading while in test mode
		DungeonManager.UNLOAD_DUNGEONS = false;

		// spawn into dungeon
		if (!string.IsNullOrEmpty(DungeonID)){
			// generate dungeon if it has not been already
			WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt(BiomeX, BiomeY);
			// Dungeon key combines biome coordinates and DungeonID; reuse the generated one so
			// repeated starts find the same dungeon.
			DungeonGeneratorBase dungeon = biome.tryGetDungeon(BiomeX+"_"+BiomeY+"_"+DungeonID);
			if (dungeon == null) {
				// Fixed seed offsets keep the generated dungeon identical across runs of the same
				// world.
				dungeon = biome.generateDungeon(CUtils.getSystemRandom(Engine.WorldSeed, 1106, 406), DungeonID);
			}
			// teleport into it
			EntityManager.TeleportEntityIntoDungeon(MainEntity, dungeon);
		} else {
			// Biome coordinates are converted to world units; height 10 places the entity above
			// the ground.
			MainEntity.setPosition(new Vector3(BiomeX * TalDoriaWorldGen.BiomeSideSize,10, BiomeY * TalDoriaWorldGen.BiomeSideSize));
		}
	}

}
