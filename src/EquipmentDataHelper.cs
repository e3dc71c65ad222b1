/*
 * Maps an equipment slot, class or weapon/offhand type, and rarity to a list of asset names that
 * may represent such an item, using fixed jagged tables, and derives projectile resource paths for
 * ranged weapons. The public wrappers all funnel into getNames, which turns each enum into a
 * zero-based table index by subtracting one and caps the rarity index at the third row. Tables
 * shared by every class are indexed [rarity][variant]. Class-specific tables add a leading class,
 * weapon-type or offhand-type index. getProjectileFor reads the equipped offhand's ID to build a
 * matching arrow path.
 */
using UnityEngine;

public static class EquipmentDataHelper {
    /// <summary>
    /// Rows are by rarity index and shared across all classes. The first row serves the rarity
    /// value 1, and the third serves every value of 3 or more.
    /// </summary>
    private static string[][] NAMES_BELT = new string[][] {
        new string[] {"BeltAllWhite10_0","BeltAllWhite11_0","BeltAllWhite12_0","BeltAllWhite13_0","BeltAllWhite1_0","BeltAllWhite2_0","BeltAllWhite3_0","BeltAllWhite3_1","BeltAllWhite3_2","BeltAllWhite4_0","BeltAllWhite5_0","BeltAllWhite6_0","BeltAllWhite7_0","BeltAllWhite8_0","BeltAllWhite9_0"},
        new string[] {"BeltAllBlue10_0","BeltAllBlue11_0","BeltAllBlue12_0","BeltAllBlue13_0","BeltAllBlue1_0","BeltAllBlue2_0","BeltAllBlue3_0","BeltAllBlue3_1","BeltAllBlue3_2","BeltAllBlue4_0","BeltAllBlue5_0","BeltAllBlue6_0","BeltAllBlue7_0","BeltAllBlue8_0","BeltAllBlue9_0"},
        new string[] {"BeltAllYellow10_0","BeltAllYellow11_0","BeltAllYellow12_0","BeltAllYellow13_0","BeltAllYellow1_0","BeltAllYellow2_0","BeltAllYellow3_0","BeltAllYellow3_1","BeltAllYellow3_2","BeltAllYellow4_0","BeltAllYellow5_0","BeltAllYellow6_0","BeltAllYellow7_0","BeltAllYellow8_0","BeltAllYellow9_0"},
    };

    /// <summary>
    /// Indexed [class][rarity][variant] in knight, archer, mage order, matching EEquipmentClass
    /// values 1 to 3 after getNames subtracts one. The first rarity row of each class holds both
    /// Grey and White names.
    /// </summary>
    private static string[][][] NAMES_CHEST = new string[][][] {
        new string[][] { // knight
            new string[] {"ChestKnightGrey1_0", "ChestKnightGrey2_0", "ChestKnightGrey3_0", "ChestKnightGrey3_1", "ChestKnightGrey3_2", "ChestKnightWhite1_0", "ChestKnightWhite2_0", "ChestKnightWhite3_0", "ChestKnightWhite3_1", "ChestKnightWhite3_2"},
            new string[] {"ChestKnightBlue1_0", "ChestKnightBlue2_0", "ChestKnightBlue3_0", "ChestKnightBlue3_1", "ChestKnightBlue3_2"},
            new string[] {"ChestKnightYellow1_0", "ChestKnightYellow2_0", "ChestKnightYellow3_0", "ChestKnightYellow3_1", "ChestKnightYellow3_2"},
        },
        new string[][] { // archer
            new string[] {"ChestArcherGrey1_0", "ChestArcherGrey2_0", "ChestArcherGrey3_0", "ChestArcherGrey4_0", "ChestArcherGrey5_0", "ChestArcherWhite1_0", "ChestArcherWhite2_0", "ChestArcherWhite3_0", "ChestArcherWhite4_0", "ChestArcherWhite5_0"},
            new string[] {"ChestArcherBlue1_0", "ChestArcherBlue2_0", "ChestArcherBlue3_0", "ChestArcherBlue4_0", "ChestArcherBlue5_0"},
            new string[] {"ChestArcherYellow1_0", "ChestArcherYellow2_0", "ChestArcherYellow3_0", "ChestArcherYellow4_0", "ChestArcherYellow5_0"},
        },
        new string[][] { // mage
            new string[] {"ChestMageGrey1_0", "ChestMageGrey2_0", "ChestMageGrey3_0", "ChestMageGrey4_0", "ChestMageGrey5_0", "ChestMageWhite1_0", "ChestMageWhite2_0", "ChestMageWhite3_0", "ChestMageWhite4_0", "ChestMageWhite5_0"},
            new string[] {"ChestMageBlue1_0", "ChestMageBlue2_0", "ChestMageBlue3_0", "ChestMageBlue4_0", "ChestMageBlue5_0"},
            new string[] {"ChestMageYellow1_0", "ChestMageYellow2_0", "ChestMageYellow3_0", "ChestMageYellow4_0", "ChestMageYellow5_0"},
        },
    };

