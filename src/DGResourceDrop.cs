/*
 * Produces a random crafting resource through ResourceGenerator. It passes the allowed type and
 * category masks, the lower of the dropper's and the player's level, and the player's luck factor.
 * After the base drop's data, the stream holds a version byte and the two masks as integers.
 */
using System.IO;
using UnityEngine;

public class DGResourceDrop : DGItemDrop
{
    private EResourceType m_resourceType;
    private EResourceCategory m_resourceCategory;

    public DGResourceDrop(float dropChance, EResourceType types, EResourceCategory categories) : this(dropChance, types, categories, 1) { }

    public DGResourceDrop(float dropChance, EResourceType types, EResourceCategory categories, float addLuck) : base(string.Empty, dropChance, addLuck, 1)
    {
        m_resourceType = types;
        m_resourceCategory = categories;
    }

    public DGResourceDrop(MemoryStream ms) : base(ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        // Version 0 streams carry an extra float before the masks, which is read and discarded;
        // Serialize writes version 1 without it.
        if (version == 0)
            CUtils.ReadFromStreamFloat(ms);
        m_resourceType = (EResourceType)CUtils.ReadFromStreamInt(ms);
        m_resourceCategory = (EResourceCategory)CUtils.ReadFromStreamInt(ms);
    }

    public override ItemBase create(IDropDropper dropper, Player p)
    {
        ushort level = (ushort)Mathf.Min(dropper.Level, p.Level);
        // The result can be null, and both the plain and the chanced groups skip null items.
        return ResourceGenerator.create(m_resourceType, m_resourceCategory, level, getLuckFactor(p));
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)1);
        CUtils.WriteToStream(ms, (int)m_resourceType);
        CUtils.WriteToStream(ms, (int)m_resourceCategory);
    }
}
