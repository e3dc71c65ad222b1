/*
 * Builds a resource item ID from allowed type and category masks, a level and a luck factor, then
 * asks ItemDatabase to create the item. A type is drawn uniformly from the mask, the level becomes
 * a tier number, and a single roll chooses the category. The ID joins the type name, the tier and
 * a suffix; if the type has no suffix, the result is null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ResourceGenerator : MonoBehaviour
{
	public static bool CREATION_DEBUG = false;

    public static ItemBase create(EResourceType types, EResourceCategory categories, ushort level, float luckFactor)
	{
		writeDebug("Start item creation (Types: " + types + "; Stages: " + categories + "; Level: " + level + "; Luck: " + luckFactor + ")");

		EResourceType myType = getType(types);
		writeDebug("Final type: " + myType);

		int myStage = getStage(level);
		writeDebug("Final stage: " + myStage);

		EResourceCategory myCat = getCategory(myType, categories, luckFactor);
		writeDebug("Final category: " + myCat);

		string itemid = convertTypeAndCategoryToID(myType, myCat);
		writeDebug("ItemID suffix: " + itemid);

		if (string.IsNullOrEmpty(itemid))
			return null;

		// For example, Metal at level 25 with the base category becomes "Metal2Ore".
		itemid = myType.ToString() + myStage + itemid;
		writeDebug("Final ItemID: " + itemid);

		return ItemDatabase.Instance.CreateItem(itemid);
	}

    private static EResourceType getType(EResourceType types)
    {
		List<EResourceType> possibleList = new List<EResourceType>();

		foreach (EResourceType rt in Enum.GetValues(typeof(EResourceType)))
        {
            if ((int)rt == 0 || rt == EResourceType.All) continue;
            // Only single-bit values count, so a mask with none of them leaves the list empty, and
            // indexing it then fails.
            if (!CUtils.IsPowerOfTwo((int)rt)) continue;
            if ((types & rt) == 0) continue;
            possibleList.Add(rt);
        }

        int pos = (int)(UnityEngine.Random.value * possibleList.Count);
        return possibleList[pos];
	}
    
    private static int getStage(ushort level)
    {
        // Levels 1 to 10 give tier 0 and levels 11 to 20 give tier 1; level 0 gives (0 - 1) / 10,
        // which truncates to 0.
        return (level - 1) / 10;
    }

    private static EResourceCategory getCategory(EResourceType type, EResourceCategory categories, float luckFactor)
	{
		if(type != EResourceType.Fabric) categories &= EResourceCategory.AllExceptAdditionalStage;

		float BaseChance = 0.1f;
        float CraftingChance = 0.02f;
        float RefinedChance = 0.005f;
		// One roll serves every check. With a luck factor of 1, all categories allowed and no cap
		// reached, a roll below 0.005 gives Refined, below 0.02 gives Crafting, below 0.1 gives
		// Additional, and anything else gives Base.
		float rn = UnityEngine.Random.value;

		if ((categories & EResourceCategory.RefinedStage) == (EResourceCategory.RefinedStage))
		{
			if (rn < StatHelper.modifyChance(RefinedChance, luckFactor)
			    || (categories & EResourceCategory.BaseCraftingAdditionalStages) == 0)
				return EResourceCategory.RefinedStage;
		}

		if ((categories & EResourceCategory.CraftingStage) == (EResourceCategory.CraftingStage))
		{
			if (rn < StatHelper.modifyChance(CraftingChance, luckFactor)
			    || (categories & EResourceCategory.BaseAdditionalStages) == 0)
				return EResourceCategory.CraftingStage;
		}

		if ((categories & EResourceCategory.AdditionalStage) == (EResourceCategory.AdditionalStage))
		{
			if(rn < StatHelper.modifyChance(BaseChance, luckFactor)
			    || (categories & EResourceCategory.BaseStage) == 0)
				return EResourceCategory.AdditionalStage;
		}

		return EResourceCategory.BaseStage;
	}

	private static string convertTypeAndCategoryToID(EResourceType type, EResourceCategory categories)
	{
		// Refined and Additional map to one suffix for every type. For the other categories, Base
		// gives the raw form and any other category gives the processed form, such as Ore or Ingot
		// for Metal.
		if (categories == EResourceCategory.RefinedStage)
			return "Refined";
		if (categories == EResourceCategory.AdditionalStage)
			return "Thread";
		if (type == EResourceType.Fabric)
			return categories == EResourceCategory.BaseStage ? "Scrap" : "Bolt";
		if (type == EResourceType.Leather)
			return categories == EResourceCategory.BaseStage ? "Scrap" : "Section";
		if (type == EResourceType.Metal)
			return categories == EResourceCategory.BaseStage ? "Ore" : "Ingot";
		if (type == EResourceType.Wood)
			return categories == EResourceCategory.BaseStage ? "Log" : "Plank";

		return string.Empty;
	}

	private static void writeDebug(string msg)
	{
		if (CREATION_DEBUG)
			Debug.Log("[ResourceGenerator] " + msg);
	}
}
