/*
 * Builds the tooltip for an offhand item in the same row order as the equipment tooltip, with the
 * offhand type in place of the class. Flags and comparison values are stored by the warn methods
 * and setCompareValues and read later by prepareTooltip, so those calls must come first. The
 * counted item must hold an ItemOffhand, since the as cast yields null for other types.
 */
using TMPro;
using UnityEngine;

public class UITooltipCreaterOffhand : UITooltipCreaterBase
{
    private bool m_reqLevelWarning;
    private bool m_reqClassWarning;
    private bool m_isEquipped;
    private bool m_isBroken;

    private float m_offensiveValue;
    private float m_defensiveValue;

    public void warnLevel() { m_reqLevelWarning = true; }
    public void warnClass() { m_reqClassWarning = true; }
    public void warnEquipped() { m_isEquipped = true; }
    public void warnBroken() { m_isBroken = true; }

    public void setCompareValues(float offensiveValue, float defensiveValue)
    {
        m_offensiveValue = offensiveValue;
        m_defensiveValue = defensiveValue;
    }

    public override void prepareTooltip(CountedItem citem)
    {
        ItemOffhand _item = citem.Item as ItemOffhand;

        Color descriptionColor = new Color(0.665f, 0.665f, 0.665f, 1.00f);
        Color titleColor = RarityHelper.getColorFromRarity(_item.Rarity, 1.00f);
        
        // Only the plain Equipped notice is used here, with no ring variant.
        if(m_isEquipped)
        {
            AddDescription(UIManager.GetLngInterface("Equipped"), Color.yellow);
        }
        
        AddTitle(_item.getName(), titleColor);
        // The offhand type line is added under the slot only when the type isn't None, in red
        // after warnClass was called.
        var row = AddTwoColumns("<color=" + RarityHelper.getHexFromRarity(_item.Rarity) + ">" + UIManager.GetLngInterface(_item.Rarity.ToString()) + "</color>",
                                "<color=#868380FF>" + UIManager.GetLngInterface(_item.Slot.ToString()) + "</color>" + ((_item.OffhandType != EOffhandType.None) ? ("\n<color=#" + (m_reqClassWarning ? "FF0000" : "ffffff") + ">" + UIManager.GetLngInterface(_item.OffhandType.ToString()) + "</color>") : string.Empty));

        // Lets the right column, which may have two lines, draw beyond its bounds rather than be
        // clipped.
        row.RightText.overflowMode = TextOverflowModes.Overflow;

        ItemStat stat = _item.GetStat(EStatType.Armorfactor);
        if (stat != null)
        {
            AddBigText(stat.Value.ToString(), "<color=#C6C3C0FF>" + UIManager.GetLngInterface("Armorfactor") + "</color>");
        }

        AddSpacer(false, 6);

        if(m_isBroken)
        {
            AddDescription(UIManager.GetLngInterface("IsBroken"), Color.red);
        }

        // Hidden stats are skipped; each other stat gets one arrow row, in the item's stat order.
        for (int i = 0; i < _item.StatCount; i++)
        {
            ItemStat itemStat = _item.GetStat(i);

            if (itemStat.Hidden)
                continue;

            AddArrowRow(StatHelper.getStatText(itemStat.Type, itemStat.Value), Color.white);
        }

        // A class warning suppresses the comparison, and so do two zero values; a single non-zero
        // value is enough to show it.
        if(!m_reqClassWarning)
        {
            if((m_offensiveValue != 0.00f) || (m_defensiveValue != 0.00f))
            {
                AddSpacer(true, 12);
                AddCompareRow(CUtils.ColorizeComparison(m_offensiveValue), CUtils.ColorizeComparison(m_defensiveValue));
            }
        }

        AddSpacer(true, 12);

        string description;

        if (_item.getDescription(out description))
        {
            AddDescription(description, descriptionColor);
            AddSpacer(false, 6);
        }

        // ID
        if (Input.GetKey(KeyCode.F5))
        {
            AddDescription(_item.ID, descriptionColor);
        }

        // Under the level warning the whole requirement text turns red.
        string lvl = m_reqLevelWarning ? "<color=#FF0000>" + UIManager.GetLngInterface("RequiredLevel") + ": " + _item.LevelRequirement + "</color>" : "<color=#C6C3C0FF>" + UIManager.GetLngInterface("RequiredLevel") + ":</color> " + _item.LevelRequirement;
        string nottrading = _item.IsAccountBound ? "<color=#868380FF>" + UIManager.GetLngInterface("NotTradeable") + "</color>" : string.Empty;

        AddTwoColumns(lvl, nottrading);
        // Durability current/max is shown only when MaxDurability is above 0, while the sell price
        // is always shown.
        AddMoneyBar("<color=#C6C3C0FF>" + UIManager.GetLngInterface("SellValue") + ":</color> " + _item.SellPrice, (_item.MaxDurability > 0) ? ("<color=#C6C3C0FF>" + UIManager.GetLngInterface("Durability") + ":</color> " + _item.Durability + "/" + _item.MaxDurability) : string.Empty, true);
    }
}
