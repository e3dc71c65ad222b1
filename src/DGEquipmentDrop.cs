/*
 * Generates one piece of equipment through EquipmentGenerator from a template held by the drop. A
 * template passed in is kept and serialized after a true flag; otherwise a default template is
 * used and only a false flag is stored. Each create sets the template's level and often its class
 * fields before generating. These changes stay on the same template for later calls.
 */
using System.IO;
using UnityEngine;

public class DGEquipmentDrop : DGItemDrop
{
    private EquipmentGenerator.ItemTemplate template;

    private bool m_templateSet = false;

    public DGEquipmentDrop(float dropChance) : this(dropChance, 1, null) { }

    public DGEquipmentDrop(float dropChance, float addLuck) : this(dropChance, addLuck, null) { }

    public DGEquipmentDrop(float dropChance, float addLuck, EquipmentGenerator.ItemTemplate itemTemplate) : base(string.Empty, dropChance, addLuck, 1)
    {
        m_templateSet = (itemTemplate != null);
        template = m_templateSet ? itemTemplate : new EquipmentGenerator.ItemTemplate();
    }

    public DGEquipmentDrop(MemoryStream ms) : base(ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        m_templateSet = CUtils.ReadFromStreamBool(ms);
        template = m_templateSet ? new EquipmentGenerator.ItemTemplate(ms) : new EquipmentGenerator.ItemTemplate();
    }

    public override ItemBase create(IDropDropper dropper, Player p)
    {
        ushort level = (ushort)Mathf.Min(dropper.Level, p.Level);
        template.setLevel(level);

        // Below level 5, the player's class and skill tree are always applied; from level 5 on,
        // they are applied in about 75 percent of calls.
        if (level < 5 || Random.value < 0.75f)
        {
            template.EquipmentClass = p.EquipmentClass;
            template.PreferredClass = p.Skilltree;
        }
        return EquipmentGenerator.create(template, getLuckFactor(p));
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_templateSet);
        if (m_templateSet)
            template.Serialize(ms);
    }
}
