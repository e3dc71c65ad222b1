/*
 * Builds a string-keyed table of item rows once in OnAwake and answers every lookup from it:
 * CreateItem turns a row into an ItemBase, ItemConsumable or ItemUpgrade, and the price and search
 * methods read the same rows. Most IDs are composed from a tier number and the static name tables,
 * so other code must build the same strings, such as "Metal2Ingot" or "Ruby3", to find them.
 * Consumable rows hold a delegate rather than a skill object, so every created consumable gets its
 * own LivingSkill. m_items is null until OnAwake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Every item the game creates by ID: one row per item; CreateItem builds a new object each call.
/// </summary>
[Manager("Item Database")]
public class ItemDatabase : BaseManager<ItemDatabase>
{
    enum EKind { Material, Consumable, Upgrade }

    /// <summary>
    /// Level and Skill are only set by consumable; other rows keep 0 and null.
    /// </summary>
    class Row
    {
        public string ID;
        public EKind Kind;
        public uint Buy, Sell;
        public ushort Stack, Level;
        public EItemRarity Rarity;
        public Func<LivingSkill> Skill;
    }

    static readonly string[] Tables = { "MasterSmith", "MasterCarpenter", "MasterTailor", "MasterTanner", "MasterAlchemist", "Fireplace", "Oven", "Furnace", "Anvil", "BenchSaw", "Loom", "LeatherworkingStation" };
    static readonly string[] Harvest = { "Apple", "Orange", "Lemon", "Cherry", "Banana", "Coconut", "CocoaBean", "Mango", "Grape", "Raspberry", "Blackberry", "Blueberry", "CactusFruit",
        "Wheat", "Potato", "Corn", "Strawberry", "Sunflower", "Cucumber", "Tomato", "Lettuce", "BellPepper", "Leek", "Carrot", "Broccoli", "Chili", "Bean", "Spinach", "Pineapple", "Onion",
        "Grain", "Melon", "FlaxSeed", "Pumpkin", "HealingHerbs", "MagicalHerbs", "RubyRoot", "SaphhireRoot", "EmeraldRoot", "AmethystRoot", "AmberRoot", "OnyxRoot",
        "Mushroom", "Chanterelle", "Botelus", "Morel", "Truffle", "FlyAgaric", "Glowling" };
    // id, buy price: the chef's shop goods
    static readonly object[,] ChefGoods = { { "PacketOfSalt", 5u }, { "PacketOfPepper", 5u }, { "PacketOfSugar", 5u }, { "JugOfWater", 5u }, { "BagOfRice", 5u }, { "JarOfVinegar", 5u }, { "Pork", 10u }, { "Milk", 10u }, { "Fish", 15u } };
    // resource type and its stages; the price rises with tier and stage
    static readonly object[,] ResourceStages = {
        { "Fabric", new[] { "Scrap", "Bolt", "Thread", "Refined" } }, { "Leather", new[] { "Scrap", "Section", "Refined" } },
        { "Metal", new[] { "Ore", "Ingot", "Refined" } }, { "Wood", new[] { "Log", "Plank", "Refined" } } };
    public static readonly string[] Gems = { "Ruby", "Sapphire", "Emerald", "Amethyst", "Amber", "Onyx" };
    public static readonly string[] UpgradeLines = { "Melting", "Wood", "Fabric", "Leather" };
    // repair kit levels by tier (the merchant's unlock levels); even tiers are small kits, odd ones large
    static readonly ushort[] KitLevel = { 1, 15, 5, 20, 25, 40 };
    // cooked food, the chef recipes' results
    public static readonly string[] Foods = { "BakedPotato", "GrilledFish", "FruitSalad", "VegetableSoup" };

    /// <summary>
    /// add assigns through the indexer, so a repeated ID silently replaces the earlier row.
    /// </summary>
    Dictionary<string, Row> m_items;

    public ItemDatabase() { }

    public override void OnAwake()
    {
        base.OnAwake();
        m_items = new Dictionary<string, Row>();
        for (int n = 0; n <= 5; n++)
        {
            // Copies n because the repair-kit lambda runs later inside CreateItem and would
            // otherwise see the for loop's shared variable after the loop ended.
            int t = n;
            // Level 1 for tier 0, else 10 per tier; the price grows with the square of the tier,
            // e.g. n = 2 gives level 20 and price 25 * 3 * 3 = 225.
            ushort lvl = (ushort)(n == 0 ? 1 : 10 * n);
            uint price = (uint)(25 * (n + 1) * (n + 1));
            consumable("HealPotion" + n, price, 20, EItemRarity.Common, lvl, id => skill(new LivingHealPotionSkill(id), new RecoverFunction(TargetingHelper.ETarget.Self, 20f, 10f, EVitalType.Health)));
            consumable("ManaPotion" + n, price, 20, EItemRarity.Common, lvl, id => skill(new LivingManaPotionSkill(id), new RecoverFunction(TargetingHelper.ETarget.Self, 10f, 5f, EVitalType.Mana)));
            // Tiers pair up: n 0 and 1 give repair type 0, 2 and 3 type 1, 4 and 5 type 2, and the
            // same n / 2 + 1 is cast to the rarity.
            LivingRepairKitSkill.ERepairType rt = (LivingRepairKitSkill.ERepairType)(n / 2);
            // Odd tiers double the level part of the price and repair 100 instead of 25, e.g. n =
            // 1: kit level 15, price 50 + 10 * 15 * 2 = 350.
            consumable("RepairKit" + n, (uint)(50 + 10 * KitLevel[n] * (n % 2 + 1)), 10, (EItemRarity)(n / 2 + 1), KitLevel[n],
                id => skill(new LivingRepairKitSkill(id, rt), new EquipmentRepairFunction(t % 2 == 0 ? 25f : 100f, rt)));
            for (int r = 0; r < ResourceStages.GetLength(0); r++)
            {
                // IDs join type, tier and stage, e.g. "Metal2Ingot", priced 5 * (tier + 1) *
                // (stage index + 1) = 5 * 3 * 2 = 30.
                string[] stages = (string[])ResourceStages[r, 1];
                for (int s = 0; s < stages.Length; s++)
                    add(ResourceStages[r, 0] + "" + n + stages[s], EKind.Material, (uint)(5 * (n + 1) * (s + 1)), 50, EItemRarity.Common);
            }
        }
        foreach (string o in new[] { "Coal", "Vulcanite", "Obsidian" })
            add(o + "Ore", EKind.Material, 12, 50, EItemRarity.Common);
        // Each gem grade multiplies the price by 5, e.g. "Ruby3" costs 20 * 125 = 2500; the rarity
        // is cast from grade + 1.
        foreach (string g in Gems)
            for (int s = 0; s <= 3; s++)
                add(g + s, EKind.Material, (uint)(20 * Math.Pow(5, s)), 20, (EItemRarity)(s + 1));
        foreach (string h in Harvest)
            add(h, EKind.Material, 5, 50, EItemRarity.Common);
        for (int i = 0; i < ChefGoods.GetLength(0); i++)
            add((string)ChefGoods[i, 0], EKind.Material, (uint)ChefGoods[i, 1], 50, EItemRarity.Common);
        // Junk cannot be bought, so it passes an explicit sell price; the default buy / 5 would be
        // 0.
        add("JunkBone", EKind.Material, 0, 50, EItemRarity.Junk, 5);
        add("BleachedBone", EKind.Material, 0, 50, EItemRarity.Junk, 8);
        add("UndeadTatters", EKind.Material, 0, 50, EItemRarity.Junk, 10);
        // Crafting tables are single-stack and priceless, so both price queries return 0 for them.
        foreach (string t in Tables)
            add(t, EKind.Material, 0, 1, EItemRarity.Common);
        // Each line gets one Refining item and Science1 to Science5, the IDs RecipeDatabase builds
        // its upgrade chain from.
        foreach (string u in UpgradeLines)
        {
            add(u + "Refining", EKind.Upgrade, 0, 1, EItemRarity.Magic);
            for (int s = 1; s <= 5; s++)
                add(u + "Science" + s, EKind.Upgrade, 0, 1, EItemRarity.Rare);
        }
        foreach (EProfession p in new[] { EProfession.Chef, EProfession.BuilderWeapon, EProfession.BuilderArmor, EProfession.BuilderTrinket })
            consumable("Recipe" + p, 200, 10, EItemRarity.Magic, 1, id => skill(new LivingLearnRecipeSkill(id, p), new LearnRecipeFunction(p)));
        consumable("Beer", 10, 20, EItemRarity.Common, 1, id => skill(new LivingSkill(id), food("FoodRecoverOverTime", 10f, (float)EVitalType.Stamina, 50f)));
        consumable(Foods[0], 30, 20, EItemRarity.Common, 1, id => skill(new LivingSkill(id), food("FoodRecoverOverTime", 20f, (float)EVitalType.Health, 100f)));
        consumable(Foods[1], 60, 20, EItemRarity.Common, 10, id => skill(new LivingSkill(id), food("Food", 600f, (float)EStatType.Strength, 10f)));
        consumable(Foods[2], 40, 20, EItemRarity.Common, 5, id => skill(new LivingSkill(id), food("FoodRecoverOverTime", 20f, (float)EVitalType.Mana, 100f)));
        consumable(Foods[3], 90, 20, EItemRarity.Magic, 15, id => skill(new LivingSkill(id), food("FoodXP", 600f, (float)EStatType.EXPBonus, 10f)));
    }

    /// <summary>
    /// Repair kits and recipe scrolls use their own ID as shared cooldown ID; all other consumables
    /// share "Consumable".
    /// </summary>
    static LivingSkill skill(LivingSkill s, BaseSkillFunction f)
    {
        s.IconID = s.ID;
        s.CooldownTime = 1f;
        s.SharedCooldownID = s is LivingRepairKitSkill || s is LivingLearnRecipeSkill ? s.ID : "Consumable";
        s.AddEffect(f);
        return s;
    }

    // A food buff: duration, then two values (stat or vital type, amount); recover-over-time also gets a tick of 1 s.
    static BaseSkillFunction food(string buff, float duration, float type, float value)
    {
        SerializableDataHolder d = new SerializableDataHolder(duration).addDFloat(type).addDFloat(value);
        if (buff == "FoodRecoverOverTime") { d.addDFloat(1f); }
        return new AddBuffFunction(TargetingHelper.ETarget.Self, false, buff, d);
    }

    /// <summary>
    /// The default sell price uses integer division, e.g. buy 12 gives 2 and buy 4 gives 0.
    /// </summary>
    void add(string id, EKind kind, uint buy, ushort stack, EItemRarity rarity, uint sell = 0)
    {
        m_items[id] = new Row { ID = id, Kind = kind, Buy = buy, Sell = sell > 0 ? sell : buy / 5, Stack = stack, Rarity = rarity };
    }

    /// <summary>
    /// add runs first so the row exists before Level and Skill are set on it.
    /// </summary>
    void consumable(string id, uint buy, ushort stack, EItemRarity rarity, ushort level, Func<string, LivingSkill> skill)
    {
        add(id, EKind.Consumable, buy, stack, rarity);
        m_items[id].Level = level;
        m_items[id].Skill = () => skill(id);
    }

    /// <summary>
    /// Null for a null or unknown ID; invoking the row's Skill delegate here gives each consumable
    /// a separate skill instance.
    /// </summary>
    public ItemBase CreateItem(string id)
    {
        Row r;
        if (id == null || !m_items.TryGetValue(id, out r)) { return null; }
        switch (r.Kind)
        {
            case EKind.Consumable: return new ItemConsumable(r.ID, r.Buy, r.Sell, r.Stack, r.Rarity, r.Level, r.Skill());
            case EKind.Upgrade: return new ItemUpgrade(r.ID, r.Rarity);
            default: return new ItemBase(r.ID, r.Buy, r.Sell, r.Stack, r.Rarity);
        }
    }

    public bool HasItem(string id)
    {
        return id != null && m_items.ContainsKey(id);
    }

    /// <summary>
    /// An unknown ID also returns 0, like a free crafting table; HasItem tells them apart.
    /// </summary>
    public uint getBuyPriceForItem(string id)
    {
        Row r;
        return id != null && m_items.TryGetValue(id, out r) ? r.Buy : 0;
    }

    public uint getSellPriceForItem(string id)
    {
        Row r;
        return id != null && m_items.TryGetValue(id, out r) ? r.Sell : 0;
    }

    /// <summary>
    /// Item IDs matching an SQL LIKE pattern ("%" any text, "_" one character), ignoring case.
    /// </summary>
    public string[] getSimilarItemNames(string pattern)
    {
        // Regex.Escape leaves "%" and "_" as they are, so they can then become ".*" and "."; e.g.
        // "heal%" matches HealPotion0 to HealPotion5. A null pattern throws in Regex.Escape.
        Regex like = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
        // Ordinal sorting gives a fixed result order independent of the dictionary's.
        return m_items.Keys.Where(k => like.IsMatch(k)).OrderBy(k => k, StringComparer.Ordinal).ToArray();
    }
}
