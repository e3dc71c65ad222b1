/*
 * Fixed rules tying each player class to one skilltree and its gear, stat and resource: Knight
 * with Paladin (Strength, Chain, Sword, Shield, adrenaline), Archer with Hunter (Dexterity,
 * Leather, Bow, Quiver, focus) and Mage with Wizard (Intelligence, Cloth, Scepter, LuckyCharm,
 * mana). checkSkilltree forces a mismatched skilltree back to the class's own, and the equip
 * checks require that matching pair, so a mismatched pair can equip nothing. The
 * getImplementedSkilltrees overloads invert the gear mappings, and getSkillList unlocks one named
 * skill from CGlobals every two levels.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ClassHelper {

	/// <summary>
	/// The stat depends on the class alone; a value outside the three classes falls back to
	/// Strength.
	/// </summary>
	public static EStatType getMainDamageStat(EPlayerClass playerClass, ESkilltree skilltree)
	{
		switch (playerClass) {
			case EPlayerClass.Knight: return EStatType.Strength;
			case EPlayerClass.Archer: return EStatType.Dexterity;
			case EPlayerClass.Mage: return EStatType.Intelligence;
		}
		
		return EStatType.Strength;
	}

	/// <summary>
	/// Classes outside the three get Cloth; getDurabilityChanceModifier is derived from this
	/// mapping, so changing it changes durability too.
	/// </summary>
	public static EEquipmentClass getEquipmentClass(EPlayerClass playerClass, ESkilltree skilltree)
	{
		switch (playerClass) {
			case EPlayerClass.Knight: return EEquipmentClass.Chain;
			case EPlayerClass.Archer: return EEquipmentClass.Leather;
			case EPlayerClass.Mage: return EEquipmentClass.Cloth;
		}
		
		return EEquipmentClass.Cloth;
	}

	/// <summary>
	/// Class, its own skilltree and weapon type must all match: Knight with Paladin and Sword gives
	/// true, but Knight with Hunter and Bow gives false.
	/// </summary>
	public static bool canEquipWeapon(EWeaponType type, EPlayerClass playerClass, ESkilltree skilltree)
	{
		if (playerClass == EPlayerClass.Knight && skilltree == ESkilltree.Paladin && type == EWeaponType.Sword)
		{
			return true;
		}
		
		if (playerClass == EPlayerClass.Archer && skilltree == ESkilltree.Hunter && type == EWeaponType.Bow)
		{
			return true;
		}

		if (playerClass == EPlayerClass.Mage && skilltree == ESkilltree.Wizard && type == EWeaponType.Scepter)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Archers and Mages aim their attacks; Knights and any other value do not.
	/// </summary>
	public static bool needToAim(EPlayerClass playerClass)
	{
		return playerClass == EPlayerClass.Archer || playerClass == EPlayerClass.Mage;
	}

	/// <summary>
	/// Same three-way match as canEquipWeapon, here for Shield, Quiver and LuckyCharm.
	/// </summary>
	public static bool canEquipOffhand(EOffhandType type, EPlayerClass playerClass, ESkilltree skilltree)
	{
		if (playerClass == EPlayerClass.Knight && skilltree == ESkilltree.Paladin && type == EOffhandType.Shield)
		{
			return true;
		}
		
		if (playerClass == EPlayerClass.Archer && skilltree == ESkilltree.Hunter && type == EOffhandType.Quiver)
		{
			return true;
		}

		if (playerClass == EPlayerClass.Mage && skilltree == ESkilltree.Wizard && type == EOffhandType.LuckyCharm)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Each class has exactly one resource: Mage mana here, Knight adrenaline and Archer focus
	/// below; the skilltree does not affect the result.
	/// </summary>
	public static bool hasMana(EPlayerClass playerClass, ESkilltree skilltree)
	{
		return playerClass == EPlayerClass.Mage;
	}

	public static bool hasAdrenaline(EPlayerClass playerClass, ESkilltree skilltree)
	{
		return playerClass == EPlayerClass.Knight;
	}
	
	public static bool hasFocus(EPlayerClass playerClass, ESkilltree skilltree)
	{
		return playerClass == EPlayerClass.Archer;
	}

	/// <summary>
	/// Example: Archer with Paladin returns Hunter, and Archer with Hunter returns Hunter
	/// unchanged; a class outside the three gets its skilltree back as given.
	/// </summary>
	public static ESkilltree checkSkilltree(EPlayerClass myClass, ESkilltree mySkilltree)
	{
		if (myClass == EPlayerClass.Knight && mySkilltree != ESkilltree.Paladin)
		{
			return ESkilltree.Paladin;
		}

		if (myClass == EPlayerClass.Archer && mySkilltree != ESkilltree.Hunter)
		{
			return ESkilltree.Hunter;
		}
		
		if (myClass == EPlayerClass.Mage && mySkilltree != ESkilltree.Wizard)
		{
			return ESkilltree.Wizard;
		}

		return mySkilltree;
	}
	
	/// <summary>
	/// A new array is built on each call, so callers may change it; any other skilltree gets an
	/// empty array.
	/// </summary>
	public static EWeaponType[] getWeaponTypes(ESkilltree skilltree)
	{
		if (skilltree == ESkilltree.Paladin)
		{
			return new[] {EWeaponType.Sword};
		}

		if (skilltree == ESkilltree.Hunter)
		{
			return new[] {EWeaponType.Bow};
		}
		
		if (skilltree == ESkilltree.Wizard)
		{
			return new[] {EWeaponType.Scepter};
		}
		
		return new EWeaponType[] {};
	}

	/// <summary>
	/// Mirrors getWeaponTypes for offhands, with an empty array for any other skilltree.
	/// </summary>
	public static EOffhandType[] getOffhandTypes(ESkilltree skilltree)
	{
		if (skilltree == ESkilltree.Paladin)
		{
			return new[] {EOffhandType.Shield};
		}

		if (skilltree == ESkilltree.Hunter)
		{
			return new[] {EOffhandType.Quiver};
		}
		
		if (skilltree == ESkilltree.Wizard)
		{
			return new[] {EOffhandType.LuckyCharm};
		}

		return new EOffhandType[] {};
	}

	/// <summary>
	/// Paladin gets 0.9, Hunter 1.1 and every other skilltree, Wizard included, 1.0.
	/// </summary>
	public static float getDamageIncreaseModifier(ESkilltree skilltree)
	{
		if (skilltree == ESkilltree.Paladin)
		{
			return 0.9f;
		}

		if (skilltree == ESkilltree.Hunter)
		{
			return 1.1f;
		}

		return 1.0f;
	}
	
	public static float getDamageReductionModifier(ESkilltree skilltree)
	{
		return 1.0f;
	}
	
	/// <summary>
	/// Chain wearers, which under getEquipmentClass means Knights, get 0.5; everyone else 1.0.
	/// </summary>
	public static float getDurabilityChanceModifier(EPlayerClass playerClass, ESkilltree skilltree)
	{
		if (getEquipmentClass(playerClass, skilltree) == EEquipmentClass.Chain)
		{
			return 0.5f;
		}
		
		return 1.0f;
	}
	
	/// <summary>
	/// Each overload below maps one gear type back to its single skilltree and returns all three
	/// for any value it does not list.
	/// </summary>
	public static ESkilltree[] getImplementedSkilltrees()
	{
		return new []{ESkilltree.Paladin, ESkilltree.Hunter, ESkilltree.Wizard};
	}

	public static ESkilltree[] getImplementedSkilltrees(EEquipmentClass equipmentClass)
	{	
		switch (equipmentClass)
		{
			case EEquipmentClass.Chain: return new []{ESkilltree.Paladin};
			case EEquipmentClass.Leather: return new []{ESkilltree.Hunter};
			case EEquipmentClass.Cloth: return new []{ESkilltree.Wizard};
		}
		
		return new []{ESkilltree.Paladin, ESkilltree.Hunter, ESkilltree.Wizard};
	}
	
	public static ESkilltree[] getImplementedSkilltrees(EWeaponType weaponType)
	{
		switch (weaponType)
		{
			case EWeaponType.Sword: return new []{ESkilltree.Paladin};
			case EWeaponType.Bow: return new []{ESkilltree.Hunter};
			case EWeaponType.Scepter: return new []{ESkilltree.Wizard};
		}
		
		return new []{ESkilltree.Paladin, ESkilltree.Hunter, ESkilltree.Wizard};
	}
	
	public static ESkilltree[] getImplementedSkilltrees(EOffhandType offhandType)
	{
		switch (offhandType)
		{
			case EOffhandType.Shield: return new []{ESkilltree.Paladin};
			case EOffhandType.Quiver: return new []{ESkilltree.Hunter};
			case EOffhandType.LuckyCharm: return new []{ESkilltree.Wizard};
		}
		
		return new []{ESkilltree.Paladin, ESkilltree.Hunter, ESkilltree.Wizard};
	}
	
	/// <summary>
	/// Skills unlock at levels 2, 4, 6 and 8, in that order: a level-5 Hunter gets HUNTER_0 and
	/// HUNTER_1, while level 0 or 1, or a skilltree outside the three, gives an empty array.
	/// </summary>
	public static string[] getSkillList(ushort level, ESkilltree skilltree)
	{
		List<string> skillList = new List<string>();

		if (skilltree == ESkilltree.Paladin)
		{
			if (level >= 2)
			{
				skillList.Add(CGlobals.SKILL_NAMES_PALADIN_0);
			}
			
			if (level >= 4)
			{
				skillList.Add(CGlobals.SKILL_NAMES_PALADIN_1);
			}
			
			if (level >= 6)
			{
				skillList.Add(CGlobals.SKILL_NAMES_PALADIN_2);
			}
			
			if (level >= 8)
			{
				skillList.Add(CGlobals.SKILL_NAMES_PALADIN_3);
			}
		}
		else if (skilltree == ESkilltree.Hunter)
		{
			if (level >= 2)
			{
				skillList.Add(CGlobals.SKILL_NAMES_HUNTER_0);
			}
			
			if (level >= 4)
			{
				skillList.Add(CGlobals.SKILL_NAMES_HUNTER_1);
			}
			
			if (level >= 6)
			{
				skillList.Add(CGlobals.SKILL_NAMES_HUNTER_2);
			}
			
			if (level >= 8)
			{
				skillList.Add(CGlobals.SKILL_NAMES_HUNTER_3);
			}
		}
		else if (skilltree == ESkilltree.Wizard)
		{
			if (level >= 2)
			{
				skillList.Add(CGlobals.SKILL_NAMES_WIZARD_0);
			}
			
			if (level >= 4)
			{
				skillList.Add(CGlobals.SKILL_NAMES_WIZARD_1);
			}
			
			if (level >= 6)
			{
				skillList.Add(CGlobals.SKILL_NAMES_WIZARD_2);
			}
			
			if (level >= 8)
			{
				skillList.Add(CGlobals.SKILL_NAMES_WIZARD_3);
			}
		}
		
		return skillList.ToArray();
	}

	/// <summary>
	/// The secondary skill is the level-2 skill of each tree; other skilltrees get null, so callers
	/// must handle it.
	/// </summary>
	public static string getSecondarySkill(ESkilltree skilltree)
	{
		if (skilltree == ESkilltree.Paladin)
		{
			return CGlobals.SKILL_NAMES_PALADIN_0;
		}
			
		if (skilltree == ESkilltree.Hunter)
		{
			return CGlobals.SKILL_NAMES_HUNTER_0;
		}
			
		if (skilltree == ESkilltree.Wizard)
		{
			return CGlobals.SKILL_NAMES_WIZARD_0;
		}

		return null;
	}
}
