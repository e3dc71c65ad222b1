/*
 * Builds the tooltip for a randomly generated equipment item, showing value ranges instead of
 * fixed values. Every range comes from EquipmentGenerator using the item's template, which is
 * fetched once and passed to each range query.
 */
using TMPro;
using UnityEngine;

public class UITooltipCreaterRandomEquipment : UITooltipCreaterBase
{
    private bool m_reqLevelWarning;
    private bool m_reqClassWarning;

    public void warnLevel() { m_reqLevelWarning = true; }
    public void warnClass() { m_reqClassWarning = true; }

    public override void prepareTooltip(CountedItem citem)
    {
        ItemRandomEquipment _item = citem.Item as ItemRandomEquipment;
        EquipmentGenerator.ItemTemplate template = _item.getItemTemplate();

        float dMin, dMax;
        EquipmentGenerator.getValueRange_Damage(template, out dMin, out dMax);
        // The damage range is widened by 20% each way, e.g. 10 to 20 becomes 8 to 24.
        dMin *= 0.8f;
        dMax *= 1.2f;

        float aMin, aMax;
        EquipmentGenerator.getValueRange_Stat(EStatType.Armorfactor, template, out aMin, out aMax);
        // Armor bounds are rounded by the generator's rule and then cut to whole numbers, so they
        // print without decimals.
        aMin = (int)EquipmentGenerator.roundStatValue(EStatType.Armorfactor, aMin);
        aMax = (int)EquipmentGenerator.roundStatValue(EStatType.Armorfactor, aMax);

        int sMin, sMax;
        EquipmentGenerator.getValueRange_StatAmount(template, out sMin, out sMax);

        ushort daMin, daMax;
        EquipmentGenerator.getValueRange_Durability(template, out daMin, out daMax);

        Color titleColor = RarityHelper.getColorFromRarity(_item.Rarity, 1.00f);
        
        AddTitle(_item.getName(), titleColor);
        var row = AddTwoColumns("<color=" + RarityHelper.getHexFromRarity(_item.Rarity) + ">" + UIManager.GetLngInterface(_item.Rarity.ToString()) + "</color>",
                                "<color=#868380FF>" + UIManager.GetLngInterface(_item.Slot.ToString()) + "</color>" + ((_item.EquipmentClass != EEquipmentClass.None) ? ("\n<color=#" + (m_reqClassWarning ? "FF0000" : "ffffff") + ">" + UIManager.GetLngInterface(_item.EquipmentClass.ToString()) + "</color>") : string.Empty));

        row.RightText.overflowMode = TextOverflowModes.Overflow;

        // Each range row is shown only when both ends are above 0; damage prints at most one
        // decimal, e.g. 8 and 24.36 become 8 - 24.4.
        if(dMin > 0.00f && dMax > 0.00f)
            AddBigText(CUtils.Format("{0:0.#} - {1:0.#}", dMin, dMax), "<color=#C6C3C0FF>" + UIManager.GetLngInterface("Damage") + "</color>");

        if (aMin > 0.00f && aMax > 0.00f)
            AddBigText($"{aMin} - {aMax}", "<color=#C6C3C0FF>" + UIManager.GetLngInterface("Armorfactor") + "</color>");

        AddSpacer(false, 6);

        // When sMax exceeds sMin the text key gets an NB suffix, e.g. 2 and 4 use
        // Tooltip.RandomPropertiesNB while 3 and 3 use the plain key; both numbers go to the
        // format.
        AddArrowRow(CUtils.Format(UIManager.GetLngInterface("Tooltip.RandomProperties" + ((sMax > sMin) ? "NB" : string.Empty)), sMin, sMax), Color.white);

        AddSpacer(true, 12);

        string lvl = m_reqLevelWarning ? "<color=#FF0000>" + UIManager.GetLngInterface("RequiredLevel") + ": " + _item.LevelRequirement + "</color>" : "<color=#C6C3C0FF>" + UIManager.GetLngInterface("RequiredLevel") + ":</color> " + _item.LevelRequirement;
        string nottrading = _item.IsAccountBound ? "<color=#868380FF>" + UIManager.GetLngInterface("NotTradeable") + "</color>" : string.Empty;

        AddTwoColumns(lvl, nottrading);
        // The sell value is always shown as ?, and durability appears as a min-max range only when
        // both ends are positive.
        AddMoneyBar("<color=#C6C3C0FF>" + UIManager.GetLngInterface("SellValue") + ":</color> ?", (daMin > 0) && daMax > 0 ? ("<color=#C6C3C0FF>" + UIManager.GetLngInterface("Durability") + ":</color> " + daMin + "-" + daMax) : string.Empty, true);
    }
}
