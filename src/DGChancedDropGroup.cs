/*
 * Rolls each drop in the inherited list independently and keeps those that pass. It stores no
 * extra data, so its stream format is the same as the plain drop group's.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DGChancedDropGroup : DGDropGroup
{
    public DGChancedDropGroup(params DGItemDrop[] drops) : base(drops)
    {
    }

    public DGChancedDropGroup(MemoryStream ms) : base(ms)
    {
    }

    public override List<CountedItem> generateDrops(IDropDropper dropper, Player player)
    {
        List<CountedItem> list = new List<CountedItem>();

        foreach(DGItemDrop di in myDropList)
        {
            float roll = Random.value;
            // A roll of 0.3 against a modified chance of 0.25 skips the drop, while a roll of 0.2
            // keeps it.
            if (roll > di.calcModifiedChance(player)) continue;
            ItemBase item = di.create(dropper, player);
            if (item == null) continue;
            list.Add(new CountedItem(item, di.Quantity));
        }

        return list;
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
    }
}
