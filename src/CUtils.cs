/*
 * Gathers static helpers that the rest of the game calls directly or as Stream extensions. The
 * write and read overloads form matching pairs: each reader expects exactly the bytes its writer
 * emits, in the same order, so a record is read back by calling the readers in the order its
 * writer was called. Seeded randoms and CalcPerlin give the same result for the same inputs, while
 * the circle, invite-code and hit-number helpers use UnityEngine.Random or the live session.
 * Format and the comparison text share one cached culture taken from the localization manager,
 * which ResetCultureInfo clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: little-endian stream (de)serialization, hashing, seeded randoms, world coordinate
/// transforms and formatting. The stream helpers are also extension methods on the stream.
/// </summary>
public static class CUtils
{
    /// <summary>
    /// CreateHitNumber sends these values as an int in EventHitNumber.NumberType, so the sending
    /// and receiving peers must share this order.
    /// </summary>
    public enum EHitNumberType
    {
        Damage = 0,
        CritDamage,
        Heal,
        Burning,
        Bleeding
    }

    #region Stream writing
    public static void WriteToStream(this Stream ms, byte value) { ms.WriteByte(value); }
    public static void WriteToStream(this Stream ms, bool value) { ms.WriteByte(value ? (byte)1 : (byte)0); }
    public static void WriteToStream(this Stream ms, short value) { ms.Write(BitConverter.GetBytes(value), 0, 2); }
    public static void WriteToStream(this Stream ms, ushort value) { ms.Write(BitConverter.GetBytes(value), 0, 2); }
    public static void WriteToStream(this Stream ms, int value) { ms.Write(BitConverter.GetBytes(value), 0, 4); }
    public static void WriteToStream(this Stream ms, uint value) { ms.Write(BitConverter.GetBytes(value), 0, 4); }
    public static void WriteToStream(this Stream ms, long value) { ms.Write(BitConverter.GetBytes(value), 0, 8); }
    public static void WriteToStream(this Stream ms, ulong value) { ms.Write(BitConverter.GetBytes(value), 0, 8); }
    public static void WriteToStream(this Stream ms, float value) { ms.Write(BitConverter.GetBytes(value), 0, 4); }

    /// <summary>
    /// Length-prefixed UTF-8; null is written as length -1 and read back as null.
    /// </summary>
    public static void WriteToStream(this Stream ms, string value)
    {
        // Routing through the byte[] overload is what turns a null string into the -1 length
        // prefix.
        WriteToStream(ms, value == null ? null : Encoding.UTF8.GetBytes(value));
    }

    public static void WriteToStream(this Stream ms, byte[] value)
    {
        // A length of -1 stands for null, so an empty array (length 0) and null stay distinct when
        // read back.
        WriteToStream(ms, value == null ? -1 : value.Length);
        if (value != null) ms.Write(value, 0, value.Length);
    }

    /// <summary>
    /// Raw bytes without a length prefix.
    /// </summary>
    public static void WriteToStream(this Stream ms, byte[] value, int offset, int count) { ms.Write(value, offset, count); }

    public static void WriteToStream(this Stream ms, string[] value)
    {
        // The count comes first, so ReadFromStreamStringArray can size its array before reading
        // the elements.
        WriteToStream(ms, value.Length);
        foreach (string s in value) WriteToStream(ms, s);
    }

    public static void WriteToStream(this Stream ms, ushort[] value)
    {
        WriteToStream(ms, value.Length);
        foreach (ushort s in value) WriteToStream(ms, s);
    }

    public static void WriteToStream(this Stream ms, Vector2 value) { WriteToStream(ms, value.x); WriteToStream(ms, value.y); }
    public static void WriteToStream(this Stream ms, Vector3 value) { WriteToStream(ms, value.x); WriteToStream(ms, value.y); WriteToStream(ms, value.z); }
    public static void WriteToStream(this Stream ms, Rect value) { WriteToStream(ms, value.x); WriteToStream(ms, value.y); WriteToStream(ms, value.width); WriteToStream(ms, value.height); }
    public static void WriteToStream(this Stream ms, Index2D value) { WriteToStream(ms, value.X); WriteToStream(ms, value.Y); }
    public static void WriteToStream(this Stream ms, Uniblocks.Index value) { WriteToStream(ms, value.x); WriteToStream(ms, value.y); WriteToStream(ms, value.z); }

    public static void WriteToStream(this Stream ms, Color value, bool withAlpha)
    {
        WriteToStream(ms, value.r); WriteToStream(ms, value.g); WriteToStream(ms, value.b);
        if (withAlpha) WriteToStream(ms, value.a);
    }
    #endregion

    #region Stream reading
    /// <summary>
    /// ReadExactly throws EndOfStreamException when the stream ends early, so every reader below
    /// fails on a truncated record rather than returning partial data.
    /// </summary>
    private static byte[] take(Stream ms, int count)
    {
        byte[] b = new byte[count];
        ms.ReadExactly(b, 0, count);
        return b;
    }

    public static byte ReadFromStreamByte(this Stream ms) { return take(ms, 1)[0]; }
    public static bool ReadFromStreamBool(this Stream ms) { return take(ms, 1)[0] != 0; }
    public static short ReadFromStreamShort(this Stream ms) { return BitConverter.ToInt16(take(ms, 2), 0); }
    public static ushort ReadFromStreamUShort(this Stream ms) { return BitConverter.ToUInt16(take(ms, 2), 0); }
    public static int ReadFromStreamInt(this Stream ms) { return BitConverter.ToInt32(take(ms, 4), 0); }
    public static uint ReadFromStreamUInt(this Stream ms) { return BitConverter.ToUInt32(take(ms, 4), 0); }
    public static long ReadFromStreamLong(this Stream ms) { return BitConverter.ToInt64(take(ms, 8), 0); }
    public static ulong ReadFromStreamULong(this Stream ms) { return BitConverter.ToUInt64(take(ms, 8), 0); }
    public static float ReadFromStreamFloat(this Stream ms) { return BitConverter.ToSingle(take(ms, 4), 0); }

    public static byte[] ReadFromStreamByteArray(this Stream ms)
    {
        int len = ReadFromStreamInt(ms);
        // Any negative length gives null, which matches the -1 that the byte[] writer uses for
        // null.
        return len < 0 ? null : take(ms, len);
    }

    public static string ReadFromStreamString(this Stream ms)
    {
        byte[] b = ReadFromStreamByteArray(ms);
        return b == null ? null : Encoding.UTF8.GetString(b);
    }

    public static string[] ReadFromStreamStringArray(this Stream ms)
    {
        string[] result = new string[ReadFromStreamInt(ms)];
        for (int i = 0; i < result.Length; i++) result[i] = ReadFromStreamString(ms);
        return result;
    }

    public static ushort[] ReadFromStreamUShortArray(this Stream ms)
    {
        ushort[] result = new ushort[ReadFromStreamInt(ms)];
        for (int i = 0; i < result.Length; i++) result[i] = ReadFromStreamUShort(ms);
        return result;
    }

    /// <summary>
    /// C# evaluates arguments left to right, so the floats are read as x then y (then z, or width
    /// and height), the same order the writers use.
    /// </summary>
    public static Vector2 ReadFromStreamVector2(this Stream ms) { return new Vector2(ReadFromStreamFloat(ms), ReadFromStreamFloat(ms)); }
    public static Vector3 ReadFromStreamVector3(this Stream ms) { return new Vector3(ReadFromStreamFloat(ms), ReadFromStreamFloat(ms), ReadFromStreamFloat(ms)); }
    public static Rect ReadFromStreamRect(this Stream ms) { return new Rect(ReadFromStreamFloat(ms), ReadFromStreamFloat(ms), ReadFromStreamFloat(ms), ReadFromStreamFloat(ms)); }
    public static Index2D ReadFromStreamIndex2D(this Stream ms) { return new Index2D(ReadFromStreamInt(ms), ReadFromStreamInt(ms)); }

    /// <summary>
    /// Without alpha the colour comes back opaque.
    /// </summary>
    public static Color ReadFromStreamColor(this Stream ms, bool withAlpha)
    {
        float r = ReadFromStreamFloat(ms), g = ReadFromStreamFloat(ms), b = ReadFromStreamFloat(ms);
        // withAlpha must match the value passed to the writer, or every later read in the record
        // is shifted by four bytes.
        return new Color(r, g, b, withAlpha ? ReadFromStreamFloat(ms) : 1f);
    }

    /// <summary>
    /// Copies from the source's position to its end.
    /// </summary>
    public static void CopyStream(Stream input, Stream output, byte[] buffer)
    {
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, read);
    }

    /// <summary>
    /// Copies exactly length bytes; a shorter source throws EndOfStreamException.
    /// </summary>
    public static void CopyStream(Stream input, Stream output, byte[] buffer, long length)
    {
        while (length > 0)
        {
            // Math.Min keeps each read within both the buffer and the bytes still owed, so the
            // cast to int cannot exceed buffer.Length.
            int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
            if (read <= 0) throw new EndOfStreamException();
            output.Write(buffer, 0, read);
            length -= read;
        }
    }

    public static byte[] GetByteArrayPart(byte[] data, int start, int maxLength)
    {
        // The size is clamped to what remains after start; with 10 bytes, start 8 and maxLength 5,
        // two bytes are copied.
        byte[] part = new byte[Math.Max(0, Math.Min(maxLength, data.Length - start))];
        Array.Copy(data, start, part, 0, part.Length);
        return part;
    }
    #endregion

    #region Hashes
    public static byte[] CreateMD5(string text) { return MD5.HashData(Encoding.UTF8.GetBytes(text)); }
    public static byte[] CreateMD5FromStream(byte[] data) { return MD5.HashData(data); }

    /// <summary>
    /// Hashes the whole stream content, whatever its position.
    /// </summary>
    public static byte[] CreateMD5FromStream(MemoryStream ms) { return MD5.HashData(ms.ToArray()); }

    /// <summary>
    /// Hashes size bytes from start; the stream position is left where it was.
    /// </summary>
    public static byte[] getHashFromStream(Stream ms, long start, long size)
    {
        long pos = ms.Position;
        // Seeking here requires a seekable stream; the saved position is restored after reading,
        // so the caller's read position is unchanged.
        ms.Position = start;
        byte[] data = take(ms, (int)size);
        ms.Position = pos;
        return MD5.HashData(data);
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, so an MD5 hash gives a 32-character string.
    /// </summary>
    public static string ConvertMD5ToString(byte[] hash) { return Convert.ToHexString(hash).ToLowerInvariant(); }

    public static bool compareByteArray(byte[] a, byte[] b)
    {
        // Two nulls compare equal, and one null against an array compares unequal.
        if (a == null || b == null) return a == b;
        return a.AsSpan().SequenceEqual(b);
    }
    #endregion

    #region Randoms
    /// <summary>
    /// Same seed and values always give the same sequence.
    /// </summary>
    public static System.Random getSystemRandom(int seed, params int[] values)
    {
        int h = seed;
        // Each value is folded in as h*31+v with overflow wrapping; seed 1 with values 2 and 3
        // gives 1*31+2 = 33, then 33*31+3 = 1026.
        unchecked { foreach (int v in values) h = h * 31 + v; }
        return new System.Random(h);
    }

    public static float getRandomPoint(System.Random rnd, float center, float range)
    {
        // NextDouble lies in [0,1), so the result lies in [center-range, center+range).
        return center + (float)(rnd.NextDouble() * 2.0 - 1.0) * range;
    }

    public static void Shuffle<T>(IList<T> list, System.Random rnd)
    {
        // This is a Fisher–Yates shuffle; j ranges over 0..i inclusive, so an element may stay
        // where it is and every order is equally likely for a fair rnd.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = rnd.Next(i + 1);
            T tmp = list[i]; list[i] = list[j]; list[j] = tmp;
        }
    }

    public static Vector2 GetRandomizedCircleEdgePoint(Vector2 center, float radius)
    {
        float a = UnityEngine.Random.value * Mathf.PI * 2f;
        return new Vector2(center.x + Mathf.Cos(a) * radius, center.y + Mathf.Sin(a) * radius);
    }

    /// <summary>
    /// Uniform point inside the circle of the XZ plane around center.
    /// </summary>
    public static Vector3 GetRandomizedCirclePoint(Vector3 center, float radius)
    {
        float a = UnityEngine.Random.value * Mathf.PI * 2f;
        // Taking the square root spreads points evenly over the disc's area; a plain random radius
        // would crowd them near the centre.
        float r = radius * Mathf.Sqrt(UnityEngine.Random.value);
        return new Vector3(center.x + Mathf.Cos(a) * r, center.y, center.z + Mathf.Sin(a) * r);
    }

    public static string CreateRandomInviteCode(int length)
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        StringBuilder sb = new StringBuilder(length);
        // Range with int arguments excludes the upper bound, so every index into chars is valid.
        for (int i = 0; i < length; i++) sb.Append(chars[UnityEngine.Random.Range(0, chars.Length)]);
        return sb.ToString();
    }

    /// <summary>
    /// Seeded 2D gradient noise in 0..1; the same seed and point always give the same value.
    /// </summary>
    public static float CalcPerlin(int seed, float x, float z, float factor)
    {
        // factor scales the lattice: a smaller factor stretches each noise cell over more world
        // units.
        x *= factor; z *= factor;
        int x0 = Mathf.FloorToInt(x), z0 = Mathf.FloorToInt(z);
        float fx = x - x0, fz = z - z0;
        // u and v are the smooth fade 6t^5-15t^4+10t^3 of the cell fractions, whose slope is zero
        // at 0 and 1, so neighbouring cells join without creases.
        float u = fx * fx * fx * (fx * (fx * 6f - 15f) + 10f), v = fz * fz * fz * (fz * (fz * 6f - 15f) + 10f);
        // The four corner contributions are blended along x with u and then along z with v.
        float a = Mathf.Lerp(gradient(seed, x0, z0, fx, fz), gradient(seed, x0 + 1, z0, fx - 1f, fz), u);
        float b = Mathf.Lerp(gradient(seed, x0, z0 + 1, fx, fz - 1f), gradient(seed, x0 + 1, z0 + 1, fx - 1f, fz - 1f), u);
        return Mathf.Clamp01(0.5f + Mathf.Lerp(a, b, v) * 0.7071f);
    }

    private static float gradient(int seed, int x, int z, float dx, float dz)
    {
        // Seed and cell coordinates are mixed into h, so each lattice corner gets its own fixed
        // gradient for a given seed.
        uint h = unchecked((uint)seed * 0x9E3779B1u ^ (uint)x * 0x85EBCA77u ^ (uint)z * 0xC2B2AE3Du);
        h ^= h >> 15; h = unchecked(h * 0x2C1B3C6Du); h ^= h >> 12;
        // The low 16 bits of h select one of 65536 evenly spaced angles, and the result is the dot
        // product of that unit gradient with the offset from the corner.
        double angle = (h & 0xFFFF) * (Math.PI * 2.0 / 65536.0);
        return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dz);
    }
    #endregion

    #region Math and world coordinates
    /// <summary>
    /// Halves always round up: 2.5 gives 3 and -2.5 gives -2.
    /// </summary>
    public static int MathRound(float value) { return (int)Math.Floor(value + 0.5f); }
    public static short MathRoundToShort(float value) { return (short)Math.Floor(value + 0.5f); }
    /// <summary>
    /// x &amp; (x-1) clears the lowest set bit, so the result is zero only when a single bit is
    /// set, as in 8 &amp; 7; zero and negative values are excluded.
    /// </summary>
    public static bool IsPowerOfTwo(int x) { return x > 0 && (x & (x - 1)) == 0; }

    /// <summary>
    /// World coordinate to the region-local one (0..BiomeSideSize); regions are centred on
    /// multiples of BiomeSideSize, as TalDoriaWorldGen.TransformWorldCoordToBiomeID rounds.
    /// </summary>
    public static float TransformWorldToChunkCoord(float world)
    {
        float size = TalDoriaWorldGen.BiomeSideSize;
        // With BiomeSideSize 100, world 120 rounds to region 1, whose lower edge is 100-50 = 50,
        // so the local coordinate is 70.
        return world - (MathRoundToShort(world / size) * size - size * 0.5f);
    }

    // The object raster has two cells per 0.75 voxel.
    public static int TransformChunkCoordToRasterCoord(float chunkCoord) { return (int)(chunkCoord / 0.375f); }
    /// <summary>
    /// A raster cell is 0.375 units, so chunk coordinate 1.0 maps to cell 2 (the cast truncates),
    /// and cell 2 maps back to 0.75.
    /// </summary>
    public static float TransformRasterCoordToChunkCoord(int raster) { return raster * 0.375f; }
    public static int TransformWorldPosToRasterPosition(float world) { return TransformChunkCoordToRasterCoord(TransformWorldToChunkCoord(world)); }

    public static float calcXZDistanceSquared(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// The 2D point holds x and z.
    /// </summary>
    public static float calcXZDistanceSquared(Vector2 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.y - b.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// Projection of point on the infinite line through a and b.
    /// </summary>
    public static Vector3 GetClosestPointOnLine(Vector3 point, Vector3 a, Vector3 b)
    {
        Vector3 d = b - a;
        // The projection is not clamped to the segment, and a and b must differ, or the division
        // is by zero.
        return a + d * (Vector3.Dot(point - a, d) / Vector3.Dot(d, d));
    }

    /// <summary>
    /// Counter-clockwise by degrees, so -90 turns North (+y) to East (+x).
    /// </summary>
    public static Vector2 Rotate(Vector2 v, float degrees)
    {
        // With -90 degrees, c is 0 and s is -1, so (0,1) becomes (1,0).
        float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
        return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
    }

    // Rotation ids count clockwise quarter turns, as EDirection does (North, East, South, West).
    public static Vector2 TransformPointWithRotation(Vector2 p, int rotation)
    {
        // Each pass maps (x,y) to (y,-x), a clockwise quarter turn, so North (0,1) becomes East
        // (1,0); the double modulo turns -1 into 3, making negative ids valid.
        for (int i = 0, n = ((rotation % 4) + 4) % 4; i < n; i++) p = new Vector2(p.y, -p.x);
        return p;
    }

    public static Index2D TransformPointWithRotation(Index2D p, int rotation)
    {
        Vector2 r = TransformPointWithRotation(new Vector2(p.X, p.Y), rotation);
        // RoundToInt removes the small floating-point error from the turn before converting back
        // to integer cells.
        return new Index2D(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
    }

    /// <summary>
    /// Turns a point of a room of half size halfSize (cells 0..2*halfSize) around the room centre;
    /// the result stays in the rotated room's cells.
    /// </summary>
    public static Vector2 TransformPointWithRotation(Vector2 p, Index2D halfSize, int rotation)
    {
        // The point is moved to be relative to the room centre, turned, and moved back; for odd
        // rotations the width and height swap.
        Vector2 r = TransformPointWithRotation(new Vector2(p.x - halfSize.X, p.y - halfSize.Y), rotation);
        // With halfSize (2,1), point (0,0) and rotation 1: relative (-2,-1) turns to (-1,2), and
        // the swapped offset gives (0,4), inside the rotated room's 0..2 by 0..4 cells.
        return rotation % 2 == 0 ? new Vector2(r.x + halfSize.X, r.y + halfSize.Y) : new Vector2(r.x + halfSize.Y, r.y + halfSize.X);
    }

    public static Index2D TransformPointWithRotation(Index2D p, Index2D halfSize, int rotation)
    {
        Vector2 r = TransformPointWithRotation(new Vector2(p.X, p.Y), halfSize, rotation);
        return new Index2D(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y));
    }

    public static EDirection TransformDirectionWithRotation(EDirection dir, int rotation)
    {
        // Adding rotation steps through EDirection in its clockwise order: West plus 1 wraps to
        // North, and North with -1 gives West.
        return (EDirection)((((int)dir + rotation) % 4 + 4) % 4);
    }
    #endregion

    #region Text and colours
    private static CultureInfo s_culture;

    private static CultureInfo Culture
    {
        // The culture is looked up once and cached, so a language change takes effect only after
        // ResetCultureInfo.
        get { return s_culture ?? (s_culture = CultureInfo.GetCultureInfo(BaseManager<SGLocalizationManager>.Instance.CultureFormat)); }
    }

    /// <summary>
    /// Makes the next Format pick up the current language's culture.
    /// </summary>
    public static void ResetCultureInfo() { s_culture = null; }

    /// <summary>
    /// Numbers and dates are formatted with the current language's culture, so separators follow
    /// that language rather than the system's.
    /// </summary>
    public static string Format(string format, params object[] args) { return string.Format(Culture, format, args); }
    public static string FormatDateTime(string format, DateTime dateTime) { return dateTime.ToString(format, Culture); }

    public static string ColorizeComparison(float value)
    {
        // The format "0.#" keeps at most one decimal; 2.5 shows as "+2.5" and 3 as "+3". Negative
        // values already carry their minus sign, and zero is shown grey.
        if (value > 0) return "<color=#00ff00>+" + value.ToString("0.#", Culture) + "</color>";
        if (value < 0) return "<color=#ff0000>" + value.ToString("0.#", Culture) + "</color>";
        return "<color=#c6c3c0>" + value.ToString("0.#", Culture) + "</color>";
    }

    /// <summary>
    /// "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        // Six digits give an opaque colour; the Color32 is converted to Color with components from
        // 0 to 1.
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// Alpha is dropped and no '#' is added; HexToColor reads the result back as an opaque colour.
    /// </summary>
    public static string ColorToHex(Color32 color) { return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2"); }

    /// <summary>
    /// char.IsLetterOrDigit accepts letters and digits from any script, not only ASCII.
    /// </summary>
    public static bool isValidNameCharacter(char c) { return char.IsLetterOrDigit(c); }

    /// <summary>
    /// 3 to 20 letters or digits.
    /// </summary>
    public static bool isValidName(string name)
    {
        return name != null && name.Length >= 3 && name.Length <= 20 && name.All(isValidNameCharacter);
    }

    /// <summary>
    /// Dungeon ids are "regionX_regionY_id".
    /// </summary>
    public static bool SplitDungeonID(string dungeonID, out int worldx, out int worldy)
    {
        worldx = worldy = 0;
        string[] parts = dungeonID.Split('_');
        // "3_-2_7" gives worldx 3, worldy -2 and true; fewer than three parts gives false.
        return parts.Length > 2 && int.TryParse(parts[0], out worldx) && int.TryParse(parts[1], out worldy);
    }
    #endregion

    #region Hit numbers
    /// <summary>
    /// Shows the number to the player of the connection (null: this peer's own player) when that
    /// player hit or was hit; remote players get an EventHitNumber.
    /// </summary>
    public static void CreateHitNumber(BoltConnection connection, WorldEntity attacker, Living target, int value, EHitNumberType type)
    {
        DBCharacter character = GameVars.Session.getCharacter(connection);
        Player p = character != null ? character.MyPlayer : null;
        // Nothing is shown unless the connection's player is the attacker or the target.
        if (p == null || (attacker != p && target != p)) return;

        // A null connection means the player is on this peer, so the number is shown directly
        // instead of being sent as an event.
        if (connection == null)
        {
            ShowHitNumber(target.Position, attacker == p, value, type);
            return;
        }
        EventHitNumber evnt = EventHitNumber.Create(connection);
        evnt.Position = target.Position;
        evnt.IsAttacker = attacker == p;
        evnt.Value = value;
        evnt.NumberType = (int)type;
        evnt.Send();
    }

    public static void ShowHitNumber(Vector3 position, bool isAttacker, int value, EHitNumberType type)
    {
        GameObject go = new GameObject("HitNumber " + type + " " + value);
        go.transform.position = position;
        // The attacker's number is created with (0,1) and the target's with (0,0.5); type appears
        // only in the object's name.
        go.AddComponent<FloatingText>().setValues(new Vector2(0f, isAttacker ? 1f : 0.5f), value.ToString());
    }
    #endregion

    #region Reflection and extensions
    public static IEnumerable<Type> GetTypesWithAttribute<T>(this Assembly assembly) where T : Attribute
    {
        // Passing false for inherit means a type whose attribute is declared only on a base class
        // is not included.
        return assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(T), false).Length > 0);
    }

    /// <summary>
    /// Concrete subclasses of T in T's assembly.
    /// </summary>
    public static List<Type> FindAllDerivedTypes<T>()
    {
        // The IsAbstract check also leaves out interfaces, and types in other assemblies are never
        // found.
        return typeof(T).Assembly.GetTypes().Where(t => t != typeof(T) && !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToList();
    }

    public static string[] popFirstElement(this string[] args) { return ArgsConverter.popFirstElement(args); }

    /// <summary>
    /// Returns null when no toggle in the group is on.
    /// </summary>
    public static Toggle GetActive(this ToggleGroup group) { return group.ActiveToggles().FirstOrDefault(); }
    #endregion
}
