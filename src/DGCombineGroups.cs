/*
 * Merges the drops of several child generators and can cap how many are returned. Children run in
 * list order, and their results are appended in that order. When the cap is above zero, the merged
 * list is optionally shuffled and then cut to the first cap entries. The stream holds a version
 * byte, the cap, the shuffle flag (only when the cap is positive), the child count, and then each
 * child's type name followed by its own data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class DGCombineGroups : DGBase 
{ 
    protected List<DGBase> myGeneratorList;
    /// <summary>
    /// Zero or less means no limit; the single-argument constructor passes 0.
    /// </summary>
    private int m_maxDrops;
    private bool m_randomize;

    public DGCombineGroups(params DGBase[] drops) : this(0, false, drops) {}

    public DGCombineGroups(int maxDrops, bool randomize, params DGBase[] drops)
    {
        m_randomize = randomize;
        m_maxDrops = maxDrops;
        if (drops != null)
        {
            myGeneratorList = drops.ToList<DGBase>();
        }
        else
        {
            myGeneratorList = new List<DGBase>();
        }
    }

    public DGCombineGroups(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch (version)
        {
            case (byte)0:
                {
                    m_maxDrops = CUtils.ReadFromStreamInt(ms);
                    if (m_maxDrops > 0)
                    {
                        // The flag is written only for a positive cap, so it is read only then;
                        // otherwise it stays false.
                        m_randomize = CUtils.ReadFromStreamBool(ms);
                    }
                    int length = CUtils.ReadFromStreamInt(ms);
                    myGeneratorList = new List<DGBase>();

                    for (int i = 0; i < length; i++)
                    {
                        System.Type type = System.Type.GetType(CUtils.ReadFromStreamString(ms));
                        if (type == null || !typeof(DGBase).IsAssignableFrom(type))
                            throw new System.Exception("Illegal type");
                        // Each child type needs a constructor taking a MemoryStream, and that
                        // constructor reads its own data before the next type name is read.
                        DGBase gen = (DGBase)System.Activator.CreateInstance(type, ms);
                        myGeneratorList.Add(gen);
                    }
                    break;
                }
            default:
                throw new System.Exception("Illegal version");
        }
    }

    public override List<CountedItem> generateDrops(IDropDropper dropper, Player p)
    {
        List<CountedItem> list = new List<CountedItem>();
        foreach(DGBase gen in myGeneratorList)
        {
            List<CountedItem> al = gen.generateDrops(dropper, p);
            foreach(CountedItem ci in al)
            {
                list.Add(ci);
            }
        }

        if (m_maxDrops > 0)
        {
            if (m_randomize)
            {
                CUtils.Shuffle(list, new System.Random());
            }
            List<CountedItem> retlist = new List<CountedItem>();
            // For example, children yielding 3 and 2 items with a cap of 4 and no shuffle return
            // all 3 items of the first child and the first item of the second.
            for (int i = 0; i < m_maxDrops && i < list.Count; i++)
            {
                retlist.Add(list[i]);
            }
            return retlist;
        }

        return list;
    }

    public override void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_maxDrops);
        if (m_maxDrops > 0)
        {
            CUtils.WriteToStream(ms, m_randomize);
        }
        CUtils.WriteToStream(ms, myGeneratorList.Count);
        for (int i = 0; i < myGeneratorList.Count; i++)
        {
            CUtils.WriteToStream(ms, myGeneratorList[i].GetType().ToString());
            myGeneratorList[i].Serialize(ms);
        }
    }
}
