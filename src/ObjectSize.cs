/*
 * Width and depth of an object in raster cells; the stream constructor reads the two ints in the
 * order Serialize writes them.
 */
using System.IO;

/// <summary>
/// Footprint of a placed object in object-raster cells.
/// </summary>
public class ObjectSize
{
    public int X;
    public int Y;

    public ObjectSize(int x, int y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// The behaviour's Z becomes Y.
    /// </summary>
    public ObjectSize(ObjectSizeMB mb) : this(mb.X, mb.Z)
    {
    }

    public ObjectSize(MemoryStream ms)
    {
        X = CUtils.ReadFromStreamInt(ms);
        Y = CUtils.ReadFromStreamInt(ms);
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, X);
        CUtils.WriteToStream(ms, Y);
    }
}
