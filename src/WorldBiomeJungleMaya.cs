/*
 * Defines the Maya variant of the Jungle biome. It is a WorldBiomeBase subclass that supplies
 * fixed identity values (area key, color, music, day-night cycle and block ids) and fills in the
 * generation hooks. getWorldResourceList builds a resource table that scales with Level. InitBiome
 * registers prefab groups and a dungeon generator, and InitMobGroups nests start and end mob-group
 * calls. createPOIs places points of interest using draws from the shared Random. The class holds
 * no fields, so the three constructors only forward to the base and the protocol token is the base
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Tagged as a Jungle biome with 0.75; the Shroom variant below carries the same tag with 0.25, so
/// the two values add up to 1.0.
/// </summary>
[BiomeGen(EBiomes.Jungle, 0.75f)]
public class WorldBiomeJungleMaya : WorldBiomeBase
{
    /// <summary>
    /// All three construction routes (fresh coordinates with level and entrance flags, a
    /// MemoryStream, or a WorldBiomeToken) go straight to the base with no extra work, since the
    /// class declares no state of its own.
    /// </summary>
    public WorldBiomeJungleMaya(Int32 bx, Int32 by, UInt16 level, Boolean[] entrances) : base (bx, by, level, entrances) 
    {
    }

    public WorldBiomeJungleMaya(MemoryStream ms) : base(ms)
    {
    }

    public WorldBiomeJungleMaya(WorldBiomeToken token) : base(token)
    {
    }

    public override EBiomes BiomeType
    {
        get
        {
            return EBiomes.Jungle;
        }
    }

    public override string AreaNameKey
    {
        get
        {
            return "Area.Biome.Jungle.Maya";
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
            return "JungleBiome";
        }
    }

    public override EDayNightCycles DayNightCycle
    {
        get
        {
            return EDayNightCycles.JungleMaya;
        }
    }

    /// <summary>
    /// Ties the distance to the inherited PathSize value instead of a constant, as the other biomes
    /// in this document use (1, 4 and 2).
    /// </summary>
    protected override Int32 ObjectDistanceToPath
    {
        get
        {
            return PathSize;
        }
    }

    public override UInt16 Block_Dirt
    {
        get
        {
            return 4;
        }
    }

    public override UInt16 Block_GroundStart
    {
        get
        {
            return 1;
        }
    }

    public override UInt16 Block_DarkGroundStart
    {
        get
        {
            return 16;
        }
    }

    public override UInt16 Block_PathStart
    {
        get { return 5; }
    }

    public override UInt16 Block_PathEdgeStart
    {
        get { return 8; }
    }

    /// <summary>
    /// Builds the list in three layers: fixed entries, entries gated by Level thresholds (above 10,
    /// above 15, and 50 or more), and a randomized gem block appended last. getOreType, getWoodType
    /// and getRootType pick a type from Level, and at Level 50 or more a fixed entry is added next
    /// to each of them.
    /// </summary>
    protected override List<WorldResourceSpawn> getWorldResourceList()
    {
        List<WorldResourceSpawn> list = new List<WorldResourceSpawn>();

        list.Add(new WorldResourceSpawn(WorldResourceHelper.getOreType(Level), 7));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Metal5Vein, 4));
        list.Add(new WorldResourceSpawn(EWorldResourceType.CoalVein, 5));
        list.Add(new WorldResourceSpawn(WorldResourceHelper.getWoodType(Level), 15));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Wood5Tree, 5));
        list.Add(new WorldResourceSpawn(EWorldResourceType.BananaTree, 7));
        if (Level > 15)
            list.Add(new WorldResourceSpawn(EWorldResourceType.CocoaBeanTree, 5));
        list.Add(new WorldResourceSpawn(EWorldResourceType.FlaxSeedPlant, 15));

        // Pineapple only appears above Level 10, and its value grows by one every five levels
        // through integer division: Level 11 gives 10 + 2 = 12, and Level 60 gives 10 + 12 = 22.
        if (Level > 10)
            list.Add(new WorldResourceSpawn(EWorldResourceType.PineapplePlant, (Byte)(10 + (Level / 5))));
        
        list.Add(new WorldResourceSpawn(EWorldResourceType.HealingHerbsPlant, 8));
        list.Add(new WorldResourceSpawn(EWorldResourceType.MagicalHerbsPlant, 12));
        list.Add(new WorldResourceSpawn(WorldResourceHelper.getRootType(Level), 7));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.SaphhireRootPlant, 5));

        List<EWorldResourceType> gemList = new List<EWorldResourceType>();

        gemList.Add(EWorldResourceType.RubyVein);
        gemList.Add(EWorldResourceType.SapphireVein);
        gemList.Add(EWorldResourceType.EmeraldVein);
        gemList.Add(EWorldResourceType.AmethystVein);
        gemList.Add(EWorldResourceType.AmberVein);
        gemList.Add(EWorldResourceType.OnyxVein);

        // The second argument rises by one per ten levels: Level 9 gives 2 + 0 = 2, and Level 35
        // gives 2 + 3 = 5. Every spawn the helper returns is appended after the fixed entries.
        List<WorldResourceSpawn> spawnList = WorldResourceHelper.getPlantSpawnRandomized(gemList, 2 + Level / 10);

        foreach (WorldResourceSpawn resourceSpawn in spawnList)
            list.Add(resourceSpawn);

        return list;
    }

    /// <summary>
    /// Registers six prefab groups, each paired with a number for registerObject, then one dungeon
    /// generator. Prefab id 26 appears in both the first and the third group.
    /// </summary>
    protected override void InitBiome(Random rnd)
    {
        BiomePrefabGroup prefabGroup = new BiomePrefabGroup((Byte)26, 
                                                            (Byte)1, 
                                                            (Byte)2, 
                                                            (Byte)3, 
                                                            (Byte)4, 
                                                            (Byte)5,
                                                            (Byte)6);
        registerObject(6000, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)20, 
                                           (Byte)21, 
                                           (Byte)23, 
                                           (Byte)24, 
                                           (Byte)27,
                                           (Byte)30,
                                           (Byte)9,
                                           (Byte)10);
        registerObject(4000, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)25, 
                                           (Byte)26, 
                                           (Byte)28,
                                           (Byte)29);
        registerObject(4000, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)32, 
                                           (Byte)33,
                                           (Byte)34,
                                           (Byte)35);
        registerObject(5000, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)37);
        registerObject(250, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)22);
        registerObject(5000, prefabGroup);

        // The generator is passed as a Type together with its area name key and twelve room prefab
        // names: one entrance, two boss rooms and nine room variants.
        registerDungeonGenerator(typeof(DungeonGeneratorJungleBasic), 
                                 "Area.Dungeon.Jungle.Basic", 
                                 new String[] {"BasicEntrance0A", 
                                               "BasicBoss0A", 
                                               "BasicBoss0B",
                                               "BasicRoom0A", 
                                               "BasicRoom0B",
                                               "BasicRoom1A",
                                               "BasicRoom2A",
                                               "BasicRoom3A",
                                               "BasicRoom3B",
                                               "BasicRoom5A",
                                               "BasicRoom5B",
                                               "BasicRoom5C"},
                                 1);
    }

    /// <summary>
    /// The outer group gets 1 minus the treasure-gnome chance and wraps three sub-groups whose
    /// values 0.30, 0.50 and 0.20 add up to 1.0. The gnome group takes the remaining chance, so the
    /// two top-level values also add up to 1. Every startMobGroup here is closed by its own
    /// endMobGroup in reverse order of opening.
    /// </summary>
    protected override void InitMobGroups()
    {
        Single treasureGnomeProb = CGlobals.SPAWNSYSTEM_CHANCE_TREASUREGNOME;

        startMobGroup(1 - treasureGnomeProb);

        // goblins
        startMobGroup(0.30f);
        initGoblins();
        endMobGroup();

        // bad trigesman
        startMobGroup(0.50f);
        initBadTribesmen();
        endMobGroup();

        // slimes
        startMobGroup(0.20f);
        initSlimesJungle();
        endMobGroup();

        // Closes the outer group opened with 1 - treasureGnomeProb; the gnome group must only be
        // started after this so it is opened outside that group.
        endMobGroup();

        //  treasure gnomes
        startMobGroup(treasureGnomeProb);
        initTreasureGnomes();
        endMobGroup();
    }

    /// <summary>
    /// Every choice draws from the single rnd, which is also handed to each spawnPOI call. The
    /// order of draws therefore fixes the layout for a given seed, and moving or adding a draw
    /// changes every later result.
    /// </summary>
    protected override void createPOIs(Random rnd)
    {
        // NextDouble returns a value in [0, 1), so this fires with a probability equal to the
        // CGlobals chance.
        if (rnd.NextDouble() < CGlobals.BIOMES_TELEPORTER_CHANCE)
            spawnPOI(rnd, 150); // random_loot1

        // must_see_1
        if (rnd.NextDouble() < 0.5)
        {
            // Taken with chance 0.5; in that case nothing else is placed for this must-see slot.
            spawnPOI(rnd, 200); // biome_q_teleport_1
        }
        else
        {
            // The other half places the shortcut and then one of four POIs. Each of 209, 210, 201
            // and 202 ends up with 0.5 × 0.5 × 0.5 = 12.5% overall.
            spawnPOI(rnd, 213); // biome_q_shortcut_1
            if (rnd.NextDouble() < 0.5)
            {
                if (rnd.NextDouble() < 0.5)
                    spawnPOI(rnd, 209); // biome_q_treasure_1
                else
                    spawnPOI(rnd, 210); // biome_q_treasure_2
            }
            else
            {
                if (rnd.NextDouble() < 0.5)
                    spawnPOI(rnd, 201); // biome_q_village_1
                else
                    spawnPOI(rnd, 202); // biome_q_farm_1
            }
        }

        // maya_temple || maya_pyramide && maya_temple_2
        Int32 count = 1 + rnd.Next(3);

        // count starts at 1 to 3 because Next(3) yields 0, 1 or 2. With chance 0.75 the main
        // temple is placed and uses up one slot, so a roll of 2 plus the temple leaves 2 tries for
        // the second temple.
        if (rnd.NextDouble() < 0.75)
        {
            spawnPOI(rnd, 204); // maya_temple
            count -= 1;
        }

        // Each remaining slot is only a 50% try, so no second temple may appear even when count is
        // positive.
        for (int i = 0; i < count; ++i)
        {
            if (rnd.NextDouble() < 0.5)
                spawnPOI(rnd, 203); // maya_temple_2
        }

        // maya_mine_1 || maya_mine_2
        count = 1 + rnd.Next(2);

        // Next(2) yields 0 or 1, so one or two mines are placed, all with id 206.
        for (int i = 0; i < count; ++i)
            spawnPOI(rnd, 206); // maya_mine_1

        // maya_cave_1 || maya_cave_2
        count = 1 + rnd.Next(2);

        // Same rule as the mines: one or two caves, all with id 207.
        for (int i = 0; i < count; ++i)
            spawnPOI(rnd, 207); // maya_cave_1
    }

    /// <summary>
    /// The class adds no state beyond the base, so the base token is returned unchanged.
    /// </summary>
    public override WorldBiomeToken GetProtocolToken()
    {
        return base.GetProtocolToken();
    }
}
