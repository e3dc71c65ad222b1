/*
 * Builds a gem item ID from a type mask, a stage mask, a level and a luck factor, then asks
 * ItemDatabase to create the item. One type is drawn uniformly from the single-bit values in the
 * mask. The stage is chosen by level-based chances checked from the highest stage down. The ID is
 * the type's name followed by the stage's bit position.
 */
using System.Collections.Generic;
using UnityEngine;

public class GemGenerator : MonoBehaviour
{
    public static bool CREATION_DEBUG = false;

    public static ItemBase create(EGemType types, EGemStage stages, ushort level, float luckFactor)
    {
        writeDebug("Start item creation (Types: " + types + "; Stages: " + stages + "; Level: " + level + "; Luck: " + luckFactor + ")");

		EGemType myType = getType(types);
		writeDebug("Final type: " + myType);

		EGemStage myStage = getStage(stages, level, luckFactor);
		writeDebug("Final stage: " + myStage);

		string itemid = myType.ToString() + getStageValue(myStage);
		writeDebug("ID: " + itemid);

		return ItemDatabase.Instance.CreateItem(itemid);
	}

	private static EGemType getType(EGemType types)
	{
		List<EGemType> possibleList = new List<EGemType>();
		
		foreach(EGemType gt in System.Enum.GetValues(typeof(EGemType)))
		{
			if ((int)gt == 0 || gt == EGemType.All) continue;
			// Only single-bit values count, so combined enum values are never picked; a mask with
			// none of them leaves the list empty, and indexing it then fails.
			if (!CUtils.IsPowerOfTwo((int)gt)) continue;
			if ((types & gt) == 0) continue;
			possibleList.Add(gt);
		}
        
		int pos = (int)(Random.value * possibleList.Count);
		return (possibleList[pos]);
	}

	private static EGemStage getStage(EGemStage stages, ushort level, float luckFactor)
	{
		float CrystalChance = 0f;
		if (level >= 50) CrystalChance = 0.001f;

		float StoneChance = 0f;
		// The stone chance is 0.005 at level 35 and grows linearly to 0.02 at level 50; at level
		// 42 it is 0.005 + 0.015 * 7/15 = 0.012.
		if (level >= 35) StoneChance = 0.005f + ((level > 35) ? 0.015f * Mathf.Clamp01((level-35)/15f) : 0);

		float ShardChance = 0f;
		if (level >= 15) ShardChance = 0.005f + ((level > 15) ? 0.095f * Mathf.Clamp01((level-15)/35f) : 0);

		if ((stages & EGemStage.Crystal) == (EGemStage.Crystal))
		{
			// A stage is also chosen when it is allowed and no lower stage is allowed.
			if (Random.value < StatHelper.modifyChance(CrystalChance, luckFactor)
			    || (stages & EGemStage.DustShardStone) == 0)
				return EGemStage.Crystal;
		}
        
		if ((stages & EGemStage.Stone) == EGemStage.Stone)
		{
			if (Random.value < StatHelper.modifyChance(StoneChance, luckFactor)
			    || (stages & EGemStage.DustShard) == 0)
				return EGemStage.Stone;
		}
        
		if ((stages & EGemStage.Shard) == EGemStage.Shard)
		{
			if (Random.value < StatHelper.modifyChance(ShardChance, luckFactor)
			    || (stages & EGemStage.Dust) == 0)
				return EGemStage.Shard;
		}

		return EGemStage.Dust;
	}

	public static int getStageValue(EGemStage stage)
	{
		// This yields the position of the highest set bit: a stage value of 4 gives 2, and a value
		// of 1 gives 0.
		int bits = (int)stage;
		int val = 0;
		while (bits > 1)
		{
			bits = bits / 2;
			val++;
		}
		return val;
	}

	private static void writeDebug(string msg)
	{
		if (CREATION_DEBUG)
			Debug.Log("[GemGenerator] " + msg);
	}
}
