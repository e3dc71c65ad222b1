/*
 * Holds one spawn group as a chance and four name lists, one per mob stage. The Add methods append
 * higher-stage names and return the same object for chaining. AddMobsToQueues turns the group into
 * two parallel queues of names and stages, and Serialize and the stream constructor round-trip all
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;


public class MobSpawnGroup : ISerializable
{
    public float Chance;

    public List<string> MobNames;
    public List<string> MobVeteranNames;
    public List<string> MobEliteNames;
    public List<string> MobLegendaryNames;

    /// <summary>
    /// The chance defaults to 1.
    /// </summary>
    public MobSpawnGroup(params string[] mobnames)
        :this(1, mobnames)
    {     
    }

    public MobSpawnGroup(float chance, params string[] mobnames)
    {
        Chance = chance;
        // The params array becomes a new list; the other stage lists start empty.
        MobNames = mobnames.ToList();
        MobVeteranNames = new List<string>();
        MobEliteNames = new List<string>();
        MobLegendaryNames = new List<string>();
    }

    public MobSpawnGroup(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);
        // Only version 0 is read, and the field order must match Serialize: chance, then count and
        // names for the normal, veteran, elite and legendary lists.
        if (version == 0)
        {
            Chance = CUtils.ReadFromStreamFloat(ms);

            int nb = CUtils.ReadFromStreamInt(ms);
            MobNames = new List<string>(nb);
            for (int i = 0; i < nb; i++)
                MobNames.Add(CUtils.ReadFromStreamString(ms));

            nb = CUtils.ReadFromStreamInt(ms);
            MobVeteranNames = new List<string>(nb);
            for (int i = 0; i < nb; i++)
                MobVeteranNames.Add(CUtils.ReadFromStreamString(ms));

            nb = CUtils.ReadFromStreamInt(ms);
            MobEliteNames = new List<string>(nb);
            for (int i = 0; i < nb; i++)
                MobEliteNames.Add(CUtils.ReadFromStreamString(ms));

            nb = CUtils.ReadFromStreamInt(ms);
            MobLegendaryNames = new List<string>(nb);
            for (int i = 0; i < nb; i++)
                MobLegendaryNames.Add(CUtils.ReadFromStreamString(ms));
        }
        else
            throw new Exception("Illegal version");
    }

    /// <summary>
    /// Returns this so calls chain, e.g. new MobSpawnGroup("a", "b").AddElite("c").
    /// </summary>
    public MobSpawnGroup AddVeteran(string name)
    {
        MobVeteranNames.Add(name);
        return this;
    }

    public MobSpawnGroup AddElite(string name)
    {
        MobEliteNames.Add(name);
        return this;
    }

    public MobSpawnGroup AddLegendary(string name)
    {
        MobLegendaryNames.Add(name);
        return this;
    }

    public void AddMobsToQueues(Queue<string> Names, Queue<EMobStage> Stages)
    {
        // Enqueues the strongest stage first (legendary, elite, veteran, normal) and always adds
        // to both queues together, so entries line up by position. For the chain above, names come
        // out c, a, b with stages Elite, Normal, Normal.
        foreach (string str in MobLegendaryNames)
        {
            Names.Enqueue(str);
            Stages.Enqueue(EMobStage.Legendary);
        }
        foreach (string str in MobEliteNames)
        {
            Names.Enqueue(str);
            Stages.Enqueue(EMobStage.Elite);
        }
        foreach (string str in MobVeteranNames)
        {
            Names.Enqueue(str);
            Stages.Enqueue(EMobStage.Veteran);
        }
        foreach (string str in MobNames)
        {
            Names.Enqueue(str);
            Stages.Enqueue(EMobStage.Normal);
        }
    }

    public void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0); //version
        CUtils.WriteToStream(ms, Chance);
        // Each list is written as its count followed by its strings.
        CUtils.WriteToStream(ms, MobNames.Count);
        foreach (string str in MobNames)
            CUtils.WriteToStream(ms, str);
        CUtils.WriteToStream(ms, MobVeteranNames.Count);
        foreach (string str in MobVeteranNames)
            CUtils.WriteToStream(ms, str);
        CUtils.WriteToStream(ms, MobEliteNames.Count);
        foreach (string str in MobEliteNames)
            CUtils.WriteToStream(ms, str);
        CUtils.WriteToStream(ms, MobLegendaryNames.Count);
        foreach (string str in MobLegendaryNames)
            CUtils.WriteToStream(ms, str);
    }
}