    /// <summary>
    /// Same layout as NAMES_BELT: rarity rows shared by every class.
    /// </summary>
    private static string[][] NAMES_FEET = new string[][] {
        new string[] {"FeetAllWhite10_0", "FeetAllWhite11_0", "FeetAllWhite12_0", "FeetAllWhite13_0", "FeetAllWhite1_0", "FeetAllWhite2_0", "FeetAllWhite3_0", "FeetAllWhite3_1", "FeetAllWhite3_2", "FeetAllWhite4_0", "FeetAllWhite5_0", "FeetAllWhite6_0", "FeetAllWhite7_0", "FeetAllWhite8_0", "FeetAllWhite9_0"},
        new string[] {"FeetAllBlue10_0", "FeetAllBlue11_0", "FeetAllBlue12_0", "FeetAllBlue13_0", "FeetAllBlue1_0", "FeetAllBlue2_0", "FeetAllBlue3_0", "FeetAllBlue3_1", "FeetAllBlue3_2", "FeetAllBlue4_0", "FeetAllBlue5_0", "FeetAllBlue6_0", "FeetAllBlue7_0", "FeetAllBlue8_0", "FeetAllBlue9_0"},
        new string[] {"FeetAllYellow10_0", "FeetAllYellow11_0", "FeetAllYellow12_0", "FeetAllYellow13_0", "FeetAllYellow1_0", "FeetAllYellow2_0", "FeetAllYellow3_0", "FeetAllYellow3_1", "FeetAllYellow3_2", "FeetAllYellow4_0", "FeetAllYellow5_0", "FeetAllYellow6_0", "FeetAllYellow7_0", "FeetAllYellow8_0", "FeetAllYellow9_0"},
    };

    /// <summary>
    /// Same [class][rarity][variant] layout as NAMES_CHEST, with a single colour per rarity row.
    /// </summary>
    private static string[][][] NAMES_HAND = new string[][][] {
        new string[][] { // knight
            new string[] {"HandKnightWhite1_0", "HandKnightWhite2_0", "HandKnightWhite3_0", "HandKnightWhite3_1", "HandKnightWhite3_2"},
            new string[] {"HandKnightBlue1_0", "HandKnightBlue2_0", "HandKnightBlue3_0", "HandKnightBlue3_1", "HandKnightBlue3_2"},
            new string[] {"HandKnightYellow1_0", "HandKnightYellow2_0", "HandKnightYellow3_0", "HandKnightYellow3_1", "HandKnightYellow3_2"},
        },
        new string[][] { // archer
            new string[] {"HandArcherWhite1_0", "HandArcherWhite2_0", "HandArcherWhite3_0", "HandArcherWhite4_0", "HandArcherWhite5_0"},
            new string[] {"HandArcherBlue1_0", "HandArcherBlue2_0", "HandArcherBlue3_0", "HandArcherBlue4_0", "HandArcherBlue5_0"},
            new string[] {"HandArcherYellow1_0", "HandArcherYellow2_0", "HandArcherYellow3_0", "HandArcherYellow4_0", "HandArcherYellow5_0"},
        },
        new string[][] { // mage
            new string[] {"HandMageWhite1_0", "HandMageWhite2_0", "HandMageWhite3_0", "HandMageWhite4_0", "HandMageWhite5_0"},
            new string[] {"HandMageBlue1_0", "HandMageBlue2_0", "HandMageBlue3_0", "HandMageBlue4_0", "HandMageBlue5_0"},
            new string[] {"HandMageYellow1_0", "HandMageYellow2_0", "HandMageYellow3_0", "HandMageYellow4_0", "HandMageYellow5_0"},
        },
    };

