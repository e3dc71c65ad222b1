/*
 * A money pickup whose amount is stored in the base buy price, with no sell price and a stack size
 * of 1. It is collected automatically and adds only an empty versioned block to the stream format.
 */
using System;
using System.IO;
using UdpKit;

public class ItemMoney : ItemBase, IUseableItem {
    public ItemMoney(string id, uint amount) : base(id, amount, 0, 1, EItemRarity.Common) {
    }

    public ItemMoney(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemMoney(UdpPacket packet) : base(packet) { }

    public override bool AutoCollect {
        get { return true; }
    }

    public uint Amount {
        get { return BuyPrice; }
    }

    /// <summary>
    /// True so the amount is written into the stream instead of being replaced by a database price
    /// on load.
    /// </summary>
    public override bool OverrideDefaultPrice {
        get {
            return true;
        }
    }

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
