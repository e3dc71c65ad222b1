using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The local list of characters (one save file) and each world's own copy of a character, kept
/// in the world folder under the character's online ID.
/// </summary>
[Manager("Character Database")]
public class CharacterDatabase : BaseManager<CharacterDatabase>
{
    public EventHandler OnCharacterChanged;

    /// <summary>
    /// Levels of this player's characters on a remote host, by character ID; null when unknown.
    /// </summary>
    public Dictionary<string, ushort> TemporaryLevels;

    List<DBCharacter> m_characters;

    public CharacterDatabase() { }

    // Loaded on first use, once the data manager is up.
    List<DBCharacter> Characters
    {
        get
        {
            if (m_characters == null) { m_characters = load(); }
            return m_characters;
        }
    }

    public int CharacterCount
    {
        get { return Characters.Count; }
    }

    public DBCharacter getCharacter(int index)
    {
        return index >= 0 && index < Characters.Count ? Characters[index] : null;
    }

    public void setCharacter(int index, DBCharacter character)
    {
        if (index < 0 || index >= Characters.Count) { return; }
        Characters[index] = character;
        changed();
    }

    public void Add(DBCharacter character)
    {
        Characters.Add(character);
        changed();
    }

    public void Save()
    {
        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, Characters.Count);
        foreach (DBCharacter c in Characters)
            c.Serialize(ms);
        BaseManager<SGDataManager>.Instance.SaveSavegameData(CGlobals.SAVE_CHARACTER_DATABASE, true, null, ms);
    }

    public void Reload()
    {
        m_characters = load();
        changed();
    }

    List<DBCharacter> load()
    {
        List<DBCharacter> list = new List<DBCharacter>();
        MemoryStream ms = BaseManager<SGDataManager>.Instance.LoadSavegameData(CGlobals.SAVE_CHARACTER_DATABASE, null);
        if (ms == null) { return list; }
        int count = CUtils.ReadFromStreamInt(ms);
        for (int i = 0; i < count; i++)
        {
            // A character whose hash does not match is left out; the next one starts after it.
            try { list.Add(new DBCharacter(ms)); }
            catch (FileCorruptedException) { Debug.LogError("Character " + i + " in " + CGlobals.SAVE_CHARACTER_DATABASE + " is corrupted."); }
        }
        return list;
    }

    void changed()
    {
        if (OnCharacterChanged != null) { OnCharacterChanged(this, null); }
    }

    static string worldFile(string id)
    {
        return Uniblocks.Engine.WorldPath + id + ".character";
    }

    /// <summary>
    /// This world's copy of the character, or a new start for it when the world has none.
    /// </summary>
    public DBCharacter LoadWorldCharacter(DBCharacter character)
    {
        MemoryStream ms = BaseManager<SGDataManager>.Instance.LoadSavegameData(worldFile(character.getID(true)), Uniblocks.Engine.WorldSeed);
        return ms != null ? DBCharacter.Deserialize(ms, character) : new DBCharacter(character);
    }

    public void SaveWorldCharacter(DBCharacter character)
    {
        if (character == null) { return; }
        MemoryStream ms = new MemoryStream();
        character.Serialize(ms);
        BaseManager<SGDataManager>.Instance.SaveSavegameData(worldFile(character.getID(true)), true, Uniblocks.Engine.WorldSeed, ms);
    }

    /// <summary>
    /// Writes the IDs of the local characters for a host: int count, then each ID.
    /// </summary>
    public void getIDListForServer(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, Characters.Count);
        foreach (DBCharacter c in Characters)
            CUtils.WriteToStream(ms, c.getID(true));
    }

    /// <summary>
    /// The host's answer to an ID list: int count, then ID and level of each character this world
    /// has a copy of.
    /// </summary>
    public void getLevelFromIDList(MemoryStream ms, MemoryStream result)
    {
        int count = CUtils.ReadFromStreamInt(ms);
        List<string> ids = new List<string>();
        List<ushort> levels = new List<ushort>();
        for (int i = 0; i < count; i++)
        {
            string id = CUtils.ReadFromStreamString(ms);
            MemoryStream data = BaseManager<SGDataManager>.Instance.LoadSavegameData(worldFile(id), Uniblocks.Engine.WorldSeed);
            if (data == null) { continue; }
            ids.Add(id);
            levels.Add(new DBCharacter(data).Values.Level);
        }
        CUtils.WriteToStream(result, ids.Count);
        for (int i = 0; i < ids.Count; i++)
        {
            CUtils.WriteToStream(result, ids[i]);
            CUtils.WriteToStream(result, levels[i]);
        }
    }

    /// <summary>
    /// Reads a host's answer from getLevelFromIDList; null clears the levels.
    /// </summary>
    public void setTemporaryLevels(MemoryStream ms)
    {
        if (ms == null)
        {
            TemporaryLevels = null;
            return;
        }
        TemporaryLevels = new Dictionary<string, ushort>();
        int count = CUtils.ReadFromStreamInt(ms);
        for (int i = 0; i < count; i++)
        {
            string id = CUtils.ReadFromStreamString(ms);
            TemporaryLevels[id] = CUtils.ReadFromStreamUShort(ms);
        }
    }
}
