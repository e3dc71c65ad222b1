/*
 * Builds the tooltip for an equipment item as a top-to-bottom sequence of rows through the base
 * class's Add methods, so the call order here is the order on screen. The warn methods and
 * setCompareValues only store flags and comparison numbers in fields, so they must be called
 * before prepareTooltip, which reads them while building the rows. The counted item must hold an
 * ItemEquipment, since the as cast yields null for any other type.
 */
using TMPro;
using UnityEngine;

public class UITooltipCreaterEquipment : UITooltipCreaterBase
{
    /// <summary>
    /// Flags start false, and the warn methods only ever set them to true; nothing here clears
    /// them.
    /// </summary>
    private bool m_reqLevelWarning;
    private bool m_reqClassWarning;
    private bool m_isEquipped;
    private bool m_isBroken;
    private bool m_alternativeVersion;

    private float m_offensiveValue;
    private float m_defensiveValue;

    public void warnLevel() { m_reqLevelWarning = true; }
    public void warnClass() { m_reqClassWarning = true; }
    public void warnEquipped() { m_isEquipped = true; }
    public void warnBroken() { m_isBroken = true; }

    public void warnAlternative() { m_alternativeVersion = true; }

    public void setCompareValues(float offensiveValue, float defensiveValue)
    {
        m_offensiveValue = offensiveValue;
        m_defensiveValue = defensiveValue;
    }

    public override void prepareTooltip(CountedItem citem)
    {
        ItemEquipment _item = citem.Item as ItemEquipment;

        Color descriptionColor = new Color(0.665f, 0.665f, 0.665f, 1.00f);
        Color titleColor = RarityHelper.getColorFromRarity(_item.Rarity, 1.00f);
        
        // The equipped notice is added before the title, so it sits at the very top; rings use key
        // EquippedRing, or EquippedRing2 after warnAlternative was called.
        if(m_isEquipped)
        {
            if(_item.Slot == EEquipmentSlot.Ring)
                AddDescription(UIManager.GetLngInterface("EquippedRing" + (m_alternativeVersion ? "2" : string.Empty)), Color.yellow);
            else
                AddDescription(UIManager.GetLngInterface("Equipped"), Color.yellow);
        }
        
        AddTitle(_item.getName(), titleColor);
        // The right column holds the slot name and, when the class isn't None, a second line with
        // the class name, red (FF0000) after warnClass and white otherwise.
        var row = AddTwoColumns("<color=" + RarityHelper.getHexFromRarity(_item.Rarity) + ">" + UIManager.GetLngInterface(_item.Rarity.ToString()) + "</color>",
                                "<color=#868380FF>" + UIManager.GetLngInterface(_item.Slot.ToString()) + "</color>" + (_item.EquipmentClass != EEquipmentClass.None ? ("\n<color=#" + (m_reqClassWarning ? "FF0000" : "ffffff") + ">" + UIManager.GetLngInterface(_item.EquipmentClass.ToString()) + "</color>") : string.Empty));

        row.RightText.overflowMode = TextOverflowModes.Overflow;

        // Armor factor is shown as big text only when the item has that stat; the stat loop below
        // can list it again if it isn't hidden.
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

        for (int i = 0; i < _item.StatCount; i++)
        {
            ItemStat itemStat = _item.GetStat(i);

            if (itemStat.Hidden)
                continue;

            AddArrowRow(StatHelper.getStatText(itemStat.Type, itemStat.Value), Color.white);
        }

        // No comparison is drawn under a class warning; otherwise one non-zero value is enough,
        // e.g. offensive 0 and defensive 3.5 still show the row.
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

        // Under the level warning the label and the value are both red; otherwise only the label
        // is grey and the value keeps the default color.
        string lvl = m_reqLevelWarning ? "<color=#FF0000>" + UIManager.GetLngInterface("RequiredLevel") + ": " + _item.LevelRequirement + "</color>" : "<color=#C6C3C0FF>" + UIManager.GetLngInterface("RequiredLevel") + ":</color> " + _item.LevelRequirement;
        string nottrading = _item.IsAccountBound ? "<color=#868380FF>" + UIManager.GetLngInterface("NotTradeable") + "</color>" : string.Empty;

        AddTwoColumns(lvl, nottrading);
        // Durability shows as current/max, e.g. 40/100, and only when MaxDurability is above 0.
        AddMoneyBar("<color=#C6C3C0FF>" + UIManager.GetLngInterface("SellValue") + ":</color> " + _item.SellPrice, (_item.MaxDurability > 0) ? ("<color=#C6C3C0FF>" + UIManager.GetLngInterface("Durability") + ":</color> " + _item.Durability + "/" + _item.MaxDurability) : string.Empty, true);
    }
}
