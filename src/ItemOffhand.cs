/*
 * Equipment fixed to the OffHand slot with no equipment class. It adds an offhand type, which both
 * encodings append after the ItemEquipment data.
 */
using System;
using System.IO;
using UdpKit;

public class ItemOffhand : ItemEquipment {

    public EOffhandType OffhandType;

    /// <summary>
    /// Defaults to zero upgrade stages.
    /// </summary>
    public ItemOffhand(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxdurability, EItemRarity rarity, EOffhandType offhandType) : this(id, buyprice, sellprice, level, 0, maxdurability, rarity, offhandType) {
    }

    public ItemOffhand(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxstages, ushort maxdurability, EItemRarity rarity, EOffhandType offhandType) : base(id, buyprice, sellprice, level, maxstages, maxdurability, rarity, EEquipmentSlot.OffHand, EEquipmentClass.None) {
        OffhandType = offhandType;
    }

    /// <summary>
    /// The base constructors consume all equipment fields first, so the version byte read here is
    /// the one Serialize writes after them.
    /// </summary>
    public ItemOffhand(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
            OffhandType = (EOffhandType)CUtils.ReadFromStreamInt(ms);
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemOffhand(UdpPacket packet) : base(packet) { }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);

        CUtils.WriteToStream(ms, (byte)0); //VERSION
        CUtils.WriteToStream(ms, (int)OffhandType);
    }

    /// <summary>
    /// Called from the base UdpPacket constructor, so the type must be read last, matching Write.
    /// </summary>
    public override void Read(UdpPacket packet) {
        base.Read(packet);

        OffhandType = (EOffhandType)packet.ReadInt();
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);

        packet.WriteInt((int)OffhandType);
    }
}
