/*
 * Builds the tooltip for a plain item: the title, the rarity with a Material tag for any rarity
 * but Common, the stack amount from the CountedItem, an optional description and the sell price.
 */
using UnityEngine;

public class UITooltipCreaterItem : UITooltipCreaterBase
{
    public override void prepareTooltip(CountedItem citem)
    {
        Color descriptionColor = new Color(0.665f, 0.665f, 0.665f, 1.00f);
        Color titleColor = RarityHelper.getColorFromRarity(citem.Item.Rarity, 1.00f);

        AddTitle(citem.Item.getName(), titleColor);
        AddTwoColumns("<color=" + RarityHelper.getHexFromRarity(citem.Item.Rarity) + ">" + UIManager.GetLngInterface(citem.Item.Rarity.ToString()) + "</color>", citem.Item.Rarity != EItemRarity.Common ? "<color=#868380FF>" + UIManager.GetLngInterface("Material") + "</color>" : string.Empty);

        AddLine("<color=#C6C3C0FF>" + UIManager.GetLngInterface("Amount") + ":</color> " + citem.Count, Color.white);

        string description;
        // A description, when present, is set off by a blank spacer and a divider spacer placed
        // before it.
        if (citem.Item.getDescription(out description))
        {
            AddSpacer(false, 12);
            AddSpacer(true, 12);
            AddDescription(description, descriptionColor);
        }

        // ID
        if (Input.GetKey(KeyCode.F5))
        {
            AddDescription(citem.Item.ID, descriptionColor);
        }

        AddSpacer(false, 6);

        // The not-tradeable note appears only for account-bound items, in the right column next to
        // an empty left one.
        if (citem.Item.IsAccountBound)
        {
            AddTwoColumns(string.Empty, citem.Item.IsAccountBound ? "<color=#868380FF>" + UIManager.GetLngInterface("NotTradeable") + "</color>" : string.Empty);
        }

        // These items show no durability, so the second money-bar text is empty.
        AddMoneyBar("<color=#C6C3C0FF>" + UIManager.GetLngInterface("SellValue") + ":</color> " + citem.Item.SellPrice, string.Empty, true);
    }
}
