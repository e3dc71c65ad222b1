/*
 * Gives gatherable world resources their network prefab, hit count, loot, minimap icon and XP per
 * hit. Almost every check compares enum values by range, such as above ObsidianVein and up to
 * Wood5Tree, so the code depends on the enum's declared order. Some drop item ids come from
 * swapping parts of the enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bolt;

public static class WorldResourceHelper
{
    public static PrefabId getBoltPrefabFor(EWorldResourceType type)
    {
        // Only types after MangoTree up to CactusFruitBush use the regrowing prefab. Every other
        // type uses the plain one.
        if (type > EWorldResourceType.MangoTree && type <= EWorldResourceType.CactusFruitBush)
        {
            return BoltPrefabs.WorldRegrowResource;
        }

        return BoltPrefabs.WorldResource;
    }

    public static byte getMaxHitsFor(EWorldResourceType type)
    {
        if (type <= EWorldResourceType.OnyxVein)
        {
            // The +1 makes WORLDRESOURCES_MAX_DROPS reachable, because the int overload of
            // Random.Range excludes its max.
            int ret = UnityEngine.Random.Range(CGlobals.WORLDRESOURCES_MIN_DROPS, CGlobals.WORLDRESOURCES_MAX_DROPS + 1);

            if (type > EWorldResourceType._None && type <= EWorldResourceType.ObsidianVein)
            {
                ret += CGlobals.WORLDRESOURCES_AMOUNTMODIFIER_ORE;
            }
            else if (type > EWorldResourceType.ObsidianVein && type <= EWorldResourceType.Wood5Tree)
            {
                ret += CGlobals.WORLDRESOURCES_AMOUNTMODIFIER_LOG;
            }
            else if (type > EWorldResourceType.Wood5Tree && type <= EWorldResourceType.OnyxVein)
            {
                ret += CGlobals.WORLDRESOURCES_AMOUNTMODIFIER_GEM;
            }

            // Raises the total to at least 2 after the category modifier is added, so a small roll
            // plus a modifier never drops below 2.
            if (ret < 2) ret = 2;

            return (byte)ret;
        }
        else if (type > EWorldResourceType.MangoTree && type <= EWorldResourceType.CactusFruitBush)
        {
            if (type == EWorldResourceType.CherryTree)
            {
                return (byte)UnityEngine.Random.Range(3, 5 + 1);
            }

            return (byte)UnityEngine.Random.Range(2, 3 + 1);
        }
        else if (type > EWorldResourceType.CactusFruitBush && type < EWorldResourceType.MushroomShroom)
        {
            if (type == EWorldResourceType.StrawberryPlant)
            {
                return (byte)UnityEngine.Random.Range(3, 4 + 1);
            }
            else if (type == EWorldResourceType.TomatoPlant)
            {
                return (byte)UnityEngine.Random.Range(2, 3 + 1);
            }
            else if (type == EWorldResourceType.BellPepperPlant)
            {
                return (byte)UnityEngine.Random.Range(2, 3 + 1);
            }
            else if (type == EWorldResourceType.BeanPlant)
            {
                return (byte)UnityEngine.Random.Range(2, 3 + 1);
            }
            else if (type == EWorldResourceType.FlaxSeedPlant)
            {
                return (byte)UnityEngine.Random.Range(2, 3 + 1);
            }
        }

        // Every type not handled above takes a single hit.
        return 1;
    }

    /// <summary>
    /// Bands use an inclusive upper bound: 10 or less gives Metal0Vein and above 40 gives
    /// Metal4Vein. At level 10 this gives the lowest band, while the potion helpers in ChestHelper
    /// already use tier 1.
    /// </summary>
    public static EWorldResourceType getOreType(ushort level)
    {
        if (level <= 10)
        {
            return EWorldResourceType.Metal0Vein;
        }
        else if (level <= 20)
        {
            return EWorldResourceType.Metal1Vein;
        }
        else if (level <= 30)
        {
            return EWorldResourceType.Metal2Vein;
        }
        else if (level <= 40)
        {
            return EWorldResourceType.Metal3Vein;
        }
        return EWorldResourceType.Metal4Vein;
    }

    public static EWorldResourceType getWoodType(ushort level)
    {
        if (level <= 10)
        {
            return EWorldResourceType.Wood0Tree;
        }
        else if (level <= 20)
        {
            return EWorldResourceType.Wood1Tree;
        }
        else if (level <= 30)
        {
            return EWorldResourceType.Wood2Tree;
        }
        else if (level <= 40)
        {
            return EWorldResourceType.Wood3Tree;
        }
        return EWorldResourceType.Wood4Tree;
    }

    /// <summary>
    /// Uses the same inclusive bands of ten as getOreType and getWoodType, ending at
    /// EmeraldRootPlant above 40.
    /// </summary>
    public static EWorldResourceType getRootType(ushort level)
    {
        if (level <= 10)
        {
            return EWorldResourceType.RubyRootPlant;
        }

        if (level <= 20)
        {
            return EWorldResourceType.AmberRootPlant;
        }

        if (level <= 30)
        {
            return EWorldResourceType.AmethystRootPlant;
        }

        if (level <= 40)
        {
            return EWorldResourceType.OnyxRootPlant;
        }
        return EWorldResourceType.EmeraldRootPlant;
    }

    public static ItemDropContainer getDropContainerFor(EWorldResourceType type, bool isRich)
    {
        ItemDropContainer ret = new ItemDropContainer();

        // The item ids below are built by replacing parts of this enum name, so renaming an enum
        // member changes which item drops.
        string name = type.ToString();

        // Vein
        if (type > EWorldResourceType._None && type <= EWorldResourceType.ObsidianVein)
        {
            // For example, a type named XVein drops XOre, plus a 0.04 gem dust chance from
            // getOreVeinDrop.
            ret.addDropGroup(new DGChancedDropGroup(getOreVeinDrop(name.Replace("Vein", "Ore"), isRich)));
        }
        // Tree
        else if (type > EWorldResourceType.ObsidianVein && type <= EWorldResourceType.Wood5Tree)
        {
            ret.addDropGroup(new DGChancedDropGroup(getItemDrop(name.Replace("Tree", "Log"), isRich)));
        }
        // Root
        else if (type > EWorldResourceType.Wood5Tree && type <= EWorldResourceType.OnyxVein)
        {
            // Four tiers with the suffixes 0 to 3 and weights that fall by a factor of 10, from
            // 1000 down to 1.
            ret.addDropGroup(new DGWeightedDropGroup(
                new DGItemDrop(name.Replace("Vein", "0"), 1000f),
                new DGItemDrop(name.Replace("Vein", "1"), 100f),
                new DGItemDrop(name.Replace("Vein", "2"), 10f),
                new DGItemDrop(name.Replace("Vein", "3"), 1f)));
        }
        // Bush
        else if (type > EWorldResourceType.OnyxVein && type <= EWorldResourceType.MangoTree)
        {
            // The rich flag is forced to false, so from here on each range gets exactly one drop
            // entry with chance 1.
            ret.addDropGroup(new DGChancedDropGroup(getItemDrop(name.Replace("Tree", string.Empty), false)));
        }
        // Shroom
        else if (type > EWorldResourceType.MangoTree && type <= EWorldResourceType.CactusFruitBush)
        {
            ret.addDropGroup(new DGChancedDropGroup(getItemDrop(name.Replace("Bush", string.Empty), false)));
        }
        // Plant
        else if (type > EWorldResourceType.CactusFruitBush && type <= EWorldResourceType.OnyxRootPlant)
        {
            ret.addDropGroup(new DGChancedDropGroup(getItemDrop(name.Replace("Plant", string.Empty), false)));
        }
        // Mushroom
        else if (type > EWorldResourceType.OnyxRootPlant && type <= EWorldResourceType.GlowlingShroom)
        {
            ret.addDropGroup(new DGChancedDropGroup(getItemDrop(name.Replace("Shroom", string.Empty), false)));
        }

        return ret;
    }

    /// <summary>
    /// Splits v spawns across the given plants with every plant getting at least one. For 3 plants
    /// and v = 7, counts start at [1,1,1] and 4 random increments bring the total to 7. If v is
    /// below the plant count, each plant gets exactly 1.
    /// </summary>
    public static List<WorldBiomeBase.WorldResourceSpawn> getPlantSpawnRandomized(List<EWorldResourceType> plants, int v)
    {
        if (plants == null || plants.Count == 0)
        {
            return new List<WorldBiomeBase.WorldResourceSpawn>();
        }

        List<int> freqs = new List<int>(plants.Count);

        for (int i = 0; i < plants.Count; i++)
        {
            freqs.Add(1);
        }

        v -= plants.Count;

        for (int i = 0; i < v; i++)
        {
            int index = UnityEngine.Random.Range(0, plants.Count);
            freqs[index]++;
        }

        List<WorldBiomeBase.WorldResourceSpawn> ret = new List<WorldBiomeBase.WorldResourceSpawn>();
        for (int i = 0; i < freqs.Count; i++)
        {
            // Each count is cast to byte, one entry per input plant in the same order.
            ret.Add(new WorldBiomeBase.WorldResourceSpawn(plants[i], (byte)freqs[i]));
        }

        return ret;
    }


    public static EMinimapIcon getMinimapIcon(EWorldResourceType type, bool isRich)
    {
        // The veins and the range after Wood5Tree up to OnyxVein both show the ore vein icon.
        if (type > EWorldResourceType._None && type <= EWorldResourceType.ObsidianVein
            || type > EWorldResourceType.Wood5Tree && type <= EWorldResourceType.OnyxVein)
        {
            return EMinimapIcon.OreVein;
        }
        else if (type > EWorldResourceType.ObsidianVein && type <= EWorldResourceType.Wood5Tree)
        {
            return EMinimapIcon.Tree;
        }
        else if (type > EWorldResourceType.OnyxVein && type <= EWorldResourceType.GlowlingShroom)
        {
            return EMinimapIcon.Plant;
        }

        return EMinimapIcon.None;
    }

    public static string getHitEffectFor(EWorldResourceType type)
    {
        return null;
    }

    public static string getDestroyEffectFor(EWorldResourceType type)
    {
        return null;
    }

    public static uint getXPAmountForHit(EWorldResourceType type, ushort level)
    {
        // Fixed at 1, so richness never changes the XP.
        float richModifier = 1f;
        // Integer maths: level 10 with 4 max hits gives (120 + 20) / 8 = 17. getMaxHitsFor is
        // called again here and may roll a different hit count than the resource actually has.
        uint gatheringXp = (uint)(((12 * level) + 20) / (2 * getMaxHitsFor(type)));
        // Adds a random 0 to 25 percent bonus, so the 17 above becomes 17 to 21 after truncation.
        float random = (1f + (0.25f * UnityEngine.Random.value));

        return (uint)(richModifier * gatheringXp * random);
    }

    private static DGItemDrop[] getOreVeinDrop(string id, bool isRich)
    {
        // A rich vein yields three ore entries and a normal vein one, followed by a single gem
        // dust entry at 0.04.
        var ret = getItemDrop(id, 1, isRich ? 3 : 1);
        ret.Add(new DGGemDrop(0.04f, EGemType.All, EGemStage.DustShard));

        return ret.ToArray();
    }

    private static DGItemDrop[] getItemDrop(string id, bool isRich)
    {
        return getItemDrop(id, 1, isRich ? 3 : 1).ToArray();
    }

    private static List<DGItemDrop> getItemDrop(string id, int minamount, int maxamount)
    {
        List<DGItemDrop> ret = new List<DGItemDrop>();

        for (int i = 0; i < maxamount; i++)
        {
            // The first minamount entries get chance 1 and each later one gets 1/(i+1). With min 1
            // and max 3 the chances are 1, 0.5 and about 0.33.
            ret.Add(new DGItemDrop(id, i < minamount ? 1f : 1f / (i + 1)));
        }

        return ret;
    }
}
