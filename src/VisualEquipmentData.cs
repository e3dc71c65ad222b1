/*
 * Carries equipment visuals over two encodings. VisualEquipmentData holds one item: an ID string
 * plus class, weapon and offhand types, each stored as one byte. The Bolt UdpPacket form (Read and
 * Write) has no version byte, while the MemoryStream form (Serialize and the stream constructor)
 * begins with version byte 0. VisualEquipmentToken maps slots to items and writes a count byte,
 * then a slot byte and the item data for each entry. Readers must consume fields in exactly the
 * order the writers emit them.
 */
using System.Collections.Generic;
using UdpKit;
using Bolt;
using System.IO;

public class VisualEquipmentData : IProtocolToken, ISerializable {

    public string ID;
    public EEquipmentClass EquipmentClass;
    public EWeaponType WeaponType;
    public EOffhandType OffhandType;

    public VisualEquipmentData(string id, EEquipmentClass equipmentClass, EWeaponType weaponType, EOffhandType offhandType) {
        ID = id;
        EquipmentClass = equipmentClass;
        WeaponType = weaponType;
        OffhandType = offhandType;
    }

    public VisualEquipmentData(UdpPacket packet) {
        // Reads fields in the same order that Write emits them.
        Read(packet);
    }

    public VisualEquipmentData(MemoryStream ms) {
        // Expects the version byte written first by Serialize, followed by the ID and three enum
        // bytes.
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version >= 0) {
            ID = CUtils.ReadFromStreamString(ms);
            EquipmentClass = (EEquipmentClass) CUtils.ReadFromStreamByte(ms);
            WeaponType = (EWeaponType) CUtils.ReadFromStreamByte(ms);
            OffhandType = (EOffhandType) CUtils.ReadFromStreamByte(ms);
        } else {
            throw new System.Exception("Illegal version");
        }
    }

    public void Read(UdpPacket packet) {
        ID = packet.ReadString();
        EquipmentClass = (EEquipmentClass)packet.ReadByte();
        WeaponType = (EWeaponType)packet.ReadByte();
        OffhandType = (EOffhandType)packet.ReadByte();
    }

    public void Write(UdpPacket packet) {
        packet.WriteString(ID);
        packet.WriteByte((byte)EquipmentClass);
        packet.WriteByte((byte)WeaponType);
        packet.WriteByte((byte)OffhandType);
    }

    public void Serialize(MemoryStream ms) {
        // Version byte 0 comes first, which the stream constructor reads before the fields.
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, ID);
        CUtils.WriteToStream(ms, (byte)EquipmentClass);
        CUtils.WriteToStream(ms, (byte)WeaponType);
        CUtils.WriteToStream(ms, (byte)OffhandType);
    }
}

public class VisualEquipmentToken : IProtocolToken, ISerializable {
    
    /// <summary>
    /// Holds one entry per slot; setData overwrites any existing entry.
    /// </summary>
    Dictionary<EEquipmentSlot, VisualEquipmentData> m_listEquipData;

    public VisualEquipmentToken() {
        m_listEquipData = new Dictionary<EEquipmentSlot, VisualEquipmentData>();
    }

    public VisualEquipmentToken(MemoryStream ms) : this() {
        byte version = CUtils.ReadFromStreamByte(ms);
        switch (version) {
            // Each nested item carries its own version byte. A repeated slot in the stream makes
            // Dictionary.Add throw ArgumentException.
            case 0: byte num = CUtils.ReadFromStreamByte(ms);
                for (int index = 0; index < num; index++) {
                    m_listEquipData.Add((EEquipmentSlot)CUtils.ReadFromStreamByte(ms), new VisualEquipmentData(ms));
                }
                break;
            default: throw new System.Exception("Illegal version");
        }
    }

    public void setData(EEquipmentSlot slot, VisualEquipmentData data) {
        m_listEquipData[slot] = data;
    }

    /// <summary>
    /// Returns null when the slot is absent, and LivingCustomization then leaves that slot empty.
    /// </summary>
    public VisualEquipmentData getEquipmentData(EEquipmentSlot slot) {
        VisualEquipmentData data;
        if (m_listEquipData.TryGetValue(slot, out data)) {
            return data;
        }
        return null;
    }

    public void Read(UdpPacket packet) {
        // Appends to the existing entries, so a slot that is already present makes Add throw.
        byte num = packet.ReadByte();
        for (int index = 0; index < num; index++) {
            m_listEquipData.Add((EEquipmentSlot)packet.ReadByte(), new VisualEquipmentData(packet));
        }
    }

    public void Write(UdpPacket packet) {
        packet.WriteByte((byte)m_listEquipData.Count);
        // Entries are written in dictionary order; readers key them by slot, so the order does not
        // matter.
        foreach (EEquipmentSlot slot in m_listEquipData.Keys) {
            packet.WriteByte((byte)slot);
            m_listEquipData[slot].Write(packet);
        }
    }

    public void Serialize(MemoryStream ms) {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, (byte)m_listEquipData.Count);
        foreach (EEquipmentSlot slot in m_listEquipData.Keys) {
            CUtils.WriteToStream(ms, (byte)slot);
            m_listEquipData[slot].Serialize(ms);
        }
    }
}
