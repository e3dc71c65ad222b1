// Stand-in for UdpKit (Photon Bolt's transport): packets that read back what was written, endpoints, stream channels; also ExitGames' Hashtable and the BoltInternal namespace.
using System;
using System.Buffers.Binary;
using System.Text;

namespace UdpKit
{
    // Byte-exact buffer; Position, Size and CanRead count bits as UdpKit does.
    public class UdpPacket
    {
        byte[] buf = new byte[64];
        int size, pos;
        /// <summary>
        /// Whole bytes only in this stub: a bit position that is not a multiple of 8 is rounded
        /// down when set. UdpKit keeps a bit position, and its WriteBool takes one bit, not a whole
        /// byte as here.
        /// </summary>
        public int Position { get => pos * 8; set => pos = value / 8; }
        public int Size => size * 8;
        public bool CanRead(int bits) => pos * 8 + bits <= size * 8;

        Span<byte> Put(int n)
        {
            if (size + n > buf.Length) Array.Resize(ref buf, Math.Max(buf.Length * 2, size + n));
            size += n;
            return buf.AsSpan(size - n, n);
        }
        ReadOnlySpan<byte> Take(int n)
        {
            if (pos + n > size) throw new IndexOutOfRangeException("UdpPacket: read past the end");
            pos += n;
            return buf.AsSpan(pos - n, n);
        }

        public void WriteByte(byte v) => Put(1)[0] = v;
        public byte ReadByte() => Take(1)[0];
        public void WriteBool(bool v) => WriteByte(v ? (byte)1 : (byte)0);
        public bool ReadBool() => ReadByte() != 0;
        public void WriteUShort(ushort v) => BinaryPrimitives.WriteUInt16LittleEndian(Put(2), v);
        public ushort ReadUShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
        public void WriteInt(int v) => BinaryPrimitives.WriteInt32LittleEndian(Put(4), v);
        public int ReadInt() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public void WriteUInt(uint v) => BinaryPrimitives.WriteUInt32LittleEndian(Put(4), v);
        public uint ReadUInt() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
        public void WriteULong(ulong v) => BinaryPrimitives.WriteUInt64LittleEndian(Put(8), v);
        public ulong ReadULong() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
        public void WriteFloat(float v) => WriteInt(BitConverter.SingleToInt32Bits(v));
        public float ReadFloat() => BitConverter.Int32BitsToSingle(ReadInt());
        public void WriteString(string v)
        {
            if (v == null) { WriteInt(-1); return; }
            byte[] b = Encoding.UTF8.GetBytes(v);
            WriteInt(b.Length);
            b.CopyTo(Put(b.Length));
        }
        public string ReadString()
        {
            int n = ReadInt();
            return n < 0 ? null : Encoding.UTF8.GetString(Take(n));
        }
    }

    public struct UdpIPv4Address
    {
        public uint Packed;
        public static readonly UdpIPv4Address Any = new UdpIPv4Address();
        public UdpIPv4Address(uint packed) { Packed = packed; }
        public override string ToString() => $"{Packed >> 24 & 255}.{Packed >> 16 & 255}.{Packed >> 8 & 255}.{Packed & 255}";
    }

    public struct UdpEndPoint
    {
        public UdpIPv4Address Address;
        public ushort Port;
        public UdpEndPoint(UdpIPv4Address address, ushort port) { Address = address; Port = port; }

        public static UdpEndPoint Parse(string endpoint)
        {
            string[] parts = endpoint.Split(':');
            uint packed = 0;
            foreach (string b in parts[0].Split('.')) packed = packed << 8 | byte.Parse(b);
            return new UdpEndPoint(new UdpIPv4Address(packed), parts.Length > 1 ? ushort.Parse(parts[1]) : (ushort)0);
        }
        public override string ToString() => Address + ":" + Port;
    }

    public enum UdpChannelMode { Reliable }

    public struct UdpChannelName
    {
        public int Id;
        public string Name;
        public UdpChannelName(int id, string name) { Id = id; Name = name; }
        public bool Equals(UdpChannelName other) => Id == other.Id;
        public override string ToString() => "[UdpChannelName:" + Name + "]";
    }

    public class UdpStreamData
    {
        public UdpChannelName Channel;
        public byte[] Data;
    }

    // Base of the transport platforms passed to BoltLauncher.SetUdpPlatform (Steam's is in the Steamworks stand-in).
    public abstract class UdpPlatform { }
}

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Reading a missing key throws KeyNotFoundException here, because the Dictionary indexer is
    /// used as it is. Photon's Hashtable returns null for a missing key.
    /// </summary>
    public class Hashtable : System.Collections.Generic.Dictionary<object, object> { }
}

namespace BoltInternal
{
    internal class Namespace { }
}
