/*
 * Holds a set of prefab byte IDs and picks one uniformly with a supplied Random. The set
 * serializes as version, count and then the bytes.
 */
using System;
using System.IO;
using UnityEngine;


public class BiomePrefabGroup : ISerializable
{
    public byte[] PrefabIDs;

    public BiomePrefabGroup(params byte[] ids)
    {
        // Because of params, a caller that passes an existing array shares it rather than a copy.
        PrefabIDs = ids;
    }

    public BiomePrefabGroup(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == (byte)0)
        {
            int count = CUtils.ReadFromStreamInt(ms);
            PrefabIDs = new byte[count];
            for (int i = 0; i < count; i++)
            {
                PrefabIDs[i] = CUtils.ReadFromStreamByte(ms);
            }
        }
        else
        {
            throw new Exception("Illegal version");
        }
    }

    public byte getNext(System.Random rnd)
    {
        // An empty group throws here, because Next(0) returns 0 and index 0 is out of range. A
        // duplicate ID raises that ID's odds.
        return PrefabIDs[rnd.Next(PrefabIDs.Length)];
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, PrefabIDs.Length);
        foreach (byte b in PrefabIDs)
        {
            CUtils.WriteToStream(ms, b);
        }
    }
}
