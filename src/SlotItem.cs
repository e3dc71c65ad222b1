/*
 * A counted item tied to a slot number. Its stream form appends the slot after the counted item
 * data, and sorting orders items by slot.
 */
using System.IO;

public class SlotItem : CountedItem, System.IComparable<SlotItem>
{
    public SlotItem(ItemEquipment item) : this((int)item.Slot, item, 1) { }

    public SlotItem(int slotId, ItemBase item, ushort count) : base(item, count)
    {
        SlotID = slotId;
    }

    public SlotItem(MemoryStream ms) :base(ms)
    {
        SlotID = CUtils.ReadFromStreamInt(ms);
    }

    public int SlotID
    {
        get;
        private set;
    }

    public ushort getSpace()
    {
        if (!Item.isStackable)
            return 0;

        // For a stackable item with a stack size of 20 and a count of 7, this returns 13.
        return (ushort)(Item.StackSize - Count);
    }

    public int CompareTo(SlotItem other)
    {
        return SlotID.CompareTo(other.SlotID);
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, SlotID);
    }
}
