/*
 * Produces a random gem through GemGenerator. It passes the allowed type and stage masks, the
 * lower of the dropper's and the player's level, and the player's luck factor.
 */
using System.IO;
using UnityEngine;

public class DGGemDrop : DGItemDrop
{
    private EGemType m_gemTypes;
    private EGemStage m_gemStages;

    public DGGemDrop(float dropChance, EGemType types, EGemStage stages) : this(dropChance, types, stages, 1) { }

    public DGGemDrop(float dropChance, EGemType types, EGemStage stages, float addLuck) : base(string.Empty, dropChance, addLuck, 1)
    {
        m_gemTypes = types;
        m_gemStages = stages;
    }

    public DGGemDrop(MemoryStream ms) : base(ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        // A version 0 stream has an extra float here, which is read and discarded so the masks
        // that follow line up; Serialize writes version 1 without it.
        if (version == 0)
            CUtils.ReadFromStreamFloat(ms);
        m_gemTypes = (EGemType)CUtils.ReadFromStreamInt(ms);
        m_gemStages = (EGemStage)CUtils.ReadFromStreamInt(ms);
    }

    public override ItemBase create(IDropDropper dropper, Player p)
    {
        // For example, a level 30 dropper and a level 12 player give level 12.
        ushort level = (ushort)Mathf.Min(dropper.Level, p.Level);
        return GemGenerator.create(m_gemTypes, m_gemStages, level, getLuckFactor(p));
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)1);
        CUtils.WriteToStream(ms, (int)m_gemTypes);
        CUtils.WriteToStream(ms, (int)m_gemStages);
    }
}
