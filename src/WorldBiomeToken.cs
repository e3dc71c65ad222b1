/*
 * Describes a world biome by type name, 2D coordinate and level, written and read as a string, X,
 * Y and a ushort, in that order. createBiome resolves the type name to a concrete WorldBiomeBase
 * subtype and constructs it with this token as its argument.
 */
using UdpKit;

using System;

public class WorldBiomeToken : Bolt.IProtocolToken
{
    public WorldBiomeToken()
    {
    }

    public void Read(UdpPacket packet)
    {
        BiomeType = packet.ReadString();
        // C# evaluates arguments left to right, so the first ReadInt becomes X and the second
        // becomes Y, matching Write.
        BiomeCoord = new Index2D(packet.ReadInt(), packet.ReadInt());
        Level = packet.ReadUShort();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(BiomeType);
        packet.WriteInt(BiomeCoord.X);
        packet.WriteInt(BiomeCoord.Y);
        packet.WriteUShort(Level);
    }

    public WorldBiomeBase createBiome()
    {
        Type t = Type.GetType(BiomeType);
        // Any name that does not resolve to a concrete WorldBiomeBase subtype throws before an
        // instance is created.
        if (t == null || t.IsAbstract || !typeof(WorldBiomeBase).IsAssignableFrom(t))
            throw new System.Exception("Illegal biome type");
        return (WorldBiomeBase)Activator.CreateInstance(t, this);
    }

    public string BiomeType;
    public Index2D BiomeCoord;
    public ushort Level;
}
