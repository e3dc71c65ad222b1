/*
 * Runs the base group's chance rolls, then trims the surviving drops to a maximum by removing
 * random entries. Its stream data follows the base group's data as a version byte and the limit.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DGLimitedChancedDropGroup : DGChancedDropGroup
{
    private int m_maxAmount;

    public DGLimitedChancedDropGroup(int maxAmount, params DGItemDrop[] drops) : base(drops)
    {
        m_maxAmount = maxAmount;
        // A limit below 1 is raised to 1 here, while the stream constructor uses the stored value
        // as read.
        if (m_maxAmount < 1)
            m_maxAmount = 1;
    }

    public DGLimitedChancedDropGroup(MemoryStream ms) : base(ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch (version)
        {
            case (byte)0:
                {
                    m_maxAmount = CUtils.ReadFromStreamInt(ms);

                    break;
                }
            default:
                throw new System.Exception("Illegal version");
        }
    }

    public override List<CountedItem> generateDrops(IDropDropper dropper, Player player)
    {
        List<CountedItem> list = base.generateDrops(dropper, player);
        while(list.Count > m_maxAmount)
        {
            // Each pass removes one entry at a random index; with a limit of 2 and 5 survivors,
            // three random entries are removed.
            list.RemoveAt(Random.Range(0, list.Count));
        }
        return list;
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_maxAmount);
    }
}
