using UdpKit;
using Bolt;
using Uniblocks;

/// <summary>
/// Is used to transmit a list of chunk-indices.
/// </summary>
public class ChunkListToken : IProtocolToken
{
    public ChunkListToken()
    {
    }

    public void Read(UdpPacket packet)
    {
        int count = packet.ReadInt();
        // each index takes three 32-bit ints
        if (count < 0 || count > int.MaxValue / 96 || !packet.CanRead(count * 96))
            count = 0;
        ChunkList = new Index[count];
        for (int i = 0; i < count; i++)
        {
            int x = packet.ReadInt();
            int y = packet.ReadInt();
            int z = packet.ReadInt();
            ChunkList[i] = new Index(x, y, z);
        }
    }

    public void Write(UdpPacket packet)
    {
        // A null list is sent as length 0.
        if (ChunkList == null)
            ChunkList = new Index[0];

        packet.WriteInt(ChunkList.Length);
        for (int i = 0; i < ChunkList.Length; i++)
        {
            packet.WriteInt(ChunkList[i].x);
            packet.WriteInt(ChunkList[i].y);
            packet.WriteInt(ChunkList[i].z);
        }
    }

    /// <summary>
    /// Contains the list of chunk-indices to transmit.
    /// </summary>
    public Uniblocks.Index[] ChunkList;
}
