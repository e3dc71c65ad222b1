/*
 * Keeps a list of teleporter records keyed by a string built from their 2D position, and saves or
 * loads that list as a stream. Serialize writes the record count, then each record as version byte
 * 0x00, ID, name and position, and the stream constructor reads them back in the same order.
 * RegionID is never stored; it is recomputed from the position on load. AddTeleporter inserts or
 * updates by key, and enumeration yields TeleporterRegister objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TeleporterRegistry : ISerializable, IEnumerable
{
    public class TeleporterRegister : ISerializable
    {
        public string ID;
        public string Name;
        public Vector2 Position;
        public int RegionID;

        public TeleporterRegister(string id, string name, Vector2 position)
        {
            this.ID = id;
            this.Name = name;
            this.Position = position;
            this.RegionID = TalDoriaWorldGen.getRegionID(this.Position);
        }

        public TeleporterRegister(MemoryStream ms)
        {
            byte version = CUtils.ReadFromStreamByte(ms);

            if (version >= 0x00)
            {
                this.ID = CUtils.ReadFromStreamString(ms);
                this.Name = CUtils.ReadFromStreamString(ms);
                this.Position = CUtils.ReadFromStreamVector2(ms);
                this.RegionID = TalDoriaWorldGen.getRegionID(this.Position);
            }
            else
            {
                throw new Exception("Illegal version");
            }
        }

        /// <summary>
        /// Cost grows with horizontal distance, with Position.y read as world z. For example, a
        /// distance of 123 gives round(12.3) = 12.
        /// </summary>
        public uint CalcCost(Vector3 position)
        {
            float dist = Mathf.Sqrt(CUtils.calcXZDistanceSquared(position, new Vector3(this.Position.x, 0, this.Position.y)));

            return (uint)Mathf.RoundToInt(dist * 0.1f);
        }

        public void DoEntityTeleport(WorldEntity we)
        {
            // Keeps the entity's current rotation and uses the region cached from Position.
            EntityManager.TeleportEntityToWorld(we, this.Position, we.RotationValue, this.RegionID);
        }

        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, (byte)0x00);
            CUtils.WriteToStream(ms, this.ID);
            CUtils.WriteToStream(ms, this.Name);
            CUtils.WriteToStream(ms, this.Position);
        }
    }

    private List<TeleporterRegister> m_teleporterList;

    public TeleporterRegistry()
    {
        this.m_teleporterList = new List<TeleporterRegister>();
    }

    /// <summary>
    /// Reads an int count, then that many records. The stream must be positioned where Serialize
    /// began writing.
    /// </summary>
    public TeleporterRegistry(MemoryStream ms)
    {
        int len = CUtils.ReadFromStreamInt(ms);

        this.m_teleporterList = new List<TeleporterRegister>(len);

        for (int i = 0; i < len; i++)
        {
            this.m_teleporterList.Add(new TeleporterRegister(ms));
        }
    }

    /// <summary>
    /// Adds a teleporter to our registry, if it does not exist already
    /// If it already exists, it will simply override the old one
    /// </summary>
    public bool AddTeleporter(Vector2 position)
    {
        // Returns true only when a new record is added. An existing record gets its name refreshed
        // from the biome's AreaNameKey, and false is returned.
        TeleporterRegister reg = this.GetTeleporter(position);

        string biomeName = TalDoriaWorldGen.getBiomeFromPosition(position).AreaNameKey;

        if (reg == null)
        {
            this.m_teleporterList.Add(new TeleporterRegister(this.getTeleporterID(position), biomeName, position));
            return true;
        }
        else
        {
            reg.Position = position;
            reg.Name = biomeName;
            return false;
        }
    }

    /// <summary>
    /// Checks for an existing teleporter
    /// </summary>
    public bool HasTeleporter(Vector2 position)
    {
        string teleporterID = this.getTeleporterID(position);

        // Linear scan comparing the position-derived ID, so the cost grows with the length of the
        // list.
        foreach (TeleporterRegister reg in this.m_teleporterList)
        {
            if (reg.ID == teleporterID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries to get a teleporter at a position
    /// </summary>
    private TeleporterRegister GetTeleporter(Vector2 position)
    {
        string teleporterID = this.getTeleporterID(position);

        foreach (TeleporterRegister reg in this.m_teleporterList)
        {
            if (reg.ID == teleporterID)
            {
                return reg;
            }
        }

        return null;
    }

    private string getTeleporterID(Vector2 position)
    {
        // Uses the default float-to-string conversion with the current culture's formatting, so
        // (10.5, 3) becomes "10.5_3". Positions that print the same share one record.
        return position.x + "_" + position.y;
    }

    public IEnumerator GetEnumerator()
    {
        return this.m_teleporterList.GetEnumerator();
    }

    public void Serialize(MemoryStream ms)
    {
        // The count comes first so the loading constructor knows how many records follow.
        CUtils.WriteToStream(ms, this.m_teleporterList.Count);

        foreach (TeleporterRegister reg in this.m_teleporterList)
        {
            reg.Serialize(ms);
        }
    }
}
