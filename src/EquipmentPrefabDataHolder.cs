/*
 * Holds per-prefab drop flags set on a Unity component and answers whether the prefab may drop for
 * a given armour class, weapon type or offhand type at a given rarity. Each check first requires
 * CanDrop, then the type match, then the flag for the requested rarity. It rejects any rarity
 * other than Common, Magic or Rare.
 */
using UnityEngine;

public class EquipmentPrefabDataHolder : MonoBehaviour {
    public bool CanDrop = false;
    public bool ClassChain = false;
    public bool ClassLeather = false;
    public bool ClassCloth = false;
    public EWeaponType WeaponType = EWeaponType.None;
    public EOffhandType OffhandType = EOffhandType.None;
    public bool RarityCommon = false;
    public bool RarityMagic = false;
    public bool RarityRare = false;


    /// <summary>
    /// Only Chain, Leather and Cloth are filtered by a flag. Any other class value, such as None,
    /// passes the class test and is decided by rarity alone.
    /// </summary>
    public bool IsValidEquipment(EEquipmentClass equipmentClass, EItemRarity rarity) {
        if (!CanDrop) {
            return false;
        }
        if (equipmentClass == EEquipmentClass.Chain && !ClassChain) {
            return false;
        }
        if (equipmentClass == EEquipmentClass.Leather && !ClassLeather) {
            return false;
        }
        if (equipmentClass == EEquipmentClass.Cloth && !ClassCloth) {
            return false;
        }
        if (rarity == EItemRarity.Common && !RarityCommon) {
            return false;
        }
        if (rarity == EItemRarity.Magic && !RarityMagic) {
            return false;
        }
        if (rarity == EItemRarity.Rare && !RarityRare) {
            return false;
        }
        // Catches rarities that have no flag, so even a prefab with every flag set cannot drop at
        // them.
        if (rarity != EItemRarity.Common && rarity != EItemRarity.Magic && rarity != EItemRarity.Rare) {
            return false;
        }
        return true;
    }

    public bool IsValidWeapon(EWeaponType weaponType, EItemRarity rarity) {
        if (!CanDrop) {
            return false;
        }
        // The type must equal the configured one exactly, so a prefab left at None matches only
        // requests for None.
        if (weaponType != WeaponType) {
            return false;
        }
        if (rarity == EItemRarity.Common && !RarityCommon) {
            return false;
        }
        if (rarity == EItemRarity.Magic && !RarityMagic) {
            return false;
        }
        if (rarity == EItemRarity.Rare && !RarityRare) {
            return false;
        }
        if (rarity != EItemRarity.Common && rarity != EItemRarity.Magic && rarity != EItemRarity.Rare) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same rules as IsValidWeapon, keyed on OffhandType instead of WeaponType.
    /// </summary>
    public bool IsValidOffhand(EOffhandType offhandType, EItemRarity rarity) {
        if (!CanDrop) {
            return false;
        }
        if (offhandType != OffhandType) {
            return false;
        }
        if (rarity == EItemRarity.Common && !RarityCommon) {
            return false;
        }
        if (rarity == EItemRarity.Magic && !RarityMagic) {
            return false;
        }
        if (rarity == EItemRarity.Rare && !RarityRare) {
            return false;
        }
        if (rarity != EItemRarity.Common && rarity != EItemRarity.Magic && rarity != EItemRarity.Rare) {
            return false;
        }
        return true;
    }
}
