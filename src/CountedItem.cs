/*
 * Pairs an item with a stack count and reads or writes both in a byte stream. The stream holds the
 * count, then the item's runtime type name, then the item's own data. The reading constructor
 * resolves that name and checks that it derives from ItemBase. It then builds the item through a
 * constructor that takes the same MemoryStream, so each item type needs such a constructor, and it
 * must read its data in the order its Serialize writes it.
 */
using System.IO;
using UnityEngine;
using Bolt;

public class CountedItem
{
    private ItemBase m_item;
    private ushort m_count;

    public CountedItem(ItemBase item, ushort count) 
    {
        m_item = item;
        Count = count;
    }

    public CountedItem(MemoryStream ms)
    {
        Count = CUtils.ReadFromStreamUShort(ms);
        System.Type type = System.Type.GetType(CUtils.ReadFromStreamString(ms));
        if (type == null || !typeof(ItemBase).IsAssignableFrom(type))
            throw new System.Exception("Illegal type");
        m_item = (ItemBase)System.Activator.CreateInstance(type, ms);
    }

    public ItemBase Item
    {
        get { return m_item; }
    }

    public string ID
    {
        get { return Item.ID; }
    }

    public ushort Count
    {
        get { return m_count; }
        private set { m_count = value; }
    }

    public ushort StackSize
    {
        get { return Item.StackSize; }
    }

    public void ChangeCount(short c)
    {
        // Adds a signed change to the count; for example, a count of 5 with c = -2 becomes 3.
        Count = (ushort)(Count + c);
    }

    public void SetCount(ushort c)
    {
        Count = c;
    }

    public void Fill()
    {
        if (Item == null)
            return;

        Count = Item.StackSize;
    }

    public virtual void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, Count);
        CUtils.WriteToStream(ms, m_item.GetType().ToString());
        m_item.Serialize(ms);
    }

    public IProtocolToken asProtocolToken()
    {
        return new EquipmentNewItemToken { CountedItem = this };
    }
}