    /// <summary>
    /// The mage rows are empty, so a mage head lookup returns a zero-length array rather than
    /// throwing. Callers picking an element must check Length.
    /// </summary>
    private static string[][][] NAMES_HEAD = new string[][][] {
        new string[][] { // knight
            new string[] {"HeadKnightWhite1_0", "HeadKnightWhite2_0", "HeadKnightWhite3_0", "HeadKnightWhite3_1", "HeadKnightWhite3_2"},
            new string[] {"HeadKnightBlue1_0", "HeadKnightBlue2_0", "HeadKnightBlue3_0", "HeadKnightBlue3_1", "HeadKnightBlue3_2"},
            new string[] {"HeadKnightYellow1_0", "HeadKnightYellow2_0", "HeadKnightYellow3_0", "HeadKnightYellow3_1", "HeadKnightYellow3_2"},
        },
        new string[][] { // archer
            new string[] {"HeadArcherWhite1_0", "HeadArcherWhite2_0", "HeadArcherWhite3_0", "HeadArcherWhite4_0", "HeadArcherWhite5_0"},
            new string[] {"HeadArcherBlue1_0", "HeadArcherBlue2_0", "HeadArcherBlue3_0", "HeadArcherBlue4_0", "HeadArcherBlue5_0"},
            new string[] {"HeadArcherYellow1_0", "HeadArcherYellow2_0", "HeadArcherYellow3_0", "HeadArcherYellow4_0", "HeadArcherYellow5_0"},
        },
        new string[][] { // mage
            new string[] {},
            new string[] {},
            new string[] {},
        },
    };

    /// <summary>
    /// Indexed by weapon type rather than class, with the sword, bow and scepter blocks at
    /// EWeaponType values 1 to 3. The sword's first rarity row mixes Grey and White names.
    /// </summary>
    private static string[][][] NAMES_MAINHAND = new string[][][] {
        new string[][] { // sword
            new string[] { "WeaponKnightGrey1_0", "WeaponKnightGrey1_2", "WeaponKnightGrey1_3", "WeaponKnightGrey1_4", "WeaponKnightWhite10_0", "WeaponKnightWhite2_0", "WeaponKnightWhite3_0", "WeaponKnightWhite4_0", "WeaponKnightWhite5_0", "WeaponKnightWhite6_0", "WeaponKnightWhite7_0", "WeaponKnightWhite8_0", "WeaponKnightWhite9_0" },
            new string[] { "WeaponKnightBlue10_0", "WeaponKnightBlue2_0", "WeaponKnightBlue3_0", "WeaponKnightBlue4_0", "WeaponKnightBlue5_0", "WeaponKnightBlue6_0", "WeaponKnightBlue7_0", "WeaponKnightBlue8_0", "WeaponKnightBlue9_0" },
            new string[] { "WeaponKnightYellow10_0", "WeaponKnightYellow2_0", "WeaponKnightYellow3_0", "WeaponKnightYellow4_0", "WeaponKnightYellow5_0", "WeaponKnightYellow6_0", "WeaponKnightYellow7_0", "WeaponKnightYellow8_0", "WeaponKnightYellow9_0" },
        },
        new string[][] { // bow
            new string[]{"WeaponArcherWhite1_0", "WeaponArcherWhite2_0", "WeaponArcherWhite3_0", "WeaponArcherWhite4_0", "WeaponArcherWhite5_0", "WeaponArcherWhite6_0"},
            new string[]{"WeaponArcherBlue1_0", "WeaponArcherBlue2_0", "WeaponArcherBlue3_0", "WeaponArcherBlue4_0", "WeaponArcherBlue5_0", "WeaponArcherBlue6_0"},
            new string[]{"WeaponArcherYellow1_0", "WeaponArcherYellow2_0", "WeaponArcherYellow3_0", "WeaponArcherYellow4_0", "WeaponArcherYellow5_0", "WeaponArcherYellow6_0"},
        },
        new string[][] { //scepter
            new string[]{"WeaponMageWhite1_0", "WeaponMageWhite2_0", "WeaponMageWhite3_0", "WeaponMageWhite4_0", "WeaponMageWhite5_0", "WeaponMageWhite6_0"},
            new string[]{"WeaponMageBlue1_0", "WeaponMageBlue2_0", "WeaponMageBlue3_0", "WeaponMageBlue4_0", "WeaponMageBlue5_0", "WeaponMageBlue6_0"},
            new string[]{"WeaponMageYellow1_0", "WeaponMageYellow2_0", "WeaponMageYellow3_0", "WeaponMageYellow4_0", "WeaponMageYellow5_0", "WeaponMageYellow6_0"},
        },
    };

