/*
 * Builds an upgrade item tooltip with only the title and the description, plus the item ID while
 * F5 is held.
 */
using UnityEngine;

public class UITooltipCreaterUpgrade : UITooltipCreaterBase
{
    public override void prepareTooltip(CountedItem citem)
    {
        ItemUpgrade _item = citem.Item as ItemUpgrade;

        Color descriptionColor = new Color(0.665f, 0.665f, 0.665f, 1.00f);

        AddTitle(_item.getName(), RarityHelper.getColorFromRarity(_item.Rarity, 1.00f));

        string description;
        // Without a description, the literal placeholder <missing description> is shown in white
        // instead.
        if (_item.getDescription(out description))
        {
            AddLine(description, Color.white);
        }
        else
        {
            AddDescription("<missing description>", Color.white);
        }

        if (Input.GetKey(KeyCode.F5))
        {
            AddSpacer(false, 6);
            AddDescription(_item.ID, descriptionColor);
        }
    }
}
