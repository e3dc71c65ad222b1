/*
 * Builds a string-keyed recipe table once in OnAwake from the Lines table, four chef foods and
 * per-tier equipment; every ingredient and output ID is composed to match an item ID ItemDatabase
 * registers, such as "Metal2Ingot" or "Amber3". Each line's upgrades form a chain, Refining then
 * Science1 to Science5, and each tier's resource recipes require that tier's step.
 * getAllPossibleUnlearnedRecipes filters the same table by player and profession.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Every recipe: the masters' upgrades, the resource refining by tier (learned on reaching the
/// level) and the recipes learned from scrolls (chef food and random equipment).
/// </summary>
[Manager("Recipe Database")]
public class RecipeDatabase : BaseManager<RecipeDatabase>
{
    // upgrade line, its master's table, the upgrade category, the crafting category, the station
    // and the resource with its stages (base, crafted, refined)
    static readonly object[,] Lines = {
        { "Melting", ECraftingTable.MasterSmith, ECraftingCategory.UpgradeMelting, ECraftingCategory.Melting, ECraftingTable.Furnace, "Metal", new[] { "Ore", "Ingot" } },
        { "Wood", ECraftingTable.MasterCarpenter, ECraftingCategory.UpgradeWoodWorking, ECraftingCategory.WoodWorking, ECraftingTable.BenchSaw, "Wood", new[] { "Log", "Plank" } },
        { "Fabric", ECraftingTable.MasterTailor, ECraftingCategory.UpgradeTailoring, ECraftingCategory.Tailoring, ECraftingTable.Loom, "Fabric", new[] { "Scrap", "Bolt", "Thread" } },
        { "Leather", ECraftingTable.MasterTanner, ECraftingCategory.UpgradeLeatherwork, ECraftingCategory.Leatherwork, ECraftingTable.LeatherworkingStation, "Leather", new[] { "Scrap", "Section" } } };
    /// <summary>
    /// Player level for each upgrade step, indexed by tier n from 0 (Refining) to 5.
    /// </summary>
    static readonly ushort[] MasterLevels = { 5, 10, 20, 30, 40, 50 };

    /// <summary>
    /// add writes through the indexer, so a repeated recipe ID replaces the earlier one.
    /// </summary>
    Dictionary<string, BaseRecipe> m_recipes;

    public RecipeDatabase() { }

    public IEnumerable<BaseRecipe> AllRecipes
    {
        // The dictionary's live value collection, not a copy.
        get { return m_recipes.Values; }
    }

    public override void OnAwake()
    {
        base.OnAwake();
        m_recipes = new Dictionary<string, BaseRecipe>();
        for (int l = 0; l < Lines.GetLength(0); l++)
        {
            string line = (string)Lines[l, 0], res = (string)Lines[l, 5];
            string[] stages = (string[])Lines[l, 6];
            for (int n = 0; n <= 5; n++)
            {
                ushort level = (ushort)(n == 0 ? 1 : 10 * n);
                // Tier 0 needs nothing, tier 1 needs Refining and tier n above 1 needs Science n -
                // 1.
                string science = line + "Science" + n, prev = n == 0 ? null : n == 1 ? line + "Refining" : line + "Science" + (n - 1);
                string upgrade = n == 0 ? line + "Refining" : science;
                // Tier 0 resource recipes need nothing; tier n needs Science n.
                string[] needs = n == 0 ? new string[0] : new[] { science };
                // Costs the previous tier's crafted stage, e.g. n = 2 on Melting gives
                // MeltingScience2 at level 20, difficulty 4, from 20 Metal1Ingot; n = 0 and 1 both
                // use tier 0.
                add(new BaseRecipe(upgrade, EProfession.BuilderGeneric, (ECraftingTable)Lines[l, 1], (ECraftingCategory)Lines[l, 2], prev == null ? new string[0] : new[] { prev },
                    MasterLevels[n], true, new BaseRecipe.NameAndNumber(upgrade, 1)).setType(BaseRecipe.ERecipeType.Upgrade).setDifficulty(2f + n)
                    .addIngredient(new BaseRecipe.NameAndNumber(res + (n == 0 ? 0 : n - 1) + stages[1], (ushort)(10 + 5 * n))));
                // Every stage after the base takes 2 of the base, e.g. Fabric0Bolt and
                // Fabric0Thread each from 2 Fabric0Scrap.
                for (int s = 1; s < stages.Length; s++)
                    add(new BaseRecipe(res + n + stages[s], EProfession.BuilderGeneric, (ECraftingTable)Lines[l, 4], (ECraftingCategory)Lines[l, 3], needs, level,
                        new BaseRecipe.NameAndNumber(res + n + stages[s], 1)).setDifficulty(1f + 0.2f * n).addIngredient(new BaseRecipe.NameAndNumber(res + n + stages[0], 2)));
                // Takes 3 of the second stage and also needs the line's Refining, e.g.
                // Metal3Refined from 3 Metal3Ingot, needing MeltingScience3 and MeltingRefining.
                add(new BaseRecipe(res + n + "Refined", EProfession.BuilderGeneric, (ECraftingTable)Lines[l, 4], (ECraftingCategory)Lines[l, 3], needs.Concat(new[] { line + "Refining" }).ToArray(), level,
                    new BaseRecipe.NameAndNumber(res + n + "Refined", 1)).setDifficulty(1.5f + 0.2f * n).addIngredient(new BaseRecipe.NameAndNumber(res + n + stages[1], 3)));
            }
        }
        // the categories the crafting window's food list shows
        food(ItemDatabase.Foods[0], ECraftingTable.Oven, ECraftingCategory.GrilledFood, 1, "Potato", 2, "PacketOfSalt", 1);
        // Each food takes two ingredients; IDs come from ItemDatabase.Foods so recipe and item IDs
        // match.
        food(ItemDatabase.Foods[1], ECraftingTable.Fireplace, ECraftingCategory.GrilledFood, 10, "Fish", 1, "PacketOfPepper", 1);
        food(ItemDatabase.Foods[2], ECraftingTable.None, ECraftingCategory.SaladFood, 5, "Apple", 2, "Orange", 2);
        food(ItemDatabase.Foods[3], ECraftingTable.Fireplace, ECraftingCategory.PanFood, 15, "Carrot", 2, "JugOfWater", 1);
        for (int n = 0; n <= 5; n++)
        {
            ushort level = (ushort)(n == 0 ? 1 : 10 * n);
            string metal = "Metal" + n + "Ingot", wood = "Wood" + n + "Plank", fabric = "Fabric" + n + "Bolt", leather = "Leather" + n + "Section";
            gear(new RandomEquipmentRecipe("Sword" + n, EProfession.BuilderWeapon, ECraftingTable.Anvil, ECraftingCategory.Sword, level, true, EItemRarity.Common, EWeaponType.Sword), metal, wood);
            gear(new RandomEquipmentRecipe("Bow" + n, EProfession.BuilderWeapon, ECraftingTable.BenchSaw, ECraftingCategory.Bow, level, true, EItemRarity.Common, EWeaponType.Bow), wood, "Fabric" + n + "Thread");
            gear(new RandomEquipmentRecipe("Scepter" + n, EProfession.BuilderWeapon, ECraftingTable.BenchSaw, ECraftingCategory.Scepter, level, true, EItemRarity.Common, EWeaponType.Scepter), wood, metal);
            // Head, chest and hand come in chain and leather; cloth skips the head.
            foreach (EEquipmentSlot slot in new[] { EEquipmentSlot.Head, EEquipmentSlot.Chest, EEquipmentSlot.Hand })
            {
                armor(slot, EEquipmentClass.Chain, n, level, ECraftingTable.Anvil, metal, leather);
                armor(slot, EEquipmentClass.Leather, n, level, ECraftingTable.LeatherworkingStation, leather, fabric);
                if (slot != EEquipmentSlot.Head) armor(slot, EEquipmentClass.Cloth, n, level, ECraftingTable.Loom, fabric, "Fabric" + n + "Thread");
            }
            // Class None adds no suffix, so names read "Belt3" or "Feet3".
            armor(EEquipmentSlot.Belt, EEquipmentClass.None, n, level, ECraftingTable.LeatherworkingStation, leather, metal);
            armor(EEquipmentSlot.Feet, EEquipmentClass.None, n, level, ECraftingTable.LeatherworkingStation, leather, fabric);
            // Back pieces use the loom and fabric, rings and amulets the anvil and metal; the gem
            // cycles through Gems by tier with grade capped at 3, the highest ItemDatabase
            // registers, e.g. n = 4 takes "Amber3".
            foreach (EEquipmentSlot slot in new[] { EEquipmentSlot.Ring, EEquipmentSlot.Amulet, EEquipmentSlot.Back })
                gear(new RandomEquipmentRecipe(slot.ToString() + n, EProfession.BuilderTrinket, slot == EEquipmentSlot.Back ? ECraftingTable.Loom : ECraftingTable.Anvil,
                    (ECraftingCategory)System.Enum.Parse(typeof(ECraftingCategory), slot.ToString()), level, true, EItemRarity.Common, slot, EEquipmentClass.None),
                    slot == EEquipmentSlot.Back ? fabric : metal, ItemDatabase.Gems[n % ItemDatabase.Gems.Length] + System.Math.Min(n, 3));
        }
    }

    void add(BaseRecipe r)
    {
        m_recipes[r.ID] = r;
    }

    void food(string id, ECraftingTable table, ECraftingCategory category, ushort level, string a, ushort na, string b, ushort nb)
    {
        add(new BaseRecipe(id, EProfession.Chef, table, category, level, true, new BaseRecipe.NameAndNumber(id, 1))
            .addIngredient(new BaseRecipe.NameAndNumber(a, na)).addIngredient(new BaseRecipe.NameAndNumber(b, nb)));
    }

    void armor(EEquipmentSlot slot, EEquipmentClass cls, int n, ushort level, ECraftingTable table, string main, string second)
    {
        // The category is parsed from this name, e.g. "ChestChain"; Enum.Parse throws if
        // ECraftingCategory has no such member.
        string name = slot.ToString() + (cls == EEquipmentClass.None ? string.Empty : cls.ToString());
        gear(new RandomEquipmentRecipe(name + n, EProfession.BuilderArmor, table, (ECraftingCategory)System.Enum.Parse(typeof(ECraftingCategory), name), level, true, EItemRarity.Common, slot, cls), main, second);
    }

    void gear(BaseRecipe r, string main, string second)
    {
        // Every equipment recipe gets difficulty 2, 4 of the main material and 2 of the second.
        add(r.setDifficulty(2f).addIngredient(new BaseRecipe.NameAndNumber(main, 4)).addIngredient(new BaseRecipe.NameAndNumber(second, 2)));
    }

    public BaseRecipe getRecipe(string id)
    {
        BaseRecipe r;
        return id != null && m_recipes.TryGetValue(id, out r) ? r : null;
    }

    public List<BaseRecipe> getAllPossibleUnlearnedRecipes(Player p, EProfession profession)
    {
        // A null player yields an empty list.
        if (p == null) { return new List<BaseRecipe>(); }
        // Upgrades are left out, as is anything above the player's level or already in the
        // collection.
        return m_recipes.Values.Where(r => r.NeedToLearn && r.Type != BaseRecipe.ERecipeType.Upgrade && r.Profession == profession && r.Level <= p.Level && !p.RecipeCollection.Contains(r)).ToList();
    }

    public bool canLearnNewRecipes(Player p, EProfession profession)
    {
        // Builds the whole list only to test whether it has any entry.
        return getAllPossibleUnlearnedRecipes(p, profession).Count > 0;
    }
}
