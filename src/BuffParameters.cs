/*
 * Defines a Bolt token that carries one int, one float and one string, and a holder of ordered
 * parameter lists that buffs read in sequence: level-dependent floats, bools and strings. Values
 * are appended with chained add calls. They are read back through per-list cursors, which reset()
 * rewinds. setValues turns the floats into level-adjusted values. The holder and its floats both
 * write version byte 0 and reject any other version when read. Empty lists and zero fields are
 * left out of the stream and marked absent by presence flags.
 */
using Bolt;
using System;
using System.Collections.Generic;
using System.IO;
using UdpKit;

/// <summary>
/// Read must consume the fields in the same int, float, string order that Write emits them, or the
/// packet is misparsed.
/// </summary>
public class BuffDataToken : IProtocolToken {
    public int intData;
    public float floatData;
    public string stringData;

    public BuffDataToken() { }

    public BuffDataToken(int intval, float floatval, string stringval) {
        intData = intval;
        floatData = floatval;
        stringData = stringval;
    }

    public void Read(UdpPacket packet) {
        intData = packet.ReadInt();
        floatData = packet.ReadFloat();
        stringData = packet.ReadString();
    }

    public void Write(UdpPacket packet) {
        packet.WriteInt(intData);
        packet.WriteFloat(floatData);
        packet.WriteString(stringData);
    }
}

/// <summary>
/// The three lists are independent, and each has its own read cursor; a list stays null until its
/// first add, or until it is read from a stream with its flag set.
/// </summary>
public class SerializableDataHolder : ISerializable {
    public List<DependentFloat> m_listDFloats;
    public List<bool> m_listBools;
    public List<string> m_listStrings;

    /// <summary>
    /// getNext* advances these cursors and reset() sets all three to zero, so a second pass over
    /// the same holder needs a reset first.
    /// </summary>
    private int dfid = 0;
    private int bid = 0;
    private int sid = 0;

    /// <summary>
    /// A base value plus a per-level increment; FinalValue holds only the base until calc is
    /// called.
    /// </summary>
    public class DependentFloat : ISerializable {
        private float m_Value;
        private float m_LevelFactor;

        public DependentFloat(float value, float levelFactor) {
            m_Value = value;
            m_LevelFactor = levelFactor;
            FinalValue = m_Value;
        }

        /// <summary>
        /// Each field comes after a presence bool, and an absent field stays 0, which matches
        /// Serialize skipping zero fields.
        /// </summary>
        public DependentFloat(MemoryStream ms) {
            byte version = CUtils.ReadFromStreamByte(ms);

            if(version == 0) {
                bool val1 = CUtils.ReadFromStreamBool(ms);
                if(val1) { m_Value = CUtils.ReadFromStreamFloat(ms); }

                bool val2 = CUtils.ReadFromStreamBool(ms);
                if(val2) { m_LevelFactor = CUtils.ReadFromStreamFloat(ms); }

                FinalValue = m_Value;
            } else {
                throw new Exception("Illegal version");
            }
        }

        public float FinalValue { get; private set; }

        /// <summary>
        /// Linear in level: base 10, factor 2 and level 5 give FinalValue 10 + 5 * 2 = 20.
        /// </summary>
        public void calc(int level) {
            FinalValue = m_Value + (level * m_LevelFactor);
        }

        public void Serialize(MemoryStream ms) {
            CUtils.WriteToStream(ms, (byte)0); // version

            // A zero field writes only its false flag, so value 0 with factor 1.5 emits the
            // version byte, false, true and then the float.
            bool val1 = m_Value != 0;
            CUtils.WriteToStream(ms, val1);
            if(val1) { CUtils.WriteToStream(ms, m_Value); }

            bool val2 = m_LevelFactor != 0;
            CUtils.WriteToStream(ms, val2);
            if(val2) { CUtils.WriteToStream(ms, m_LevelFactor); }
        }
    }

    public SerializableDataHolder(float duration) {
        addDFloat(duration);
    }

    public SerializableDataHolder(float duration, float levelFactor) {
        addDFloat(duration, levelFactor);
    }

