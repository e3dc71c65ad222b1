/*
 * Sends one stack of an item as a ushort count, then the item's runtime type name, then the item's
 * own data. Read resolves that name, accepts only concrete ItemBase subtypes and throws otherwise.
 * It then builds the item through a constructor that takes the packet, which reads the data that
 * Item.Write produced.
 */
using UdpKit;
using Bolt;

using System;

public class EquipmentNewItemToken : IProtocolToken
{
    public EquipmentNewItemToken()
    {
    }

    public void Read(UdpPacket packet)
    {
        ushort cnt = packet.ReadUShort();
        string typestr = packet.ReadString();
        Type type = Type.GetType(typestr);
        if (type == null || type.IsAbstract || !typeof(ItemBase).IsAssignableFrom(type))
            throw new System.Exception("Illegal item type");
        ItemBase item = (ItemBase)Activator.CreateInstance(type, packet);
        CountedItem = new CountedItem(item, cnt);
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteUShort(CountedItem.Count);
        packet.WriteString(CountedItem.Item.GetType().ToString());
        CountedItem.Item.Write(packet);
    }

    public CountedItem CountedItem;
}
