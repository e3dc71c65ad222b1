/*
 * Describes one crafting recipe: where it can be made, the upgrades it needs, its ingredients and
 * its result. Crafting time is always derived from difficulty. Recipes are built with chained
 * fluent setters (setDifficulty, setType, addIngredient), or rebuilt from a stream whose field
 * order mirrors Serialize. hasRequirements combines the player's position, upgrades and backpack
 * contents into one check, and getRewardXP turns level and difficulty into a randomized experience
 * reward. The nested NameAndNumber pairs an item name with an amount and creates real items on
 * demand through ItemDatabase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BaseRecipe : ISerializable
{
	public const float BASE_CREATION_DURATION = 3.0f; 
    public enum ERecipeType
    {
		Default, Upgrade, RandomEquipmentItem
    }

	public string ID;
	public EProfession Profession;
    public ECraftingTable CraftingTable;
	public ECraftingCategory Category;
	public UInt16 Level;
	public string[] NeededUpgrades;
	public bool NeedToLearn;
	public float CraftingDuration;
	public float Difficulty;
	public NameAndNumber Result;
	public ERecipeType Type;

	public List<NameAndNumber> ListIngredients = new List<NameAndNumber>();

	/// <summary>
	/// Each shorter overload chains into the full constructor. A missing upgrade list becomes an
	/// empty array and needToLearn defaults to false. Type keeps its default value, Default, until
	/// setType is called.
	/// </summary>
	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, UInt16 level, NameAndNumber result) : this(id, profession, craftingTable, category, new string[0], level, false, result)
	{
	}

	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string neededupgrade, UInt16 level, NameAndNumber result) : this(id, profession, craftingTable, category, new string[] { neededupgrade }, level, false, result)
	{
	}

	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, UInt16 level, NameAndNumber result) : this(id, profession, craftingTable, category, neededupgrades, level, false, result)
	{
	}

	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, UInt16 level, bool needToLearn, NameAndNumber result) : this(id, profession, craftingTable, category, new string[0], level, needToLearn, result)
	{
	}

	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string neededupgrade, UInt16 level, bool needToLearn, NameAndNumber result) : this(id, profession, craftingTable, category, new string[] { neededupgrade }, level, needToLearn, result)
	{
	}

	public BaseRecipe(string id, EProfession profession, ECraftingTable craftingTable, ECraftingCategory category, string[] neededupgrades, UInt16 level, bool needToLearn, NameAndNumber result)
	{
		ID = id;
		Profession = profession;
        CraftingTable = craftingTable;
        Category = category;
		NeededUpgrades = neededupgrades;
		Level = level;
		NeedToLearn = needToLearn;
		// Duration is derived from the default difficulty through setDifficulty.
		setDifficulty(1.0f);
		Result = result;
	}

	/// <summary>
	/// Fields are read in the same order Serialize writes them. Only Difficulty is stored, and
	/// CraftingDuration is recomputed from it here.
	/// </summary>
	public BaseRecipe(MemoryStream ms)
	{
		ID = CUtils.ReadFromStreamString(ms);
		Profession = (EProfession)CUtils.ReadFromStreamInt(ms);
		CraftingTable = (ECraftingTable)CUtils.ReadFromStreamInt(ms);
		Category = (ECraftingCategory)CUtils.ReadFromStreamInt(ms);
		NeededUpgrades = CUtils.ReadFromStreamStringArray(ms);
		Level = CUtils.ReadFromStreamUShort(ms);
		setDifficulty(CUtils.ReadFromStreamFloat(ms));
        NeedToLearn = CUtils.ReadFromStreamBool(ms);
        Type = (ERecipeType)CUtils.ReadFromStreamByte(ms);
		Result = new NameAndNumber(ms);
		// The ingredient count is a single byte, matching the 255-entry limit in addIngredient.
		int count = CUtils.ReadFromStreamByte(ms);
		ListIngredients = new List<NameAndNumber>(count);
		for (int i = 0; i < count; i++)
		{
			ListIngredients.Add(new NameAndNumber(ms));
		}
	}

	/// <summary>
	/// Any value up to and including 1 halves the base time. Higher values add 50% of the base for
	/// each point above 1. For example, difficulty 3 gives 3.0 × (1 + 0.5 × 2) = 6.0 seconds, and
	/// difficulty 0.5 gives 1.5 seconds.
	/// </summary>
	public BaseRecipe setDifficulty(float value)
	{
		Difficulty = value;

		CraftingDuration = BASE_CREATION_DURATION;
		if (Difficulty > 1)
		{
			CraftingDuration *= 1 + 0.5f * (Difficulty - 1);
		}
		else
		{
			CraftingDuration *= 0.5f;
		}

		return this;
	}

	public BaseRecipe setType(ERecipeType type)
	{
		Type = type;
		return this;
	}

	public BaseRecipe addIngredient(NameAndNumber ci)
	{
		// Zero amounts are dropped. An ingredient whose name is already listed is merged into the
		// existing entry by adding its amount, so each name appears once.
		if (ci.Amount == 0) return this;

		foreach(NameAndNumber ing in ListIngredients)
		{
			if (ing.Name == ci.Name)
			{
				ing.Amount = (UInt16)(ing.Amount + ci.Amount);
				return this;
			}
		}

		// The limit keeps the count within the single byte that Serialize writes.
		if (ListIngredients.Count >= Byte.MaxValue)
		{
			Debug.LogWarning("Tried to add more than " + Byte.MaxValue + " ingredients into one recipe!");
			return this;
		}

		ListIngredients.Add(ci);
		return this;
	}

	/// <summary>
	/// Each call creates new items through ItemDatabase, one per ingredient entry.
	/// </summary>
	public CountedItem[] IngredientsAsCountedItemList()
	{
		CountedItem[] ret = new CountedItem[ListIngredients.Count];
		for (int i = 0; i < ret.Length; i++)
		{
			ret[i] = ListIngredients[i].ToCountedItem();
		}
		return ret;
	}

	/// <summary>
	/// All four checks must pass. The player must be near the required table, unless it is None,
	/// and must hold every needed upgrade. The backpack must contain the ingredients. For Upgrade
	/// recipes, the result upgrade must not already be learned.
	/// </summary>
	public bool hasRequirements(Player p)
	{
		if (CraftingTable == ECraftingTable.None || p.isCloseToCraftingTable(CraftingTable))
			if (NeededUpgrades.Length == 0 || p.UpgradeContainer.hasUpgrades(NeededUpgrades))
				if (p.Backpack.ContainsItems(IngredientsAsCountedItemList()))
					if (!hasUpgradeLearned(p))
						return true;
		return false;
	}

	public virtual CountedItem getResultItem()
	{
		return Result.ToCountedItem();
	}

	public virtual CountedItem getResultPreview()
	{
		return getResultItem();
	}

	public bool hasUpgradeLearned(Player p)
	{
		return Type == ERecipeType.Upgrade && p.UpgradeContainer.hasUpgrade(Result.Name);
	}

	/// <summary>
	/// Based on the difficulty
	/// </summary>
	public uint getRewardXP(Player p)
	{
		// The level used is the lower of the player's level and the recipe's level. For example,
		// player level 5 and recipe level 3 give 12 × 3 + 20 = 56, scaled by a random factor from
		// 1.0 to 1.5, which gives 56 to 84.
		float avgxp = (1.0f + 0.5f * UnityEngine.Random.value) * (12.0f * Mathf.Min(p.Level, Level) + 20.0f);
		// Difficulty 2 doubles that range to 112 to 168. The cast truncates the fraction.
		return (uint)(avgxp * Difficulty);
	}

	public virtual void Serialize(MemoryStream ms)
	{
		CUtils.WriteToStream(ms, ID);
		CUtils.WriteToStream(ms, (int)Profession);
		CUtils.WriteToStream(ms, (int)CraftingTable);
		CUtils.WriteToStream(ms, (int)Category);
		CUtils.WriteToStream(ms, NeededUpgrades);
		CUtils.WriteToStream(ms, Level);
		CUtils.WriteToStream(ms, Difficulty);
		CUtils.WriteToStream(ms, NeedToLearn);
        CUtils.WriteToStream(ms, (byte)Type);
        Result.Serialize(ms);
		// The count is written as a byte; addIngredient caps entries at 255 so it fits.
		CUtils.WriteToStream(ms, (byte)ListIngredients.Count);
		for (int i = 0; i < ListIngredients.Count; i++)
		{
			ListIngredients[i].Serialize(ms);
		}
	}

    public class NameAndNumber : ISerializable
	{
		public string Name;
		public UInt16 Amount;

		public NameAndNumber(string name, UInt16 amount)
		{
			Name = name;
			Amount = amount;
		}

		public NameAndNumber(MemoryStream ms)
		{
			Name = CUtils.ReadFromStreamString(ms);
			Amount = CUtils.ReadFromStreamUShort(ms);
		}

		public CountedItem ToCountedItem()
		{
			// Each call asks ItemDatabase for a new item by name.
			ItemBase item = ItemDatabase.Instance.CreateItem(Name);
			return new CountedItem(item, Amount);
		}

		public void Serialize(MemoryStream ms)
		{
			CUtils.WriteToStream(ms, Name);
			CUtils.WriteToStream(ms, Amount);
		}
	}
}
