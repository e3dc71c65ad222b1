/*
 * Works out how many hits a chest takes and builds the item container it drops. The dungeon and
 * biome overloads only settle a difficulty level and biome, then call the core overload that takes
 * chest type, level and biome. The dungeon overload then hands the finished container back to the
 * dungeon to add its own drops. The core overload reads the level only to pick potion tiers,
 * through the two private helpers at the end.
 */
using System;
using System.Linq;
using UnityEngine;

public static class ChestHelper
{
    /// <summary>
    /// Any chest type without a case here gets 0.
    /// </summary>
    public static int getLifeFor(EChestType chesttype)
    {
        switch (chesttype)
        {
            case EChestType.FoodChest:
                return 3;

            case EChestType.DefaultBronze:
            case EChestType.StartChest:
            case EChestType.BanditChest:
                return 5;

            case EChestType.DefaultSilver:
                return 6;

            case EChestType.DefaultGold:
                return 7;
        }
        return 0;
    }


    public static ItemDropContainer getDropContainerFor(EChestType chesttype, DungeonGeneratorBase dungeon)
    {
        // Dungeon chests always roll at the dungeon's highest area difficulty, not a random level
        // inside its range.
        ushort level = dungeon.MaxAreaDifficulty;
        ItemDropContainer ret = ChestHelper.getDropContainerFor(chesttype, level, dungeon.MyBiome.BiomeType);

        // Runs after the base groups are built, so the dungeon's own drops are added to a
        // container that already holds every group from the core overload.
        dungeon.addSpecialDropsToChests(ret, chesttype);

        return ret;
    }

    public static ItemDropContainer getDropContainerFor(EChestType chesttype, WorldBiomeBase biome)
    {
        // The int overload of Random.Range excludes its max, so the +1 makes MaxAreaDifficulty
        // reachable: min 5 and max 8 give a level from 5 to 8.
        ushort level = (ushort)UnityEngine.Random.Range((int)biome.MinAreaDifficulty, biome.MaxAreaDifficulty + 1);
        return ChestHelper.getDropContainerFor(chesttype, level, biome.BiomeType);
    }

