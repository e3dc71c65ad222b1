/*
 * Describes a crafting recipe whose output is generated equipment rather than a fixed item. The
 * public constructors only choose defaults and funnel into one private constructor. That
 * constructor stores rarity, slot, equipment class, weapon type and offhand type, and tags the
 * recipe as a random-equipment recipe. getResultItem feeds these settings and the base Level into
 * EquipmentGenerator, while getResultPreview wraps them in an ItemRandomEquipment. Serialize and
 * the MemoryStream constructor extend the base layout with five ints in matching order.
 */
using System.IO;

public class RandomEquipmentRecipe : BaseRecipe
{
    /// <summary>
    /// Slot-based overloads keep the given slot and class and set the weapon and offhand types to
    /// None. The overloads without an upgrade pass an empty upgrade array.
    /// </summary>
    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, ushort level, bool needToLearn, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipclass) : this(id, profession, craftingTable, category, new string[0], level, needToLearn, rarity, slot, equipclass, EWeaponType.None, EOffhandType.None)
    { }

    /// <summary>
    /// Weapon overloads fix the slot to MainHand and the class to None. For example, passing weapon
    /// type W yields Slot MainHand, EquipmentClass None, WeaponType W and OffhandType None.
    /// </summary>
    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, ushort level, bool needToLearn, EItemRarity rarity, EWeaponType weapontype) : this(id, profession, craftingTable, category, new string[0], level, needToLearn, rarity, EEquipmentSlot.MainHand, EEquipmentClass.None, weapontype, EOffhandType.None)
    { }

    /// <summary>
    /// Offhand overloads mirror the weapon ones: Slot is OffHand, EquipmentClass and WeaponType are
    /// None, and only OffhandType takes the given value.
    /// </summary>
    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, ushort level, bool needToLearn, EItemRarity rarity, EOffhandType offhandtype) : this(id, profession, craftingTable, category, new string[0], level, needToLearn, rarity, EEquipmentSlot.OffHand, EEquipmentClass.None, EWeaponType.None, offhandtype)
    { }

    /// <summary>
    /// A single needed upgrade is wrapped into a one-element array, so every overload hands the
    /// private constructor the array form.
    /// </summary>
    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string neededupgrade, ushort level, bool needToLearn, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipclass) : this(id, profession, craftingTable, category, new string[] { neededupgrade }, level, needToLearn, rarity, slot, equipclass, EWeaponType.None, EOffhandType.None)
    { }

    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string neededupgrade, ushort level, bool needToLearn, EItemRarity rarity, EWeaponType weapontype) : this(id, profession, craftingTable, category, new string[] { neededupgrade }, level, needToLearn, rarity, EEquipmentSlot.MainHand, EEquipmentClass.None, weapontype, EOffhandType.None)
    { }

    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string neededupgrade, ushort level, bool needToLearn, EItemRarity rarity, EOffhandType offhandtype) : this(id, profession, craftingTable, category, new string[] { neededupgrade }, level, needToLearn, rarity, EEquipmentSlot.OffHand, EEquipmentClass.None, EWeaponType.None, offhandtype)
    { }

    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, ushort level, bool needToLearn, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipclass) : this(id, profession, craftingTable, category, neededupgrades, level, needToLearn, rarity, slot, equipclass, EWeaponType.None, EOffhandType.None)
    { }

    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, ushort level, bool needToLearn, EItemRarity rarity, EWeaponType weapontype) : this(id, profession, craftingTable, category, neededupgrades, level, needToLearn, rarity, EEquipmentSlot.MainHand, EEquipmentClass.None, weapontype, EOffhandType.None)
    { }

    public RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, ushort level, bool needToLearn, EItemRarity rarity, EOffhandType offhandtype) : this(id, profession, craftingTable, category, neededupgrades, level, needToLearn, rarity, EEquipmentSlot.OffHand, EEquipmentClass.None, EWeaponType.None, offhandtype)
    { }

    /// <summary>
    /// The base receives a NameAndNumber made of an empty name and zero. The recipe's actual output
    /// comes from the getResultItem and getResultPreview overrides. setType tags instances built
    /// here as RandomEquipmentItem; the MemoryStream constructor does not call setType itself.
    /// </summary>
    private RandomEquipmentRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, ushort level, bool needToLearn, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipclass, EWeaponType weapontype, EOffhandType offhandtype) : base(id, profession, craftingTable, category, neededupgrades, level, needToLearn, new NameAndNumber(string.Empty, 0))
    {
        this.Rarity = rarity;
        this.Slot = slot;
        this.EquipmentClass = equipclass;
        this.WeaponType = weapontype;
        this.OffhandType = offhandtype;
        this.setType(ERecipeType.RandomEquipmentItem);
    }

    /// <summary>
    /// Lets base(ms) read the base fields first, then reads the five enums as ints in the exact
    /// order Serialize writes them. Reordering either side would shift every later field.
    /// </summary>
    public RandomEquipmentRecipe(MemoryStream ms) : base(ms)
    {
        this.Rarity = (EItemRarity)CUtils.ReadFromStreamInt(ms);
        this.Slot = (EEquipmentSlot)CUtils.ReadFromStreamInt(ms);
        this.EquipmentClass = (EEquipmentClass)CUtils.ReadFromStreamInt(ms);
        this.WeaponType = (EWeaponType)CUtils.ReadFromStreamInt(ms);
        this.OffhandType = (EOffhandType)CUtils.ReadFromStreamInt(ms);
    }

    public EItemRarity Rarity { get; set; }
    public EEquipmentSlot Slot { get; set; }
    public EEquipmentClass EquipmentClass { get; set; }
    public EWeaponType WeaponType { get; set; }
    public EOffhandType OffhandType { get; set; }

    /// <summary>
    /// Wraps Level and the five settings in an ItemRandomEquipment; getResultPreview shows it as a
    /// stack of one.
    /// </summary>
    public ItemRandomEquipment getRandomEquipmentItem()
    {
        return new ItemRandomEquipment(Level, Rarity, Slot, EquipmentClass, WeaponType, OffhandType);
    }

    /// <summary>
    /// Each call builds a new ItemTemplate from Level and the five settings and passes it to
    /// EquipmentGenerator.create. The result is always a stack of one.
    /// </summary>
    public override CountedItem getResultItem()
    {
        return new CountedItem(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(Level).setRarity(Rarity).setSlot(Slot).setEquipmentClass(EquipmentClass).setWeaponType(WeaponType).setOffhandType(OffhandType)), 1);
    }

    public override CountedItem getResultPreview()
    {
        return new CountedItem(getRandomEquipmentItem(), 1);
    }

    /// <summary>
    /// Base data is written first, so base(ms) in the MemoryStream constructor consumes it before
    /// these five ints are read.
    /// </summary>
    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (int)this.Rarity);
        CUtils.WriteToStream(ms, (int)this.Slot);
        CUtils.WriteToStream(ms, (int)this.EquipmentClass);
        CUtils.WriteToStream(ms, (int)this.WeaponType);
        CUtils.WriteToStream(ms, (int)this.OffhandType);
    }
}
