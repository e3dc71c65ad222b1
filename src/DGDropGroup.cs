/*
 * Holds a fixed list of item drops and, on each call, creates one item per drop. Every drop is
 * created without a roll, a drop that yields null is skipped, and each created item is paired with
 * that drop's quantity. The stream form is a version byte, the drop count, then each drop's type
 * name followed by its own data. Subclasses append their fields after this base data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class DGDropGroup : DGBase 
{ 
    protected List<DGItemDrop> myDropList;

    public DGDropGroup(params DGItemDrop[] drops)
    {
        // Calling with no arguments passes an empty array rather than null, which also results in
        // an empty list.
        if(drops != null)
        {
            myDropList = drops.ToList<DGItemDrop>();
        }
        else
        {
            myDropList = new List<DGItemDrop>();
        }
    }

    public DGDropGroup(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch (version)
        {
            case (byte)0:
                {
                    int length = CUtils.ReadFromStreamInt(ms);
                    myDropList = new List<DGItemDrop>();

                    for (int i = 0; i < length; i++)
                    {
                        System.Type type = System.Type.GetType(CUtils.ReadFromStreamString(ms));
                        if (type == null || !typeof(DGItemDrop).IsAssignableFrom(type))
                            throw new System.Exception("Illegal type");
                        // Each drop type needs a constructor taking a MemoryStream, and it must
                        // read exactly what its Serialize wrote so the next type name lines up.
                        DGItemDrop gen = (DGItemDrop)System.Activator.CreateInstance(type, ms);
                        myDropList.Add(gen);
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

        foreach(DGItemDrop di in myDropList)
        {
            ItemBase item = di.create(dropper, p);
            if (item == null) continue;
            list.Add(new CountedItem(item, di.Quantity));
        }

        return list;
    }

    public override void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, myDropList.Count);
        for (int i = 0; i < myDropList.Count; i++)
        {
            CUtils.WriteToStream(ms, myDropList[i].GetType().ToString());
            myDropList[i].Serialize(ms);
        }
    }
}