    public static ItemDropContainer getDropContainerFor(EChestType chesttype, ushort level, EBiomes biome)
    {
        ItemDropContainer idc = new ItemDropContainer();

        switch (chesttype)
        {
            case EChestType.FoodChest:
                // A food chest gets no drop groups from this method and returns an empty
                // container.
                break;

            case EChestType.StartChest:
                {
                    idc.addDropGroup(new DGDropGroup(
                    new DGItemDrop("Apple", 1f, 3),
                    new DGItemDrop("Potato", 1f, 3)));
                    idc.addDropGroup(new DGMoneyDropGroup(UnityEngine.Random.Range(2f, 4f)));
                }
                break;

            case EChestType.BanditChest:
                {
                    // Eight identical fabric or leather drops, in pairs with chances 1, 0.75, 0.5
                    // and 0.25, so the first two entries carry full chance.
                    idc.addDropGroup(new DGChancedDropGroup(
                        new DGResourceDrop(1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.75f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.75f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.5f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.5f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.25f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages),
                        new DGResourceDrop(0.25f, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseAdditionalStages)));
                    idc.addDropGroup(new DGMoneyDropGroup(UnityEngine.Random.Range(3f, 6f)));
                }
                break;

            case EChestType.DefaultBronze:
            case EChestType.DefaultSilver:
            case EChestType.DefaultGold:
                {
                    // Only bronze takes the reduced branch. Silver and gold run exactly the same
                    // steps, so this method builds the same groups for both.
                    bool isHalfRarity = chesttype == EChestType.DefaultBronze;
                    float rarityMultiplier = 1.0f;
                    // Each gem and resource chance below is this 0.4 times 1, so every one of them
                    // is 0.4.
                    float resourceMultiplier = 0.4f;
                    // Money ranges are 8 to 12 for bronze and 20 to 24 for silver and gold. The
                    // float overload of Random.Range can return either end.
                    float moneyRandomMin = isHalfRarity ? 8.0f : 20.0f;
                    float moneyRandomMax = isHalfRarity ? 12.0f : 24.0f;
                    if (isHalfRarity)
                    {
                        idc.addDropGroup(new DGChancedDropGroup(
                            new DGEquipmentDrop(1f),
                            new DGEquipmentDrop(0.5f)));
                    }
                    else
                    {
                        idc.addDropGroup(new DGChancedDropGroup(
                            new DGEquipmentDrop(1f,
                                rarityMultiplier),
                            new DGEquipmentDrop(1f,
                                rarityMultiplier),
                            new DGEquipmentDrop(0.5f,
                                rarityMultiplier)));
                    }
                    // HealthPotions and ManaPotions
                    {
                        float potionChance = 0.1f;
                        float manaPotionChance = 0.3495f;
                        if (isHalfRarity)
                        {
                            potionChance = 0.05f;
                            manaPotionChance = 0.195f;
                        }
                        // Health potion candidates are made for level, level + 1 and level + 2,
                        // with a limit of 1, so near a band edge a higher tier can appear. At
                        // level 9 they are HealPotion0, HealPotion1 and HealPotion1.
                        idc.addDropGroup(new DGLimitedChancedDropGroup(1,
                            getHealthPotionDrop(potionChance, level),
                            getHealthPotionDrop(potionChance, (ushort)(level + 1)),
                            getHealthPotionDrop(potionChance, (ushort)(level + 2))));
                        // Mana potions use only the base level, unlike the three-step health
                        // potion group above.
                        idc.addDropGroup(new DGChancedDropGroup(getManaPotionDrop(manaPotionChance, level)));
                    }
                    idc.addDropGroup(new DGMoneyDropGroup(UnityEngine.Random.Range(moneyRandomMin, moneyRandomMax)));
                    if (!isHalfRarity)
                    {
                        // Silver and gold draw with a limit of 3 from one gem and three fabric or
                        // leather drops. Bronze, below, has a limit of 1 over one gem and one
                        // resource.
                        idc.addDropGroup(new DGLimitedChancedDropGroup(3,
                            new DGGemDrop(resourceMultiplier * 1, EGemType.All, EGemStage.All),
                            new DGResourceDrop(resourceMultiplier * 1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseCraftingAdditionalStages),
                            new DGResourceDrop(resourceMultiplier * 1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseCraftingAdditionalStages),
                            new DGResourceDrop(resourceMultiplier * 1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseCraftingAdditionalStages)));
                    }
                    else
                    {
                        idc.addDropGroup(new DGLimitedChancedDropGroup(1,
                                new DGGemDrop(resourceMultiplier * 1, EGemType.All, EGemStage.All),
                                new DGResourceDrop(resourceMultiplier * 1, EResourceType.Fabric | EResourceType.Leather, EResourceCategory.BaseCraftingAdditionalStages)));
                    }
                    if (!isHalfRarity)
                    {
                        float recipeLinearChance = 0.02f;
                        // Recipe drops come only from silver and gold chests: four recipes at 0.02
                        // each, limited to 1.
                        idc.addDropGroup(new DGLimitedChancedDropGroup(1,
                        new DGItemDrop("RecipeChef", recipeLinearChance),
                        new DGItemDrop("RecipeBuilderWeapon", recipeLinearChance),
                        new DGItemDrop("RecipeBuilderArmor", recipeLinearChance),
                        new DGItemDrop("RecipeBuilderTrinket", recipeLinearChance)));
                    }
                    break;
                }
        }

        // Chest types without a case fall through and return an empty container.
        return idc;
    }

    /// <summary>
    /// Picks the tier in bands of ten with the upper bound excluded: below 10 gives HealPotion0, 10
    /// to 19 gives HealPotion1, and 50 or more gives HealPotion5. Level 27 yields HealPotion2.
    /// </summary>
    private static DGItemDrop getHealthPotionDrop(float chance, ushort level)
    {
        if (level < 10)
        {
            return new DGItemDrop("HealPotion0", chance);
        }
        else if (level < 20)
        {
            return new DGItemDrop("HealPotion1", chance);
        }
        else if (level < 30)
        {
            return new DGItemDrop("HealPotion2", chance);
        }
        else if (level < 40)
        {
            return new DGItemDrop("HealPotion3", chance);
        }
        else if (level < 50)
        {
            return new DGItemDrop("HealPotion4", chance);
        }
        else
        {
            return new DGItemDrop("HealPotion5", chance);
        }
    }

    /// <summary>
    /// Uses the same bands as the health potions: level 10 gives ManaPotion1, and 50 or more gives
    /// ManaPotion5.
    /// </summary>
    private static DGItemDrop getManaPotionDrop(float chance, ushort level)
    {
        if (level < 10)
        {
            return new DGItemDrop("ManaPotion0", chance);
        }
        else if (level < 20)
        {
            return new DGItemDrop("ManaPotion1", chance);
        }
        else if (level < 30)
        {
            return new DGItemDrop("ManaPotion2", chance);
        }
        else if (level < 40)
        {
            return new DGItemDrop("ManaPotion3", chance);
        }
        else if (level < 50)
        {
            return new DGItemDrop("ManaPotion4", chance);
        }
        else
        {
            return new DGItemDrop("ManaPotion5", chance);
        }
    }
}
