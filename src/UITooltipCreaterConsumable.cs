/*
 * Builds a consumable item's tooltip: a title in rarity colour, the non-empty tooltip lines of its
 * skill, an optional description, the level requirement with a trade note, and the sell value.
 * Call warnLevel before prepareTooltip to colour the requirement red.
 */
using System.Collections.Generic;
using UnityEngine;

// The tooltip for items. Backpack, Item and Shopwindow.
public class UITooltipCreaterConsumable : UITooltipCreaterBase
{
    bool m_reqLevelWarning = false;

    public void warnLevel()
    {
        m_reqLevelWarning = true;
    }

	public override void prepareTooltip(CountedItem citem)
	{
        ItemConsumable item = citem.Item as ItemConsumable;

        // This grey is used for the description text and the F5 ID line.
        Color mycolor = new Color(0.665f, 0.665f, 0.665f, 1f);

		AddTitle(item.getName(), RarityHelper.getColorFromRarity(item.Rarity, 1.00f));

        List<string> skilllines = item.Skill.getTooltipLines();

        // Skill Descriptions.
        foreach (string line in skilllines)
        {
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            AddLine(line, Color.white);
        }

        // Item Description Text.
        string desc;
        // Spacers around the description appear only when the item has one, so items without text
        // stay compact.
        if (item.getDescription(out desc))
        {
            AddSpacer(true, 12);
            AddDescription(desc, mycolor);
            AddSpacer(false, 6);
        }

		// Debug for irregular item descriptions
		if (Input.GetKey(KeyCode.F5))
			AddDescription(item.ID, mycolor);
		AddSpacer(false, 6);
	    // Level Requirement and Accountbound.
        string reqStr = m_reqLevelWarning ? "<color=#FF0000>" + UIManager.GetLngInterface("RequiredLevel") + ": " + item.LevelRequirement + "</color>" : "<color=#C6C3C0FF>" + UIManager.GetLngInterface("RequiredLevel") + ":</color> " + item.LevelRequirement;
        // The right column stays empty unless the item is account bound.
        AddTwoColumns(reqStr, item.IsAccountBound ? "<color=#868380FF>" + UIManager.GetLngInterface("NotTradeable") + "</color>" : string.Empty);

        // SellValue
        AddMoneyBar("<color=#C6C3C0FF>"+UIManager.GetLngInterface("SellValue") + ":</color> " + item.SellPrice, string.Empty, true);
    }
}