    public SerializableDataHolder(MemoryStream ms) {
        byte version = CUtils.ReadFromStreamByte(ms);

        if(version == 0) {
            byte a = CUtils.ReadFromStreamByte(ms);
            // Bit 0 flags floats, bit 1 bools and bit 2 strings: a = 5 means floats and strings
            // but no bools.
            bool hasDF = (a % 2) == 1;
            bool hasB = ((a / 2) % 2) == 1;
            bool hasS = (((a / 2) / 2) % 2) == 1;


            if(hasDF) {
                int count = CUtils.ReadFromStreamInt(ms);
                m_listDFloats = new List<DependentFloat>();
                for(int i = 0; i < count; i++) {
                    m_listDFloats.Add(new DependentFloat(ms));
                }
            }

            if(hasB) {
                int count = CUtils.ReadFromStreamInt(ms);
                m_listBools = new List<bool>();
                for(int i = 0; i < count; i++) {
                    m_listBools.Add(CUtils.ReadFromStreamBool(ms));
                }
            }

            if(hasS) {
                int count = CUtils.ReadFromStreamInt(ms);
                m_listStrings = new List<string>();
                for(int i = 0; i < count; i++) {
                    m_listStrings.Add(CUtils.ReadFromStreamString(ms));
                }
            }
        } else {
            throw new Exception("Illegal version");
        }
    }

    /// <summary>
    /// Adds a float with no level scaling.
    /// </summary>
    public SerializableDataHolder addDFloat(float value) {
        return addDFloat(value, 0);
    }

    public SerializableDataHolder addDFloat(float value, float levelFactor) {
        if(m_listDFloats == null) { m_listDFloats = new List<DependentFloat>(); }
        m_listDFloats.Add(new DependentFloat(value, levelFactor));
        return this; // allow chained calls
    }

    public SerializableDataHolder addBool(bool value) {
        if(m_listBools == null) { m_listBools = new List<bool>(); }
        m_listBools.Add(value);
        return this; // allow chained calls
    }

    public SerializableDataHolder addStrings(string value) {
        if(m_listStrings == null) { m_listStrings = new List<string>(); }
        m_listStrings.Add(value);
        return this; // allow chained calls
    }

    public DependentFloat getNextDFloat() {
        // Returns null past the end or when there is no list; hasNextDFloat tells whether a value
        // remains.
        if(m_listDFloats == null || dfid >= m_listDFloats.Count) { return null; }
        return m_listDFloats[dfid++];
    }

    public bool hasNextDFloat() {
        if(m_listDFloats == null || dfid >= m_listDFloats.Count) { return false; }
        return true;
    }

    public bool getNextBool() {
        // Past the end this returns false, which looks the same as a stored false; hasNextBool
        // tells them apart.
        if(m_listBools == null || bid >= m_listBools.Count) { return false; }
        return m_listBools[bid++];
    }

    public bool hasNextBool() {
        if(m_listBools == null || bid >= m_listBools.Count) { return false; }
        return true;
    }

    public string getNextString() {
        if(m_listStrings == null || sid >= m_listStrings.Count) { return null; }
        return m_listStrings[sid++];
    }

    public bool hasNextString() {
        if(m_listStrings == null || sid >= m_listStrings.Count) { return false; }
        return true;
    }

    /// <summary>
    /// Recomputes FinalValue of every float for the given level and leaves the cursors untouched.
    /// </summary>
    public void setValues(int level) {
        if(m_listDFloats == null) { return; }

        foreach(DependentFloat df in m_listDFloats) {
            df.calc(level);
        }
    }

    public void reset() {
        dfid = 0;
        bid = 0;
        sid = 0;
    }

    public void Serialize(MemoryStream ms) {
        CUtils.WriteToStream(ms, (byte)0); // version

        // An empty list counts as absent, so after a round trip it comes back as null rather than
        // as an empty list.
        bool hasDF = m_listDFloats != null && m_listDFloats.Count > 0;
        bool hasB = m_listBools != null && m_listBools.Count > 0;
        bool hasS = m_listStrings != null && m_listStrings.Count > 0;

        // Packs the three flags into bits 0 to 2: floats and bools without strings give 1 + 2 = 3.
        byte a = (byte)((hasDF ? 1 : 0) + (hasB ? 2 : 0) + (hasS ? 4 : 0));
        CUtils.WriteToStream(ms, a);

        if(hasDF) {
            CUtils.WriteToStream(ms, m_listDFloats.Count);
            foreach(var v in m_listDFloats) { v.Serialize(ms); }
        }

        if(hasB) {
            CUtils.WriteToStream(ms, m_listBools.Count);
            foreach(var v in m_listBools) { CUtils.WriteToStream(ms, v); }
        }

        if(hasS) {
            CUtils.WriteToStream(ms, m_listStrings.Count);
            foreach(var v in m_listStrings) { CUtils.WriteToStream(ms, v); }
        }
    }
}
