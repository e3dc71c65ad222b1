/*
 * Picks at most one drop per call, using each drop's RealChance as a relative weight rather than a
 * probability. The total weight is computed once, after the base constructor has filled the list.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DGWeightedDropGroup : DGDropGroup
{
    private float maxWeight;

    public DGWeightedDropGroup(params DGItemDrop[] drops) : base(drops) 
    {
        calcWeight();
    }

    public DGWeightedDropGroup(MemoryStream ms) : base(ms) 
    {
        calcWeight();
    }

    public override List<CountedItem> generateDrops(IDropDropper dropper, Player p)
    {
        List<CountedItem> list = new List<CountedItem>();
        float roll = Random.Range(0, maxWeight);
        foreach (DGItemDrop di in myDropList)
        {
            // For example, weights 2, 3 and 5 give a total of 10; a roll of 4.2 drops to 2.2 and
            // then to -0.8, which selects the second drop.
            roll -= di.RealChance;
            if (roll < 0)
            {
                list.Add(new CountedItem(di.create(dropper, p), di.Quantity));
                break;
            }
        }
        return list;
    }

    private void calcWeight()
    {
        maxWeight = 0;
        foreach (DGItemDrop di in myDropList)
        {
            maxWeight += di.RealChance;
        }
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
    }
}