    /// <summary>
    /// Indexed by offhand type: shield, quiver, orb. Quiver names contain "Archer", which
    /// getProjectileFor relies on to build arrow paths.
    /// </summary>
    private static string[][][] NAMES_OFFHAND = new string[][][] {
        new string[][] { // shield
            new string[] { "SubweaponKnightWhite1_0", "SubweaponKnightWhite2_0", "SubweaponKnightWhite3_0", "SubweaponKnightWhite4_0", "SubweaponKnightWhite5_0", "SubweaponKnightWhite6_0", "SubweaponKnightWhite7_0" },
            new string[] { "SubweaponKnightBlue1_0", "SubweaponKnightBlue2_0", "SubweaponKnightBlue3_0", "SubweaponKnightBlue4_0", "SubweaponKnightBlue5_0", "SubweaponKnightBlue6_0", "SubweaponKnightBlue7_0" },
            new string[] { "SubweaponKnightYellow1_0", "SubweaponKnightYellow2_0", "SubweaponKnightYellow3_0", "SubweaponKnightYellow4_0", "SubweaponKnightYellow5_0", "SubweaponKnightYellow6_0", "SubweaponKnightYellow7_0", "SubweaponKnightYellow8_0", "SubweaponKnightYellow8_1" },
        },
        new string[][] { // quiver
            new string[]{"SubWeaponArcherWhite1_0", "SubWeaponArcherWhite2_0", "SubWeaponArcherWhite3_0", "SubWeaponArcherWhite4_0", "SubWeaponArcherWhite5_0"},
            new string[]{"SubWeaponArcherBlue1_0", "SubWeaponArcherBlue2_0", "SubWeaponArcherBlue3_0", "SubWeaponArcherBlue4_0", "SubWeaponArcherBlue5_0"},
            new string[]{"SubWeaponArcherYellow1_0", "SubWeaponArcherYellow2_0", "SubWeaponArcherYellow3_0", "SubWeaponArcherYellow4_0", "SubWeaponArcherYellow5_0"},
        },
        new string[][] { // orb
            new string[]{"MojoMageWhite_1", "MojoMageWhite_2", "MojoMageWhite_3", "MojoMageWhite_4", "MojoMageWhite_5"},
            new string[]{"MojoMageBlue_1", "MojoMageBlue_2", "MojoMageBlue_3", "MojoMageBlue_4", "MojoMageBlue_5"},
            new string[]{"MojoMageYellow_1", "MojoMageYellow_2", "MojoMageYellow_3", "MojoMageYellow_4", "MojoMageYellow_5"},
        },
    };

    private static string[][] NAMES_AMULET = new string[][] {
        new string[] {"AmuletAllWhite1_0", "AmuletAllWhite2_0", "AmuletAllWhite3_0", "AmuletAllWhite4_0", "AmuletAllWhite5_0", "AmuletAllWhite6_0"},
        new string[] {"AmuletAllBlue1_0", "AmuletAllBlue2_0", "AmuletAllBlue3_0", "AmuletAllBlue4_0", "AmuletAllBlue5_0", "AmuletAllBlue6_0"},
        new string[] {"AmuletAllYellow1_0", "AmuletAllYellow2_0", "AmuletAllYellow3_0", "AmuletAllYellow4_0", "AmuletAllYellow5_0", "AmuletAllYellow6_0"},
    };

    /// <summary>
    /// The first rarity row has an extra Grey entry, so it holds seven names against six in the
    /// others.
    /// </summary>
    private static string[][] NAMES_RING = new string[][] {
        new string[] {"RingAllGrey0_0", "RingAllWhite1_0", "RingAllWhite2_0", "RingAllWhite3_0", "RingAllWhite4_0", "RingAllWhite5_0", "RingAllWhite6_0"},
        new string[] {"RingAllBlue1_0", "RingAllBlue2_0", "RingAllBlue3_0", "RingAllBlue4_0", "RingAllBlue5_0", "RingAllBlue6_0"},
        new string[] {"RingAllYellow1_0","RingAllYellow2_0", "RingAllYellow3_0", "RingAllYellow4_0", "RingAllYellow5_0", "RingAllYellow6_0"},
    };

    /// <summary>
    /// Every rarity row is empty here and in NAMES_BACK, so Pet and Back lookups return zero-length
    /// arrays.
    /// </summary>
    private static string[][] NAMES_PET = new string[][]{
        new string[]{},
        new string[]{},
        new string[]{},
    };

    private static string[][] NAMES_BACK = new string[][]{
       new string[]{},
       new string[]{},
       new string[]{},
   };

