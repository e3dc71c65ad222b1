/*
 * Holds a character's look and role choices (name, gender, four colors, hair ID, species, class
 * and skill tree) and moves them in two encodings. Read and Write use the Bolt UdpPacket form,
 * with colors as RGB and no version marker. Serialize and the MemoryStream constructor use a
 * stream form that starts with a version byte of 0 and, on load, passes the skill tree through
 * ClassHelper.checkSkilltree. Each pair must list the fields in the same order on both sides.
 */
using UdpKit;
using UnityEngine;
using System.IO;
using System;
using Bolt;

public class CharacterCustomizationToken : IProtocolToken, ISerializable
{
    public CharacterCustomizationToken()
    {
    }
    /// <summary>
    /// Assigns through the Name property, so the 20-character limit applies here too.
    /// </summary>
    public CharacterCustomizationToken(string name, ESpeciesGender gender, Color hair, Color skin1, Color skin2, Color eye, int hairType, EPlayerSpecies species, EPlayerClass pclass, ESkilltree skilltree)
    {
        Name = name;
        MyGender = gender;
        HairColor = hair;
        Skin1Color = skin1;
        Skin2Color = skin2;
        EyeColor = eye;
        HairID = hairType;
        MySpecies = species;
        MyClass = pclass;
        MySkilltree = skilltree;
    }
    /// <summary>
    /// Fills the token straight from a packet, as RequestLoginToken does when the customization is
    /// embedded in its data.
    /// </summary>
    public CharacterCustomizationToken(UdpPacket packet)
    {
        Read(packet);
    }

    /// <summary>
    /// Copies field by field. Color is a struct, so the copy gets its own color values, while Name
    /// refers to the same string.
    /// </summary>
    public CharacterCustomizationToken(CharacterCustomizationToken other)
    {
        Name = other.Name;
        MyGender = other.MyGender;
        HairColor = other.HairColor;
        Skin1Color = other.Skin1Color;
        Skin2Color = other.Skin2Color;
        EyeColor = other.EyeColor;
        HairID = other.HairID;
        MySpecies = other.MySpecies;
        MyClass = other.MyClass;
        MySkilltree = other.MySkilltree;
    }

    /// <summary>
    /// Only version 0 is accepted; any other leading byte throws before any field is read. The
    /// skill tree is checked against MyClass, so MyClass has to be read before it.
    /// </summary>
    public CharacterCustomizationToken(MemoryStream ms)
    {
        byte v = CUtils.ReadFromStreamByte(ms);
        if (v == 0)
        {
            Name = CUtils.ReadFromStreamString(ms);
            MyGender = (ESpeciesGender)CUtils.ReadFromStreamInt(ms);
            HairColor = CUtils.ReadFromStreamColor(ms, false);
            Skin1Color = CUtils.ReadFromStreamColor(ms, false);
            Skin2Color = CUtils.ReadFromStreamColor(ms, false);
            EyeColor = CUtils.ReadFromStreamColor(ms, false);
            HairID = CUtils.ReadFromStreamInt(ms);
            MySpecies = (EPlayerSpecies)CUtils.ReadFromStreamInt(ms);
            MyClass = (EPlayerClass)CUtils.ReadFromStreamInt(ms);
            MySkilltree = ClassHelper.checkSkilltree(MyClass, (ESkilltree)CUtils.ReadFromStreamInt(ms));
        }
        else
            throw new System.Exception("Illegal version");
    }

    public void Read(UdpPacket packet)
    {
        Name = packet.ReadString();
        MyGender = (ESpeciesGender)packet.ReadInt();
        HairColor = BoltUtils.ReadColorRGB(packet);
        Skin1Color = BoltUtils.ReadColorRGB(packet);
        Skin2Color = BoltUtils.ReadColorRGB(packet);
        EyeColor = BoltUtils.ReadColorRGB(packet);
        HairID = packet.ReadInt();
        MySpecies = (EPlayerSpecies)packet.ReadInt();
        MyClass = (EPlayerClass)packet.ReadInt();
        MySkilltree = (ESkilltree)packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(Name);
        packet.WriteInt((int)MyGender);
        BoltUtils.WriteColorRGB(packet, HairColor);
        BoltUtils.WriteColorRGB(packet, Skin1Color);
        BoltUtils.WriteColorRGB(packet, Skin2Color);
        BoltUtils.WriteColorRGB(packet, EyeColor);
        packet.WriteInt(HairID);
        packet.WriteInt((int)MySpecies);
        packet.WriteInt((int)MyClass);
        packet.WriteInt((int)MySkilltree);
    }

    /// <summary>
    /// Backing field; stays null until Name is assigned.
    /// </summary>
    string m_Name;
    public string Name
    {
        // An unset name reads as string.Empty, so Write and Serialize get string.Empty rather than
        // null.
        get { return string.IsNullOrEmpty(m_Name) ? string.Empty : m_Name; }
        set
        {
            m_Name = value;
            // Cuts longer names down, e.g. a 25-character name keeps only its first 20 characters.
            if (m_Name.Length > 20)
                m_Name = m_Name.Substring(0, 20);
        }
    }

    public ESpeciesGender MyGender;
    public Color HairColor;
    public Color Skin1Color;
    public Color Skin2Color;
    public Color EyeColor;
    public int HairID;
    public EPlayerSpecies MySpecies;
    public EPlayerClass MyClass;
    public ESkilltree MySkilltree;

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0); //version
        CUtils.WriteToStream(ms, Name);
        CUtils.WriteToStream(ms, (int)MyGender);
        CUtils.WriteToStream(ms, HairColor, false);
        CUtils.WriteToStream(ms, Skin1Color, false);
        CUtils.WriteToStream(ms, Skin2Color, false);
        CUtils.WriteToStream(ms, EyeColor, false);
        CUtils.WriteToStream(ms, HairID);
        CUtils.WriteToStream(ms, (int)MySpecies);
        CUtils.WriteToStream(ms, (int)MyClass);
        CUtils.WriteToStream(ms, (int)MySkilltree);
    }
}
