/*
 * Describes a piece of equipment by its parameters instead of concrete stats: level, rarity, slot,
 * class, weapon type and offhand type. getItemTemplate turns these into an EquipmentGenerator
 * template. Its ID is built from the same parameters, and it has zero prices and a stack size of
 * 1.
 */
using System;
using System.IO;
using UdpKit;

public class ItemRandomEquipment : ItemBase {

    /// <summary>
    /// The shorter constructors pick the slot for weapons (MainHand) or offhand items (OffHand) and
    /// fill the unused types with None.
    /// </summary>
    public ItemRandomEquipment(
        ushort level,
        EItemRarity rarity,
        EEquipmentSlot slot,
        EEquipmentClass equipclass)
        : this(level, rarity, slot, equipclass, EWeaponType.None, EOffhandType.None) {
    }

    public ItemRandomEquipment(
        ushort level,
        EItemRarity rarity,
        EWeaponType weapontype)
        : this(level, rarity, EEquipmentSlot.MainHand, EEquipmentClass.None, weapontype, EOffhandType.None) {
    }

    public ItemRandomEquipment(
        ushort level,
        EItemRarity rarity,
        EOffhandType offhandtype)
        : this(level, rarity, EEquipmentSlot.OffHand, EEquipmentClass.None, EWeaponType.None, offhandtype) {

    }

    public ItemRandomEquipment(
        ushort level,
        EItemRarity rarity,
        EEquipmentSlot slot,
        EEquipmentClass equipclass,
        EWeaponType weapontype,
        EOffhandType offhandtype)
        : base(
            getIDForRandomEquipment(rarity, slot, equipclass, weapontype, offhandtype),
            0, 0, 1, rarity) {
        LevelRequirement = level;
        Slot = slot;
        EquipmentClass = equipclass;
        WeaponType = weapontype;
        OffhandType = offhandtype;
    }

    public ItemRandomEquipment(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
            // These fields follow the ItemBase data and this class's version byte, in the order
            // Serialize writes them.
            LevelRequirement = CUtils.ReadFromStreamUShort(ms);
            Slot = (EEquipmentSlot)CUtils.ReadFromStreamInt(ms);
            EquipmentClass = (EEquipmentClass)CUtils.ReadFromStreamInt(ms);
            WeaponType = (EWeaponType)CUtils.ReadFromStreamInt(ms);
            OffhandType = (EOffhandType)CUtils.ReadFromStreamInt(ms);
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemRandomEquipment(UdpPacket packet) : base(packet) { }

    public ushort LevelRequirement {
        get; set;
    }

    public EEquipmentSlot Slot {
        get; set;
    }

    public EEquipmentClass EquipmentClass {
        get; set;
    }

    public EWeaponType WeaponType {
        get; set;
    }

    public EOffhandType OffhandType {
        get; set;
    }

    private static string getIDForRandomEquipment(
        EItemRarity rarity,
        EEquipmentSlot slot,
        EEquipmentClass equipclass,
        EWeaponType weapontype,
        EOffhandType offhandtype) {
        // Weapons and offhand items are named by their type alone. Other slots use the slot name
        // plus the class when it is not None; for example, slot Head with class None gives
        // "RndHead".
        if (slot == EEquipmentSlot.MainHand) {
            return "Rnd" + weapontype.ToString();
        }
        else if (slot == EEquipmentSlot.OffHand) {
            return "Rnd" + offhandtype.ToString();
        }
        else {
            return "Rnd" + slot.ToString() + (equipclass != EEquipmentClass.None ? equipclass.ToString() : string.Empty);
        }
    }

    public EquipmentGenerator.ItemTemplate getItemTemplate() {
        return new EquipmentGenerator.ItemTemplate().setLevel(LevelRequirement).setRarity(Rarity).setSlot(Slot).setEquipmentClass(EquipmentClass).setWeaponType(WeaponType).setOffhandType(OffhandType);
    }

    /// <summary>
    /// With zero prices and OverrideDefaultPrice left false, loading this back takes the prices
    /// from ItemDatabase by the generated ID.
    /// </summary>
    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);

        CUtils.WriteToStream(ms, (byte)0); //VERSION
        CUtils.WriteToStream(ms, this.LevelRequirement);
        CUtils.WriteToStream(ms, (int)this.Slot);
        CUtils.WriteToStream(ms, (int)this.EquipmentClass);
        CUtils.WriteToStream(ms, (int)this.WeaponType);
        CUtils.WriteToStream(ms, (int)this.OffhandType);
    }

    public override void Read(UdpPacket packet) {
        base.Read(packet);
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);
    }
}