    /// <summary>
    /// Looks up the MainHand table with the weapon type at the same offset as the class, since the
    /// sword, bow and scepter rows line up with the knight, archer and mage class order.
    /// </summary>
    public static string[] getEquipmentName(EEquipmentClass equipmentClass, EItemRarity rarity) {
        // equipmentClass is passed as well, but the MainHand case reads only the weapon index, so
        // the cast alone picks the row.
        return EquipmentDataHelper.getNames(EEquipmentSlot.MainHand, equipmentClass, (EWeaponType)equipmentClass, EOffhandType.None, rarity);
    }

    public static string[] getWeaponName(EWeaponType weaponType, EItemRarity rarity) {
        // The None class is never used as an index here, because the MainHand case reads only the
        // weapon index.
        return EquipmentDataHelper.getNames(EEquipmentSlot.MainHand, EEquipmentClass.None, weaponType, EOffhandType.None, rarity);
    }

    public static string[] getOffhandName(EOffhandType offhandType, EItemRarity rarity) {
        // Only the offhand index is read by the OffHand case, so the None class and weapon values
        // do not matter.
        return EquipmentDataHelper.getNames(EEquipmentSlot.OffHand, EEquipmentClass.None, EWeaponType.None, offhandType, rarity);
    }


    /// <summary>
    /// Example: Chest with class value 2 and rarity value 4 gives c = 1 and r = min(3, 2) = 2,
    /// which selects the archer's third row. Any enum of value 0 or less that the chosen case
    /// indexes gives a negative index, and the array access throws IndexOutOfRangeException.
    /// Indexes computed for enums the case ignores have no effect.
    /// </summary>
    public static string[] getNames(EEquipmentSlot slot, EEquipmentClass equipmentClass, EWeaponType weaponType, EOffhandType offhandType, EItemRarity rarity) {
        int c = (int)equipmentClass - 1;
        int w = (int)weaponType - 1;
        int o = (int)offhandType - 1;
        // Rarities above the third share the third row.
        int r = Mathf.Min((int)rarity - 1, 2);
        switch (slot) {
            case EEquipmentSlot.Belt: return NAMES_BELT[r];
            case EEquipmentSlot.Chest: return NAMES_CHEST[c][r];
            case EEquipmentSlot.Feet: return NAMES_FEET[r];
            case EEquipmentSlot.Hand: return NAMES_HAND[c][r];
            case EEquipmentSlot.Head: return NAMES_HEAD[c][r];
            case EEquipmentSlot.MainHand: return NAMES_MAINHAND[w][r];
            case EEquipmentSlot.OffHand: return NAMES_OFFHAND[o][r];
            case EEquipmentSlot.Amulet: return NAMES_AMULET[r];
            // Both ring slots draw from one table.
            case EEquipmentSlot.Ring:
            case EEquipmentSlot.Ring2: return NAMES_RING[r];
            case EEquipmentSlot.Pet: return NAMES_PET[r];
            case EEquipmentSlot.Back: return NAMES_BACK[r];
        }
        // Slots without a table get a single generated name made from the slot and rarity enum
        // names joined by an underscore.
        return new string[] { slot.ToString() + "_" + rarity.ToString() };
    }

    /// <summary>
    /// True only for the main-hand slot when the class is Archer or Mage.
    /// </summary>
    public static bool hasProjectile(EEquipmentSlot slot, EPlayerClass neededClass) {
        return slot == EEquipmentSlot.MainHand && (neededClass == EPlayerClass.Archer || neededClass == EPlayerClass.Mage);
    }

    /// <summary>
    /// Returns a resource path for bows and scepters, and null for a missing weapon or any other
    /// weapon type.
    /// </summary>
    public static string getProjectileFor(ItemWeapon m_myCurrentWeapon, ItemEquipmentContainer equipment) {
        if (m_myCurrentWeapon == null) {
            return null;
        }
        if (m_myCurrentWeapon.WeaponType == EWeaponType.Bow) {
            ItemEquipment ie = equipment.getEquipment(EEquipmentSlot.OffHand);
            if (ie == null) {
                // Without an offhand the bow falls back to a fixed default arrow.
                return "Projectile/ArrowBlue1_0";
            }
            // Takes the text after "Archer" in the offhand ID: "SubWeaponArcherYellow3_0" has
            // "Archer" at index 9, so the cut starts at 15 and the path becomes
            // "Projectile/ArrowYellow3_0". An ID without "Archer" makes IndexOf return -1, so the
            // cut starts at index 5.
            return "Projectile/Arrow" + ie.ID.Substring(ie.ID.IndexOf("Archer") + 6);
        } else if (m_myCurrentWeapon.WeaponType == EWeaponType.Scepter) {
            // Scepters use one fixed projectile whatever the offhand is.
            return "Projectile/ScepterBasic";
        }
        return null;
    }
}
