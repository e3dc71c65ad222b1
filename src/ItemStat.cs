/*
 * Holds one stat type with a value and a hidden flag, and reads or writes them in two formats. The
 * MemoryStream form starts with a version byte, while the UdpPacket form used as a Bolt protocol
 * token has none. Both formats store the type, value and flag in the same order, so Read and Write
 * must be changed together.
 */
using System.IO;
using UnityEngine;
using UdpKit;
using Bolt;

public class ItemStat : ISerializable, IProtocolToken
{
    public ItemStat(EStatType type, float value)
    {
        Type = type;
        Value = value;
    }

    public ItemStat(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch(version)
        {
            case (byte)0:
                {
                    Type = (EStatType)CUtils.ReadFromStreamInt(ms);
                    Value = CUtils.ReadFromStreamFloat(ms);
                    Hidden = CUtils.ReadFromStreamBool(ms);
                    break;
                }
            default:
                throw new System.Exception("Illegal version");
        }
    }

    public ItemStat(UdpPacket packet)
    {
        Read(packet);
    }

    public EStatType Type
    {
        get;
        private set;
    }

    public float Value 
    {
        get;
        private set;
    }

    public bool Hidden
    {
        get;
        private set;
    }

    /// <summary>
    /// Apart from Read, this is the only way to change a property after construction.
    /// </summary>
    public void setHidden(bool b)
    {
        Hidden = b;
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, (int)Type);
        CUtils.WriteToStream(ms, Value);
        CUtils.WriteToStream(ms, Hidden);
    }

    public void Read(UdpPacket packet)
    {
        Type = (EStatType)packet.ReadInt();
        Value = packet.ReadFloat();
        Hidden = packet.ReadBool();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt((int)Type);
        packet.WriteFloat(Value);
        packet.WriteBool(Hidden);
    }
}
