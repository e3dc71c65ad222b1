/*
 * Defines the mushroom variant of the Jungle biome. It uses the same hooks as the Maya variant but
 * with its own numbers: different resource values, seven prefab groups, the root dungeon
 * generator, shroom slimes, and a layout of treasure, village or farm, temples and mines. All
 * generation randomness comes from the Random passed to InitBiome and createPOIs, so the order of
 * draws decides the result for a given seed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Shares the Jungle tag with the Maya variant at 0.25, and passes an extra UInt16 value 7 that the
/// Maya attribute does not have.
/// </summary>
[BiomeGen(EBiomes.Jungle, 0.25f, (UInt16)7)]
public class WorldBiomeJungleShroom : WorldBiomeBase
{
    /// <summary>
    /// The three constructors only forward to the base, since the class declares no fields.
    /// </summary>
    public WorldBiomeJungleShroom(Int32 bx, Int32 by, UInt16 level, Boolean[] entrances) : base (bx, by, level, entrances) 
    {
    }

    public WorldBiomeJungleShroom(MemoryStream ms) : base(ms)
    {
    }

    public WorldBiomeJungleShroom(WorldBiomeToken token) : base(token)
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
            return "Area.Biome.Jungle.Shroom";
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
            return "ShroomBiome";
        }
    }

    public override EDayNightCycles DayNightCycle
    {
        get
        {
            return EDayNightCycles.JungleShroom;
        }
    }

    /// <summary>
    /// Fixed at 1, unlike the Maya variant, which follows PathSize.
    /// </summary>
    protected override Int32 ObjectDistanceToPath
    {
        get
        {
            return 1;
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
    /// Same structure as the Maya list with different numbers (wood 12, flax 20, herbs 5 and 7,
    /// root 10) and no pineapple entry. The Level 50 additions and the cocoa entry above Level 15
    /// are kept.
    /// </summary>
    protected override List<WorldResourceSpawn> getWorldResourceList()
    {
        List<WorldResourceSpawn> list = new List<WorldResourceSpawn>();

        list.Add(new WorldResourceSpawn(WorldResourceHelper.getOreType(Level), 7));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Metal5Vein, 4));
        list.Add(new WorldResourceSpawn(EWorldResourceType.CoalVein, 5));
        list.Add(new WorldResourceSpawn(WorldResourceHelper.getWoodType(Level), 12));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.Wood5Tree, 4));
        list.Add(new WorldResourceSpawn(EWorldResourceType.BananaTree, 7));
        if (Level > 15)
            list.Add(new WorldResourceSpawn(EWorldResourceType.CocoaBeanTree, 5));
        list.Add(new WorldResourceSpawn(EWorldResourceType.FlaxSeedPlant, 20));
        
        list.Add(new WorldResourceSpawn(EWorldResourceType.HealingHerbsPlant, 5));
        list.Add(new WorldResourceSpawn(EWorldResourceType.MagicalHerbsPlant, 7));
        list.Add(new WorldResourceSpawn(WorldResourceHelper.getRootType(Level), 10));
        if (Level >= 50)
            list.Add(new WorldResourceSpawn(EWorldResourceType.SaphhireRootPlant, 8));

        List<EWorldResourceType> gemList = new List<EWorldResourceType>();

        gemList.Add(EWorldResourceType.RubyVein);
        gemList.Add(EWorldResourceType.SapphireVein);
        gemList.Add(EWorldResourceType.EmeraldVein);
        gemList.Add(EWorldResourceType.AmethystVein);
        gemList.Add(EWorldResourceType.AmberVein);
        gemList.Add(EWorldResourceType.OnyxVein);

        // Levels 0 to 9 give 2 and Level 50 gives 7; the returned spawns are appended after the
        // fixed entries.
        List<WorldResourceSpawn> spawnList = WorldResourceHelper.getPlantSpawnRandomized(gemList, 2 + Level / 10);

        foreach (WorldResourceSpawn resourceSpawn in spawnList)
            list.Add(resourceSpawn);

        return list;
    }

    /// <summary>
    /// Registers seven prefab groups, each paired with a number for registerObject, followed by the
    /// root dungeon generator.
    /// </summary>
    protected override void InitBiome(Random rnd)
    {
        //  entrances
        BiomePrefabGroup prefabGroup = new BiomePrefabGroup((Byte)1, 
                                                            (Byte)2, 
                                                            (Byte)3, 
                                                            (Byte)4, 
                                                            (Byte)5, 
                                                            (Byte)6);
        registerObject(4000, prefabGroup);

        // lines
        prefabGroup = new BiomePrefabGroup((Byte)40, 
                                           (Byte)41, 
                                           (Byte)42, 
                                           (Byte)43,
                                           (Byte)44, 
                                           (Byte)45);
        registerObject(1000, prefabGroup);

        // cluster
        prefabGroup = new BiomePrefabGroup((Byte)50, 
                                           (Byte)51, 
                                           (Byte)52, 
                                           (Byte)53, 
                                           (Byte)54, 
                                           (Byte)55,
                                           (Byte)56);
        registerObject(3000, prefabGroup);

        // cross
        prefabGroup = new BiomePrefabGroup((Byte)46,
                                           (Byte)47,
                                           (Byte)48,
                                           (Byte)49);
        registerObject(2000, prefabGroup);

        // small
        prefabGroup = new BiomePrefabGroup((Byte)60, 
                                           (Byte)61, 
                                           (Byte)62, 
                                           (Byte)63, 
                                           (Byte)64,
                                           (Byte)65);
        registerObject(8000, prefabGroup);

        // big
        prefabGroup = new BiomePrefabGroup((Byte)69,
                                           (Byte)70);
        registerObject(500, prefabGroup);

        // Prefab 37 is also registered in the Maya variant, where it is paired with 250 instead of
        // 500.
        prefabGroup = new BiomePrefabGroup((Byte)37);
        registerObject(500, prefabGroup);

        // Nine room names: one entrance, one boss room and seven rooms.
        registerDungeonGenerator(typeof(DungeonGeneratorJungleRoot), 
                                 "Area.Dungeon.Jungle.Root", 
                                 new String[] {"RootEntrance0A", 
                                                "RootBoss0A", 
                                                "RootRoom0A", 
                                                "RootRoom0B", 
                                                "RootRoom1A", 
                                                "RootRoom1B", 
                                                "RootRoom2A", 
                                                "RootRoom3A", 
                                                "RootRoom3B"},
                                 1);
    }

    /// <summary>
    /// Same nesting as the Maya variant, with sub-group values 0.30, 0.50 and 0.20 and the gnome
    /// group outside. Only the slime sub-group differs, calling initSlimesShroom.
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
        initSlimesShroom();
        endMobGroup();

        // Closes the outer group, so the gnome group below is opened outside it.
        endMobGroup();

        //  treasure gnomes
        startMobGroup(treasureGnomeProb);
        initTreasureGnomes();
        endMobGroup();
    }

    /// <summary>
    /// Unlike the Maya layout, both must-see choices always happen: one treasure POI and one
    /// village-or-farm POI, each a 50/50 draw, before the temples and mines.
    /// </summary>
    protected override void createPOIs(Random rnd)
    {
        // NextDouble lies in [0, 1), so this succeeds with exactly the CGlobals chance.
        if (rnd.NextDouble() < CGlobals.BIOMES_TELEPORTER_CHANCE)
            spawnPOI(rnd, 150); // random_loot1

        // must_see_1
        if (rnd.NextDouble() < 0.5)
        {
            spawnPOI(rnd, 209); // biome_q_treasure_1
        }
        else
        {
            spawnPOI(rnd, 210); // biome_q_treasure_2
        }

        if (rnd.NextDouble() < 0.5)
        {
            spawnPOI(rnd, 201); // biome_q_village_1
        }
        else
        {
            spawnPOI(rnd, 202); // biome_q_farm_1
        }

        // shroom_temple || shroom_temple_2
        Int32 count = 1 + rnd.Next(2);
        // count is 1 or 2, so at least one temple always appears.
        for (int i = 0; i < count; ++i)
            spawnPOI(rnd, 205); // shroom_temple

        // 3 + Next(2) gives three or four mines, more than any other POI in this layout.
        count = 3 + rnd.Next(2);
        for (int i = 0; i < count; ++i)
            spawnPOI(rnd, 208); // shroom_mine
    }

    /// <summary>
    /// No state is added beyond the base, so the base token is returned unchanged.
    /// </summary>
    public override WorldBiomeToken GetProtocolToken()
    {
        return base.GetProtocolToken();
    }
}
