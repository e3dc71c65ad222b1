/*
 * Carries a localizable message: a language key plus an ordered list of arguments. Each argument
 * is either literal text or a key to look up in one of several language tables. addValue appends
 * to three parallel lists that share one index per argument. getText resolves every argument, then
 * formats the interface text for LngKey with them. Read and Write move the key, a one-byte count,
 * and each argument's text, key flag and key type.
 */
using System;
using System.Collections.Generic;
using UdpKit;
using Bolt;

public class LngTextToken : IProtocolToken
{
    public LngTextToken()
    {
        Texts = new List<string>();
        IsKey = new List<bool>();
        KeyType = new List<EKeyType>();
    }
    public LngTextToken(string key) : this()
    {
        LngKey = key;
    }

    /// <summary>
    /// Converts the value with ToString and returns this, so calls can be chained.
    /// </summary>
    public LngTextToken addValue(object value)
    {
        return addValue(value.ToString());
    }
    /// <summary>
    /// Literal arguments still get a default KeyType entry, so the three lists stay the same length
    /// and share indices.
    /// </summary>
    public LngTextToken addValue(string value)
    {
        Texts.Add(value);
        IsKey.Add(false);
        KeyType.Add(default(EKeyType));
        return this;
    }
    public LngTextToken addValue(object value, EKeyType keyType)
    {
        return addValue(value.ToString(), keyType);
    }
    public LngTextToken addValue(string value, EKeyType keyType)
    {
        Texts.Add(value);
        IsKey.Add(true);
        KeyType.Add(keyType);
        return this;
    }

    public enum EKeyType
    {
        Interface = 1,
        NPC = 2,
        NPCName = 3,
        Item = 4,
        Skills = 5,
    }

    public string getText()
    {
        string[] texts = new string[Texts.Count];

        for (int i = 0; i < texts.Length; i++)
            texts[i] = getText(i);

        return CUtils.Format(UIManager.GetLngInterface(LngKey), texts);
    }

    /// <summary>
    /// Literal entries are returned unchanged, and key entries go to the lookup that matches their
    /// type. Any other type, such as an undefined value 7 received over the network, yields a
    /// marker like [7:text].
    /// </summary>
    private string getText(int id)
    {
        if (!IsKey[id])
            return Texts[id];

        switch (KeyType[id])
        {
            case EKeyType.Interface:
                return UIManager.GetLngInterface(Texts[id]);
            case EKeyType.NPC:
                return UIManager.GetLngNPC(Texts[id]);
            case EKeyType.NPCName:
                return UIManager.GetLngNPCName(Texts[id]);
            case EKeyType.Item:
                return UIManager.GetLngItem(Texts[id]);
            case EKeyType.Skills:
                return UIManager.GetLngSkills(Texts[id]);
            default:
                return "[" + KeyType[id].ToString() + ":" + Texts[id] + "]";
        }
    }

    public void Read(UdpPacket packet)
    {
        LngKey = packet.ReadString();
        int c = packet.ReadByte();
        Texts = new List<string>(c);
        IsKey = new List<bool>(c);
        for (int i = 0; i < c; i++)
        {
            Texts.Add(packet.ReadString());
            IsKey.Add(packet.ReadBool());
            KeyType.Add((EKeyType)packet.ReadByte());
        }
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(LngKey);
        // The count is sent as one byte, matching the single ReadByte in Read.
        packet.WriteByte((byte)Texts.Count);
        for (int i = 0; i < Texts.Count; i++)
        {
            packet.WriteString(Texts[i]);
            packet.WriteBool(IsKey[i]);
            packet.WriteByte((byte)KeyType[i]);
        }
    }

    public string LngKey;
    public List<string> Texts;
    public List<bool> IsKey;
    public List<EKeyType> KeyType;
}
