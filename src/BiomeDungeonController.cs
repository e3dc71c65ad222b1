using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/// <summary>
/// Holds the dungeon themes for one biome and picks one of them at random, weighted by chance.
/// </summary>
public class BiomeDungeonController : ISerializable
{
    private List<DungeonDefinition> m_myDungeonList;
    /// <summary>
    /// Running sum of all chances; it is never serialized and is rebuilt from the entries when a
    /// controller is read back from a stream.
    /// </summary>
    private int MaxChance;

    public BiomeDungeonController()
    {
        m_myDungeonList = new System.Collections.Generic.List<DungeonDefinition>();
    }

    public BiomeDungeonController(System.IO.MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        // Only version 0 of the list format is accepted; each entry carries its own version.
        if (version == (byte)0)
        {
            int count = CUtils.ReadFromStreamInt(ms);
            m_myDungeonList = new System.Collections.Generic.List<DungeonDefinition>(count);
            for (int i = 0; i < count; i++)
            {
                DungeonDefinition dungeon = new DungeonDefinition(ms);
                // An entry whose generator type no longer resolves is read past and dropped.
                if (dungeon.GeneratorType == null)
                    continue;
                MaxChance += dungeon.Chance;
                m_myDungeonList.Add(dungeon);
            }
        }
        else
            throw new Exception("Illegal version");
    }

    public int Count { get { return m_myDungeonList.Count; } }

    private class DungeonDefinition : ISerializable
    {
        public Type GeneratorType;
        public string DungeonNameKey;
        public string[] Rooms;
        public int Chance;

        public DungeonDefinition(Type generatorType, string dungeonNameKey, string[] rooms, int chance)
        {
            GeneratorType = generatorType;
            DungeonNameKey = dungeonNameKey;
            Rooms = rooms;
            Chance = chance;
        }

        public DungeonDefinition(MemoryStream ms)
        {
            byte version = CUtils.ReadFromStreamByte(ms);
            // A byte is never negative, so any entry version is accepted here.
            if (version >= 0)
            {
                // Type.GetType returns null for an unknown name; null is let through (the list
                // drops that entry), while abstract or non-generator types are rejected.
                GeneratorType = Type.GetType(CUtils.ReadFromStreamString(ms));
                if (GeneratorType != null && (GeneratorType.IsAbstract || !typeof(DungeonGeneratorBase).IsAssignableFrom(GeneratorType)))
                    throw new Exception("Illegal generator type");
                DungeonNameKey = CUtils.ReadFromStreamString(ms);
                Rooms = CUtils.ReadFromStreamStringArray(ms);
                // Version 0 entries stored mob spawn groups. They must still be read so the stream
                // lines up with the fields that follow.
                if (version == 0)
                {
                    int count = CUtils.ReadFromStreamInt(ms);
                    for (int i = 0; i < count; i++)
                    {
                        // No longer used
                        MobSpawnGroup group = new MobSpawnGroup(ms);
                    }
                }
                Chance = CUtils.ReadFromStreamInt(ms);
            }
            else
                throw new Exception("Illegal version");
        }

        public void Serialize(MemoryStream ms)
        {
            // Written as version 1, which has no mob group block.
            CUtils.WriteToStream(ms, (byte)1);
            CUtils.WriteToStream(ms, GeneratorType.ToString());
            CUtils.WriteToStream(ms, DungeonNameKey);
            CUtils.WriteToStream(ms, Rooms);
            CUtils.WriteToStream(ms, Chance);
        }
    }

    /// <summary>
    /// Chance is a relative weight. Entries with 0 can never be picked, and a negative value makes
    /// the total inconsistent.
    /// </summary>
    public void addDungeon(Type generatorType, string dungeonNameKey, string[] rooms, int chance)
    {
        MaxChance += chance;
        m_myDungeonList.Add(new DungeonDefinition(generatorType, dungeonNameKey, rooms, chance));
    }

    /// <summary>
    /// Returns null when the list is empty, and also when MaxChance is 0, because rnd.Next(0)
    /// returns 0 and no subtraction then goes below zero.
    /// </summary>
    public DungeonGeneratorBase calcDungeonGenerator(System.Random rnd)
    {
        if (m_myDungeonList.Count == 0)
            return null;

        // Weighted pick. For example, with chances 3 and 1, rolls 0 to 2 choose the first entry
        // and roll 3 chooses the second.
        int x = rnd.Next(MaxChance);
        for (int i = 0; i < m_myDungeonList.Count; i++)
        {
            x -= m_myDungeonList[i].Chance;
            if (x < 0)
                return (DungeonGeneratorBase)Activator.CreateInstance(m_myDungeonList[i].GeneratorType, new object[] { m_myDungeonList[i].DungeonNameKey, m_myDungeonList[i].Rooms });
        }
        return null;
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_myDungeonList.Count);
        foreach (DungeonDefinition dungeon in m_myDungeonList)
            dungeon.Serialize(ms);
    }
}
