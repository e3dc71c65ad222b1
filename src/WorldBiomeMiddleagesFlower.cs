/*
 * Defines the flower variant of the Middleages biome, sharing the farm biome's block ids, music
 * and day-night cycle. It overrides only the identity values, four prefab groups and a well
 * dungeon. It registers no mob groups, does not override getWorldResourceList, and places at most
 * the single teleporter-chance POI.
 */
using System;
using System.IO;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Has no BiomeGen attribute, unlike the other three biome classes in this document.
/// </summary>
public class WorldBiomeMiddleagesFlower : WorldBiomeBase
{
    /// <summary>
    /// All three constructors forward to the base; the class declares no fields.
    /// </summary>
    public WorldBiomeMiddleagesFlower(Int32 bx, Int32 by, UInt16 level, Boolean[] entrances) : base (bx, by, level, entrances) 
    {
    }

    public WorldBiomeMiddleagesFlower(MemoryStream ms) : base(ms)
    {
    }

    public WorldBiomeMiddleagesFlower(WorldBiomeToken token) : base(token)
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
            return "Area.Biome.Middleages.Flower";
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
    /// Two here, between the Shroom variant's 1 and the Farm variant's 4.
    /// </summary>
    protected override Int32 ObjectDistanceToPath
    {
        get
        {
            return 2;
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
    /// Four prefab groups are registered, then the well generator. The second group passes 17 and
    /// 18 without the Byte casts used elsewhere.
    /// </summary>
    protected override void InitBiome(Random rnd)
    {
        BiomePrefabGroup prefabGroup = new BiomePrefabGroup((Byte)14, 
                                                            (Byte)1,
                                                            (Byte)2);
        registerObject(1000, prefabGroup);

        prefabGroup = new BiomePrefabGroup(17, 18);
        registerObject(8000, prefabGroup);

        // s2, m2 - m5, b3, b4
        prefabGroup = new BiomePrefabGroup((Byte)6,  // s2
                                           (Byte)8,  // m2 
                                           (Byte)9,  // m3
                                           (Byte)10, // m4
                                           (Byte)11, // m5
                                           (Byte)12, // b3 
                                           (Byte)13);// b4 
        registerObject(6000, prefabGroup);

        prefabGroup = new BiomePrefabGroup((Byte)3,
                                           (Byte)4, 
                                           (Byte)5);
        registerObject(2000, prefabGroup);

        // Same generator type and area key as the Farm biome, with nine room names instead of
        // eleven.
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
                                                "WellRoom3B"},
                                 1);
    }

    protected override void InitMobGroups()
    {
        // no groups needed here
    }

    /// <summary>
    /// Only the teleporter-chance draw is made, so no other POI is placed in this biome.
    /// </summary>
    protected override void createPOIs(Random rnd)
    {
        if (rnd.NextDouble() < CGlobals.BIOMES_TELEPORTER_CHANCE)
            spawnPOI(rnd, 150); // random_loot1
    }

    /// <summary>
    /// Nothing beyond the base state exists, so the base token is returned unchanged.
    /// </summary>
    public override WorldBiomeToken GetProtocolToken()
    {
        return base.GetProtocolToken();
    }
}
