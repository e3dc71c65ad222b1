/*
 * An item with a rarity only, zero prices and a stack size of 1. It adds just an empty versioned
 * block to the stream format and nothing to the packet format.
 */
using System;
using System.IO;
using UdpKit;

public class ItemUpgrade : ItemBase {
    public ItemUpgrade(string id, EItemRarity rarity) : base(id, 0, 0, 1, rarity) {
    }

    public ItemUpgrade(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemUpgrade(UdpPacket packet) : base(packet) { }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)0); //VERSION
    }

    public override void Read(UdpPacket packet) {
        base.Read(packet);
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);
    }
}
