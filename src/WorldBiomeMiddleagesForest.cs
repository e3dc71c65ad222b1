/*
 * Configures the forest variant of the middle-ages biome. It sets block IDs, audio and colour, a
 * level-dependent list of resource spawns, four prefab groups, one dungeon generator, a nested
 * tree of mob-group chances, and a seeded, randomised set of POI and cave spawns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[BiomeGen(EBiomes.Middleages, 0.4f, 3)]
public class WorldBiomeMiddleagesForest : WorldBiomeBase {
	public WorldBiomeMiddleagesForest(int bx, int by, ushort level, bool[] entrances) : base(bx, by, level, entrances) {}
	public WorldBiomeMiddleagesForest(MemoryStream ms) : base(ms) {}
	public WorldBiomeMiddleagesForest(WorldBiomeToken token) : base(token) {}

	//Properties
	public override EBiomes BiomeType { get { return EBiomes.Middleages; } }
	public override string AreaNameKey { get { return "Area.Biome.Middleages.Forest"; } }
	public override Color AreaColor { get { return Color.green; } }
	public override float MobSpawnModifier { get { return 1; } }
	public override string AudioBGM { get { return "FirForestBiome"; } }
	public override EDayNightCycles DayNightCycle { get { return EDayNightCycles.MiddleAgesForest; } }
	protected override int ObjectDistanceToPath { get { return 2; } }
	public override ushort Block_Dirt { get { return 22; } }
	public override ushort Block_GroundStart { get { return 19; } }
	public override ushort Block_DarkGroundStart { get { return 44; } }
	public override ushort Block_PathStart { get { return 23; } }
	public override ushort Block_PathEdgeStart { get { return 26; } }

	//Functions
	protected override List<WorldResourceSpawn> getWorldResourceList() {
		// Level thresholds add entries on top of a fixed base set. For example, at Level 50 the
		// list adds Metal5Vein, Wood5Tree, SaphhireRootPlant and TomatoPlant, plus randomised
		// plants with a count of 12, shrooms with 18 and gems with 7.
		List<WorldResourceSpawn> list = new List<WorldResourceSpawn>();
		//Ore
		list.Add(new WorldResourceSpawn(WorldResourceHelper.getOreType(Level), 12));
		if(Level >= 50) list.Add(new WorldResourceSpawn(EWorldResourceType.Metal5Vein, 4));
		list.Add(new WorldResourceSpawn(EWorldResourceType.CoalVein, 7));
		//Wood
		list.Add(new WorldResourceSpawn(WorldResourceHelper.getWoodType(Level), 15));
		if(Level >= 50) list.Add(new WorldResourceSpawn(EWorldResourceType.Wood5Tree, 5));
		//Plants
		list.Add(new WorldResourceSpawn(EWorldResourceType.RaspberryBush, 7));
		list.Add(new WorldResourceSpawn(EWorldResourceType.HealingHerbsPlant, 12));
		list.Add(new WorldResourceSpawn(EWorldResourceType.MagicalHerbsPlant, 12));
		list.Add(new WorldResourceSpawn(WorldResourceHelper.getRootType(Level), 5));
		if(Level >= 50) list.Add(new WorldResourceSpawn(EWorldResourceType.SaphhireRootPlant, 3));
		if(Level > 10) list.Add(new WorldResourceSpawn(EWorldResourceType.TomatoPlant, 7));
		// The extra plant pool includes StrawberryPlant only above Level 30. Its count is Level /
		// 4 in integer division, for example 31 / 4 = 7.
		if(Level > 20) {
			List<EWorldResourceType> pList = new List<EWorldResourceType>();
			if(Level > 30) pList.Add(EWorldResourceType.StrawberryPlant);
			List<WorldResourceSpawn> plantSpawns = WorldResourceHelper.getPlantSpawnRandomized(pList, Level / 4);
			foreach(WorldResourceSpawn spawn in plantSpawns) list.Add(spawn);
		}
		//shrooms
		List<EWorldResourceType> shroomList = new List<EWorldResourceType>();
		shroomList.Add(EWorldResourceType.MushroomShroom);
		if(Level > 15) shroomList.Add(EWorldResourceType.ChanterelleShroom);
		if(Level > 25) shroomList.Add(EWorldResourceType.BotelusShroom);
		// The shroom pool grows from 1 to 3 types at Levels 16 and 26. The count rises by one for
		// every 5 levels, starting from 8.
		List<WorldResourceSpawn> shroomSpawns = WorldResourceHelper.getPlantSpawnRandomized(shroomList, 8 + Level / 5);
		foreach(WorldResourceSpawn spawn in shroomSpawns) list.Add(spawn);
		//gems
		List<EWorldResourceType> gemList = new List<EWorldResourceType>();
		gemList.Add(EWorldResourceType.RubyVein);
		gemList.Add(EWorldResourceType.SapphireVein);
		gemList.Add(EWorldResourceType.EmeraldVein);
		gemList.Add(EWorldResourceType.AmethystVein);
		gemList.Add(EWorldResourceType.AmberVein);
		gemList.Add(EWorldResourceType.OnyxVein);
		// All six gem types always compete. The count starts at 2 and rises by one every 10
		// levels.
		List<WorldResourceSpawn> gemSpawns = WorldResourceHelper.getPlantSpawnRandomized(gemList, 2 + (Level / 10));
		foreach(WorldResourceSpawn spawn in gemSpawns) list.Add(spawn);
		return list;
	}

	protected override void InitBiome(System.Random rnd) {
		BiomePrefabGroup group = new BiomePrefabGroup(new byte[]{17, 18});
		registerObject(8000, group);
		group = new BiomePrefabGroup(new byte[]{20, 21, 22});
		registerObject(4000, group);
		group = new BiomePrefabGroup(new byte[]{14, 1, 2});
		registerObject(1000, group);
		group = new BiomePrefabGroup(new byte[]{6, 8, 9, 10, 11, 12, 13});
		registerObject(8000, group);
		// The dungeon generator is registered by type with its name key and room prefab list, so
		// DungeonGeneratorMiddleAgesMA is built later from these arguments.
		registerDungeonGenerator(typeof(DungeonGeneratorMiddleAgesMA), "Area.Dungeon.Middleages.MA", new string[]{"MAEntrance1A", "MABoss1A", "MARoom1A", "MARoom2A", "MARoom3A", "MARoom3B", "MARoom4A", "MARoom5A", "MARoom5B"}, 1);
	}

	protected override void InitMobGroups() {
		float groupChance = CGlobals.SPAWNSYSTEM_CHANCE_TREASUREGNOME;
		// Two top-level groups, 1 - groupChance and groupChance, sum to 1. Inside the first group,
		// the bandit, orc, goblin and slime chances 0.1, 0.3, 0.4 and 0.2 also sum to 1.
		startMobGroup(1 - groupChance);
		//bandits
		startMobGroup(0.1f);
		initBandits();
		endMobGroup();
		//orcs
		startMobGroup(0.3f);
		initOrcs();
		endMobGroup();
		//Goblins (Brown)
		startMobGroup(0.4f);
		initBrownGoblins();
		endMobGroup();
		//Slimes
		startMobGroup(0.2f);
		initSlimesMA();
		endMobGroup();
		// The second endMobGroup closes the outer group opened with 1 - groupChance, so the
		// treasure group becomes its sibling.
		endMobGroup();
		//treasure
		startMobGroup(groupChance);
		initTreasureGnomes();
		endMobGroup();
	}

	private void spawnCave(System.Random rnd, EDirection wall) {
		// A new cave generator is built on every call, with the cave room list.
		DungeonGeneratorBase dungeon = new DungeonGeneratorMiddleAgesCave("Area.Dungeon.Middleages.BanditCave", new string[]{"Cave1A", "Cave2A", "Cave3A"});
		spawnWallDungeon(rnd, dungeon, wall);
	}

	/// <summary>
	/// All draws come from the biome's rnd in this fixed order, so adding or reordering a draw
	/// changes every later POI. The bridge fires with probability 0.25 × 1.15 = 0.2875.
	/// </summary>
	protected override void createPOIs(System.Random rnd) {
		//Bridges chance 0.25
		if(rnd.NextDouble() < 0.25f * 1.15f) spawnPOI(rnd, 150); //middle bridge

		//waystations chance 2
		if(rnd.NextDouble() < 0.5) {
			//traveler spot
			if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 218);
			else spawnPOI(rnd, 219);
		} else {
			// Exactly one of the four waystation POIs spawns, each with probability 0.25.
			if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 212); //carnage
			else spawnPOI(rnd, 213); //plentiful
		}

		//waystations chance 0.5
		if(rnd.NextDouble() < 0.5) {
			// At most one of these two spawns: each has probability 0.25, and nothing spawns in
			// the other half of cases.
			if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 222); //wood
			else spawnPOI(rnd, 223); //stone
		}

		//Powerwell chance 3
		int count = 1 + rnd.Next(2);
		for(int i = 0; i < count; i++) if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 201);

		//Dungeon Entrances chance 2
		count = 1 + rnd.Next(2);
		// One or two entrances always spawn, split evenly between the two IDs.
		for(int i = 0; i < count; i++) {
			//shack
			if(rnd.NextDouble() < 0.5) spawnPOI(rnd, 216);
			else spawnPOI(rnd, 217); //hovel
		}

		//Caves chance 3
		count = 1 + rnd.Next(3);
		// One to three rolls: 30% give the tracks POI, and the rest give a cave on one wall.
		for(int i = 0; i < count; i++) {
			double roll = rnd.NextDouble();
			if(roll < 0.3) spawnPOI(rnd, 214); //animal tracks
			else spawnCave(rnd, (EDirection)(int)(rnd.NextDouble() * 4));
		}

		//Powerwell chance 3
		count = 1 + rnd.Next(2);
		// Unlike the earlier powerwell block, these one or two spawns are unconditional.
		for(int i = 0; i < count; i++) spawnPOI(rnd, 201);
	}

	public override WorldBiomeToken GetProtocolToken() {
		// Returns the base token with nothing added.
		WorldBiomeToken returnToken = base.GetProtocolToken();
		return returnToken;
	}
}
