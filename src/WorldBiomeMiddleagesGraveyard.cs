/*
 * Configures the graveyard variant of the middle-ages biome. It sets block IDs, audio and colour,
 * a level-dependent list of resource spawns, three prefab groups, one dungeon generator, zombie
 * and slime mob groups beside a treasure group, and a seeded POI layout with one landmark and many
 * grave POIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[BiomeGen(EBiomes.Middleages, 0.2f, 7)]
public class WorldBiomeMiddleagesGraveyard : WorldBiomeBase {
	public WorldBiomeMiddleagesGraveyard(int bx, int by, ushort level, bool[] entrances) : base(bx, by, level, entrances) {}
	public WorldBiomeMiddleagesGraveyard(MemoryStream ms) : base(ms) {}
	public WorldBiomeMiddleagesGraveyard(WorldBiomeToken token) : base(token) {}

	//Properties
	public override EBiomes BiomeType { get { return EBiomes.Middleages; } }
	public override string AreaNameKey { get { return "Area.Biome.Middleages.Graveyard"; } }
	public override Color AreaColor { get { return Color.green; } }
	public override float MobSpawnModifier { get { return 1; } }
	public override string AudioBGM { get { return "GraveyardBiome"; } }
	public override EDayNightCycles DayNightCycle { get { return EDayNightCycles.MiddleAgesGraveyard; } }
	protected override int ObjectDistanceToPath { get { return 2; } }
	public override ushort Block_Dirt { get { return 52; } }
	public override ushort Block_GroundStart { get { return 49; } }
	public override ushort Block_DarkGroundStart { get { return 60; } }
	public override ushort Block_PathStart { get { return 53; } }
	public override ushort Block_PathEdgeStart { get { return 56; } }

	//Functions
	protected override List<WorldResourceSpawn> getWorldResourceList() {
		List<WorldResourceSpawn> list = new List<WorldResourceSpawn>();
		// Ore and coal are always present; Metal5Vein is added from Level 50 and PumpkinPlant
		// above Level 20.
		list.Add(new WorldResourceSpawn(WorldResourceHelper.getOreType(Level), 15));
		if(Level >= 50) list.Add(new WorldResourceSpawn(EWorldResourceType.Metal5Vein, 7));
		list.Add(new WorldResourceSpawn(EWorldResourceType.CoalVein, 10));
		if(Level > 20) list.Add(new WorldResourceSpawn(EWorldResourceType.PumpkinPlant, 7));
		//shrooms
		List<EWorldResourceType> shroomList = new List<EWorldResourceType>();
		if(Level > 15) shroomList.Add(EWorldResourceType.ChanterelleShroom);
		// The shroom pool is empty at Level 15 and below, so no randomised shroom call is made
		// then. Above that, the count is 8 + Level / 5, for example 12 at Level 20.
		if(shroomList.Count > 0) {
			List<WorldResourceSpawn> shroomSpawns = WorldResourceHelper.getPlantSpawnRandomized(shroomList, 8 + Level / 5);
			foreach(WorldResourceSpawn spawn in shroomSpawns) list.Add(spawn);
		}
		//gems
		List<EWorldResourceType> gemList = new List<EWorldResourceType>();
		gemList.Add(EWorldResourceType.RubyVein);
		gemList.Add(EWorldResourceType.SapphireVein);
		gemList.Add(EWorldResourceType.EmeraldVein);
		gemList.Add(EWorldResourceType.AmethystVein);
		gemList.Add(EWorldResourceType.AmberVein);
		gemList.Add(EWorldResourceType.OnyxVein);
		// The count is 2 + Level / 10 in integer division, for example 5 at Level 35.
		List<WorldResourceSpawn> gemSpawns = WorldResourceHelper.getPlantSpawnRandomized(gemList, 2 + (Level / 10));
		foreach(WorldResourceSpawn spawn in gemSpawns) list.Add(spawn);
		return list;
	}

	protected override void InitBiome(System.Random rnd) {
		// Three prefab groups are registered, each with a number and the byte IDs it may spawn.
		BiomePrefabGroup group = new BiomePrefabGroup(new byte[]{34, 35, 36, 37, 38});
		registerObject(6000, group);
		group = new BiomePrefabGroup(new byte[]{20, 21, 22});
		registerObject(3000, group);
		group = new BiomePrefabGroup(new byte[]{30, 31, 32, 33});
		registerObject(2000, group);
		// DungeonGeneratorMiddleAgesGY is registered by type with its name key and room prefab
		// list.
		registerDungeonGenerator(typeof(DungeonGeneratorMiddleAgesGY), "Area.Dungeon.Middleages.GY", new string[]{"GYEntrance1A", "GYBoss1A", "GYRoom1A", "GYRoom2A", "GYRoom3A", "GYRoom4A", "GYRoom5A"}, 1);
	}

	protected override void InitMobGroups() {
		float groupChance = CGlobals.SPAWNSYSTEM_CHANCE_TREASUREGNOME;
		// The inner zombie and slime chances of 0.3 each sum to 0.6 under the outer group. The
		// second endMobGroup closes the outer group before the treasure sibling with groupChance.
		startMobGroup(1 - groupChance);
		//Zombies
		startMobGroup(0.3f);
		initZombies();
		endMobGroup();
		//Slimes
		startMobGroup(0.3f);
		initSlimesGrave();
		endMobGroup();
		endMobGroup();
		//treasure
		startMobGroup(groupChance);
		initTreasureGnomes();
		endMobGroup();
	}

	/// <summary>
	/// All draws come from rnd in this order. First, exactly one of the two landmark POIs spawns,
	/// at even odds.
	/// </summary>
	protected override void createPOIs(System.Random rnd) {
		//castle/cathedral
		if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 218); //castle
		else spawnPOI(rnd, 219); //cathedral

		//graveyard
		int count = 8 + rnd.Next(12);
		for(int i = 0; i < count; i++) {
			double roll = rnd.NextDouble();
			if(roll < 0.3) spawnPOI(rnd, 206);
			else if(roll < 0.6) spawnPOI(rnd, 207);
			else if(roll < 0.9) spawnPOI(rnd, 224);
			else spawnPOI(rnd, 208);
		}

		//Powerwell chance 3
		count = 1 + rnd.Next(2);
		// One or two spawns, always made.
		for(int i = 0; i < count; i++) spawnPOI(rnd, 209);
	}

	public override WorldBiomeToken GetProtocolToken() {
		// Returns the base token with nothing added.
		WorldBiomeToken returnToken = base.GetProtocolToken();
		return returnToken;
	}
}
