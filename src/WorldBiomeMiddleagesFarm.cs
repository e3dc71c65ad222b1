/*
 * Defines the farm variant of the Middleages biome. Beyond the identity values, it overrides four
 * terrain shape values and provides getOldBiomeData with a second set. It builds a resource table
 * whose crop plants scale with Level and registers prefab groups and a well dungeon. It places
 * POIs with Level 1 and Level 5 thresholds that change which draws are made. Bandit caves are
 * placed through spawnCave, which makes a fresh cave generator for a chosen wall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Tagged Middleages with 0.4; the Flower class further down carries no such attribute.
/// </summary>
[BiomeGen(EBiomes.Middleages, 0.4f)]
public class WorldBiomeMiddleagesFarm : WorldBiomeBase
{
    /// <summary>
    /// All three constructors forward to the base; the class declares no fields of its own.
    /// </summary>
    public WorldBiomeMiddleagesFarm(Int32 bx, Int32 by, UInt16 level, Boolean[] entrances) : base (bx, by, level, entrances) 
    {
    }

    public WorldBiomeMiddleagesFarm(MemoryStream ms) : base(ms)
    {
    }

    public WorldBiomeMiddleagesFarm(WorldBiomeToken token) : base(token)
    {
    }

    public override EBiomes BiomeType
    {
        get
        {
            return EBiomes.Middleages;
        }
    }

    public override string AreaNameKey
    {
        get
        {
            return "Area.Biome.Middleages.Farm";
        }
    }

    public override Color AreaColor
    {
        get
        {
            return Color.green;
        }
    }

    public override float MobSpawnModifier
    {
        get
        {
            return 1;
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "FarmlandBiome";
        }
    }

    public override EDayNightCycles DayNightCycle
    {
        get
        {
            return EDayNightCycles.MiddleAgesFarm;
        }
    }

    /// <summary>
    /// Four here, compared with 2 in the Flower variant and 1 in the Shroom variant.
    /// </summary>
    protected override Int32 ObjectDistanceToPath
    {
        get
        {
            return 4;
        }
    }

    public override UInt16 Block_Dirt
    {
        get
        {
            return 33;
        }
    }

    public override UInt16 Block_GroundStart
    {
        get
        {
            return 30;
        }
    }

    public override UInt16 Block_DarkGroundStart
    {
        get
        {
            return 41;
        }
    }

    public override UInt16 Block_PathStart
    {
        get { return 34; }
    }

    public override UInt16 Block_PathEdgeStart
    {
        get { return 37; }
    }

    /// <summary>
    /// Unlike the Jungle lists, crop plants are first collected into plantList and spread by the
    /// randomizing helper. The tomato above Level 10 goes straight into the fixed list with value
    /// 5.
    /// </summary>
    protected override List<WorldResourceSpawn> getWorldResourceList()
    {
        List<WorldResourceSpawn> list = new List<WorldResourceSpawn>();

        list.Add(new WorldResourceSpawn(WorldResourceHelper.getOreType(Level), 12));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Metal5Vein, 4));
        list.Add(new WorldResourceSpawn(EWorldResourceType.CoalVein, 7));
        list.Add(new WorldResourceSpawn(WorldResourceHelper.getWoodType(Level), 8));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Wood5Tree, 3));
        list.Add(new WorldResourceSpawn(EWorldResourceType.AppleTree, 6));
        if (Level > 20)
            list.Add(new WorldResourceSpawn(EWorldResourceType.CherryTree, 4));
        list.Add(new WorldResourceSpawn(EWorldResourceType.BlueberryBush, 6));

        // plantList grows with Level: Level 1 holds only potato, Level 6 adds carrot, Level 11
        // adds four more, and Level 21 adds strawberry and melon, giving one, two, six and eight
        // types.
        List<EWorldResourceType> plantList = new List<EWorldResourceType>();

        plantList.Add(EWorldResourceType.PotatoPlant);
        if (Level > 5)
            plantList.Add(EWorldResourceType.CarrotPlant);
        if (Level > 10)
        {
            plantList.Add(EWorldResourceType.LettucePlant);
            plantList.Add(EWorldResourceType.CucumberPlant);
            plantList.Add(EWorldResourceType.SunflowerPlant);
            plantList.Add(EWorldResourceType.OnionPlant);
            list.Add(new WorldResourceSpawn(EWorldResourceType.TomatoPlant, 5));
        }
        if (Level > 20)
        {
            plantList.Add(EWorldResourceType.StrawberryPlant);
            plantList.Add(EWorldResourceType.MelonPlant);
        }

        // The argument is 7 + Level / 4: Level 1 gives 7 over one type, Level 12 gives 10 over six
        // types, and Level 21 gives 12 over eight types.
        List<WorldResourceSpawn> plantSpawns = WorldResourceHelper.getPlantSpawnRandomized(plantList, 7 + Level / 4);

        foreach (WorldResourceSpawn resourceSpawn in plantSpawns)
            list.Add(resourceSpawn);

        List<EWorldResourceType> gemList = new List<EWorldResourceType>();

        gemList.Add(EWorldResourceType.RubyVein);
        gemList.Add(EWorldResourceType.SapphireVein);
        gemList.Add(EWorldResourceType.EmeraldVein);
        gemList.Add(EWorldResourceType.AmethystVein);
        gemList.Add(EWorldResourceType.AmberVein);
        gemList.Add(EWorldResourceType.OnyxVein);

        // Gems follow the same rule as the Jungle biomes: 2 + Level / 10, so Level 25 gives 4.
        List<WorldResourceSpawn> spawnList = WorldResourceHelper.getPlantSpawnRandomized(gemList, 2 + Level / 10);

        foreach (WorldResourceSpawn resourceSpawn in spawnList)
            list.Add(resourceSpawn);

        return list;
    }

    /// <summary>
    /// These four overrides pair with getOldBiomeData below, which sets the inherited myCurrent
    /// fields to a second set of values.
    /// </summary>
    protected override Single BiomeMountainHeight
    {
        get
        {
            return 12;
        }
    }

    protected override Single BiomeDetailHeight
    {
        get
        {
            return 6;
        }
    }

    protected override Single BiomeMountainFactor
    {
        get
        {
            return 0.0133623f;
        }
    }

    protected override Single BiomeDetailFactor
    {
        get
        {
            return 0.0014623f;
        }
    }

    /// <summary>
    /// Writes mountain height 7, detail height 3 and mountain factor 0.0117623 instead of the 12, 6
    /// and 0.0133623 returned above. The detail factor 0.0014623 is the same in both sets.
    /// </summary>
    protected override void getOldBiomeData()
    {
        myCurrentBiomeMountainHeight = 7;
        myCurrentBiomeDetailHeight = 3;
        myCurrentBiomeMountainFactor = 0.0117623f;
        myCurrentBiomeDetailFactor = 0.0014623f;
    }

    /// <summary>
    /// Five prefab groups are registered before the well dungeon generator.
    /// </summary>
    protected override void InitBiome(Random rnd)
    {
        //  horizontal
        BiomePrefabGroup prefabGroup = new BiomePrefabGroup((Byte)19, (Byte)16);
        registerObject(3000, prefabGroup);

        //  corner
        prefabGroup = new BiomePrefabGroup((Byte)23, (Byte)24);
        registerObject(1000, prefabGroup);

        //  vertical        
        prefabGroup = new BiomePrefabGroup((Byte)20, (Byte)21, (Byte)22);
        registerObject(4000, prefabGroup);

        //  edge
        prefabGroup = new BiomePrefabGroup((Byte)14, (Byte)1, (Byte)2);
        registerObject(1000, prefabGroup);

        //  big one
        prefabGroup = new BiomePrefabGroup((Byte)3, (Byte)4, (Byte)5, (Byte)13);
        registerObject(8000, prefabGroup);

        // Eleven room names, including WellRoom4A and WellRoom4B, which the Flower variant's list
        // does not have.
        registerDungeonGenerator(typeof(DungeonGeneratorMiddleAgesBasic), 
                                 "Area.Dungeon.Middleages.Well", 
                                 new String[] {"WellEntrance1A", 
                                                "WellBoss1A", 
                                                "WellRoom1A", 
                                                "WellRoom1B",
                                                "WellRoom1C", 
                                                "WellRoom2A", 
                                                "WellRoom2B", 
                                                "WellRoom3A", 
                                                "WellRoom3B",
                                                "WellRoom4A",
                                                "WellRoom4B"},
                                 1);
    }

    /// <summary>
    /// Unlike the Jungle biomes, the outer group calls initBandits directly with no sub-groups. The
    /// gnome group again takes the remaining chance, so the two values add up to 1.
    /// </summary>
    protected override void InitMobGroups()
    {
        Single treasureGnomeProb = CGlobals.SPAWNSYSTEM_CHANCE_TREASUREGNOME;

        startMobGroup(1 - treasureGnomeProb);

        // likely bandits
        initBandits();

        endMobGroup();

        //  treasure gnomes
        startMobGroup(treasureGnomeProb);
        initTreasureGnomes();
        endMobGroup();
    }

    /// <summary>
    /// Builds a new cave generator on every call, with its own area key and three room names, and
    /// passes it with the chosen wall to spawnWallDungeon. It is not registered the way the well
    /// generator is in InitBiome.
    /// </summary>
    void spawnCave(Random rnd, EDirection wall)
    {
        DungeonGeneratorBase tgen = new DungeonGeneratorMiddleAgesCave(
            "Area.Dungeon.Middleages.BanditCave",
            new String[]{ "Cave1A", "Cave2A", "Cave3A" });

        spawnWallDungeon(rnd, tgen, wall);
    }

    /// <summary>
    /// Level 1 always gets POIs 220 and 150, always takes the farm_spawn branch, always gets a
    /// treasure must-see and never gets the second must-see. Because || and &amp;&amp;
    /// short-circuit, those Level 1 checks also skip their rnd draws, so the draw sequence at Level
    /// 1 differs from other levels for the same seed.
    /// </summary>
    protected override void createPOIs(Random rnd)
    {
        if (Level == 1)
            spawnPOI(rnd, 220);

        if (Level == 1 || rnd.NextDouble() < CGlobals.BIOMES_TELEPORTER_CHANCE)
            spawnPOI(rnd, 150); // random_loot1

        // Above Level 1, 40% of biomes get one of 226 or 230 in place of the whole farm_spawn
        // block.
        if (Level > 1 && rnd.NextDouble() < 0.4)
        {
            if (rnd.NextDouble() < 0.5)
                spawnPOI(rnd, 226); // mc_teleport_1
            else
                spawnPOI(rnd, 230); // field_obs_1
        }
        else
        {
            spawnPOI(rnd, 229); // farm_spawn_1

            // must_see_1
            if (Level == 1 || rnd.NextDouble() < 0.6)
            {
                if (rnd.NextDouble() < 0.5)
                    spawnPOI(rnd, 210); // biome_q_treasure_1
                else
                    spawnPOI(rnd, 211); // biome_q_treasure_2
            }
            else
            {
                if (rnd.NextDouble() < 0.5)
                    spawnPOI(rnd, 218); // biome_q_village_1
                else
                    spawnPOI(rnd, 219); // biome_q_farm_1
            }

            // must_see_2
            if (Level > 1 && rnd.NextDouble() < 0.4)
            {
                if (rnd.NextDouble() < 0.5)
                    spawnPOI(rnd, 222); // biome_q_sight_1
                else
                    spawnPOI(rnd, 223); // biome_q_sight_2
            }            
        }

        // must_see_3
        if (Level >= 5 && rnd.NextDouble() < 0.4)
        {
        }

        // bandit camp || bandit cave
        if (Level >= 5)
        {
            // count is 2 or 3, and each slot rolls once: a value below 0.65 gives a camp,
            // otherwise a cave.
            Int32 count = 2 + rnd.Next(2);

            for (int i = 0; i < count; ++i)
            {
                Double sample = rnd.NextDouble();

                // sample is drawn first and the wall gets a separate draw. NextDouble × 4 lies in
                // [0, 4), so truncation gives 0 to 3; for example, 0.8 gives 3.2 and wall 3.
                if (sample < 0.65)
                    spawnPOI(rnd, 215); // bandit_camp
                else
                    spawnCave(rnd, (EDirection)(Int32)(rnd.NextDouble() * 4));
            }
        }

        // farm_obs_1 || farm_obs_2 || farm_obs_3
        for (int i = 0; i < 2; ++i)
        {
            // Two independent 40% tries, so zero, one or two of POI 221 appear.
            if (rnd.NextDouble() < 0.4)
                spawnPOI(rnd, 221); // farm_obs_1
        }

        // maze coin
        if (rnd.NextDouble() < 0.3)
            spawnPOI(rnd, 227); // maze_coins_1
        else
            spawnPOI(rnd, 228); // maze_coins_2

        // mc_radar || mc_defense
        Int32 count2 = 1 + rnd.Next(2);
        // Next(2) gives one or two of POI 200.
        for (int i = 0; i < count2; ++i )
            spawnPOI(rnd, 200); // mc_radar

        // farm_1 || farm_2 || mine_1 || mine_2
        count2 = 2 + rnd.Next(2);
        // Two or three farm POIs, each drawn separately: a value below 0.2 gives 203, otherwise
        // 202. The float 0.2f is widened to double for the comparison.
        for (int i = 0; i < count2; ++i)
            spawnPOI(rnd, (Byte)(rnd.NextDouble() < 0.2f ? 203 : 202)); // farm_2

        // farm_3 || farm_4
        if (Level >= 5)
        {
            // Only at Level 5 and up: Next(3) gives 2, 3 or 4 of POI 204.
            count2 = 2 + rnd.Next(3);
            for (int i = 0; i < count2; ++i)
                spawnPOI(rnd, 204); // farm_3
        }

        // mine_3 || mine_4
        count2 = 2 + rnd.Next(2);
        // Two or three of POI 205 at every level.
        for (int i = 0; i < count2; ++i)
            spawnPOI(rnd, 205); // mine_3
    }

    /// <summary>
    /// No extra state exists, so the base token is returned as is.
    /// </summary>
    public override WorldBiomeToken GetProtocolToken()
    {
        return base.GetProtocolToken();
    }
}
