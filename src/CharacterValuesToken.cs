/*
 * Holds a character's saved state (level, XP, gold, hardcore flag, skill levels, action-bar slots,
 * quests, recipes and teleporters) and converts it to and from a versioned byte stream. The stream
 * constructor accepts versions 0 to 3 and gives defaults to sections that older versions lack,
 * while Serialize always writes version 3. Skill levels stay as an unparsed MemoryStream that is
 * built by setDefaultSkills or saveSkillsFromPlayer and replayed into a Player by
 * loadSkillsIntoPlayer. Quest bodies are length-prefixed, so quests whose ID can no longer be
 * created are skipped without losing stream alignment.
 */
using UdpKit;

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CharacterValuesToken : ISerializable
{
    /// <summary>
    /// Size of the scratch buffer handed to every CUtils.CopyStream call.
    /// </summary>
    private const int DefaultChunkSize = 4096;

    /// <summary>
    /// Is used to create a new Charactervaluestoken - should be used for new characters.
    /// </summary>
    public CharacterValuesToken() : this(false)
    {
    }

    /// <summary>
    /// Is used to create a new Charactervaluestoken - should be used for new characters.
    /// </summary>
    /// <param name="hardcoreMode">Is required for Permanent Death.</param>
    public CharacterValuesToken(bool hardcoreMode)
    {
        HardcoreMode = hardcoreMode;
        setDefaultSkills();
        setDefaultActionBarData();
        setDefaultQuests();
        this.RecipeCollection = new RecipeCollection();
        this.TeleporterCollection = new TeleporterRegistry();
    }

    /// <summary>
    /// Is used to convert the bytestream from Playerstats into a Charactervaluestoken.
    /// </summary>
    public CharacterValuesToken(MemoryStream ms)
    {
        // Version byte; each later section is read only if the version is high enough, and a
        // negative value throws.
        int v = CUtils.ReadFromStreamByte(ms);
        if (v >= 0)
        {
            Level = CUtils.ReadFromStreamUShort(ms);
            XP = CUtils.ReadFromStreamUInt(ms);
            Gold = CUtils.ReadFromStreamUInt(ms);
            HardcoreMode = CUtils.ReadFromStreamBool(ms);

            // The skill block is a length prefix followed by raw bytes, copied unparsed; SkillData
            // rewinds it before it is read.
            int l = CUtils.ReadFromStreamInt(ms);
            m_skillData = new MemoryStream();
            CUtils.CopyStream(ms, m_skillData, new byte[DefaultChunkSize], l);

            m_actionBarData = new Dictionary<int, string>();
            l = CUtils.ReadFromStreamInt(ms);
            for (int i = 0; i < l; i++)
            {
                m_actionBarData.Add(CUtils.ReadFromStreamInt(ms), CUtils.ReadFromStreamString(ms));
            }

            QuestList = new List<BaseQuest>();
            // Version 0 streams have no quest section, so the list holds only the tutorial quests
            // added below.
            if (v >= 1)
            {
                l = CUtils.ReadFromStreamInt(ms);
                for (int i = 0; i < l; i++)
                {
                    string id = CUtils.ReadFromStreamString(ms);
                    // Each quest body goes into its own stream first, so its bytes are consumed
                    // even when createQuest returns null and the quest is dropped.
                    int l2 = CUtils.ReadFromStreamInt(ms);
                    MemoryStream ms2 = new MemoryStream();
                    CUtils.CopyStream(ms, ms2, new byte[DefaultChunkSize], l2);
                    ms2.Position = 0;
                    BaseQuest quest = QuestManager.Instance.createQuest(id);
                    if (quest == null)
                        continue;
                    quest.Deserialize(ms2);
                    QuestList.Add(quest);
                }
            }
            // Tutorial quests are appended after the loaded quests on every load.
            initTutorialQuest();
            // For example, a version 2 stream reads recipes from the stream but gets an empty
            // teleporter registry.
            if (v >= 2)
                this.RecipeCollection = new RecipeCollection(ms);
            else
                this.RecipeCollection = new RecipeCollection();

            if (v >= 3)
                this.TeleporterCollection = new TeleporterRegistry(ms);
            else
                this.TeleporterCollection = new TeleporterRegistry();
        }
        else
        {
            throw new System.Exception("Illegal version");
        }
    }

    public uint XP;
    public ushort Level = 1;
    public uint Gold;
    public bool HardcoreMode;
    private MemoryStream m_skillData;

    public MemoryStream SkillData
    {
        get
        {
            // Rewinds on each access so the reader starts at the skill count; every caller shares
            // the same stream and its position.
            m_skillData.Position = 0;
            return m_skillData;
        }
    }

    //ActionBarData:
    Dictionary<int, string> m_actionBarData;

    public string getActionBarData(int slotID)
    {
        string res;
        // An empty slot yields null.
        if (!m_actionBarData.TryGetValue(slotID, out res))
            return null;

        return res;
    }

    public void setActionBarData(int slotID, string data)
    {
        // Null or empty data clears the slot rather than storing an empty entry.
        if (!string.IsNullOrEmpty(data))
            m_actionBarData[slotID] = data;
        else if (m_actionBarData.ContainsKey(slotID))
            m_actionBarData.Remove(slotID);

        // Clients forward each change to the server, reliable and ordered, and send a cleared slot
        // as an empty string.
        if (GameVars.Session.IsClient)
        {
            EventChangeActionBar ev = EventChangeActionBar.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            ev.SlotID = slotID;
            ev.Data = !string.IsNullOrEmpty(data) ? data : string.Empty;
            ev.Send();
        }
    }

    public List<BaseQuest> QuestList;
    public RecipeCollection RecipeCollection;
    public TeleporterRegistry TeleporterCollection;

    public void Serialize(MemoryStream ms)
    {
        // Must stay in step with the version checks in the stream constructor.
        CUtils.WriteToStream(ms, (byte)3); //version
        CUtils.WriteToStream(ms, (ushort)Level);
        CUtils.WriteToStream(ms, XP);
        CUtils.WriteToStream(ms, Gold);
        CUtils.WriteToStream(ms, HardcoreMode);
        // The length is written before the bytes, matching the read that copies exactly that many
        // bytes back.
        CUtils.WriteToStream(ms, (int)m_skillData.Length);
        CUtils.CopyStream(SkillData, ms, new byte[DefaultChunkSize]);

        CUtils.WriteToStream(ms, m_actionBarData.Count);
        foreach (var kvp in m_actionBarData)
        {
            CUtils.WriteToStream(ms, (int)kvp.Key);
            CUtils.WriteToStream(ms, kvp.Value);
        }

        // Only quests with SaveData set are written, and the count comes from this filtered list.
        List<BaseQuest> listToSave = new List<BaseQuest>();
        foreach (BaseQuest bq in QuestList)
        {
            if (!bq.SaveData)
                continue;
            listToSave.Add(bq);
        }
        CUtils.WriteToStream(ms, listToSave.Count);
        foreach (BaseQuest quest in listToSave)
        {
            MemoryStream ms2 = new MemoryStream();
            quest.Serialize(ms2);
            ms2.Position = 0;
            // The order ID, length, body matches the quest loop in the stream constructor.
            CUtils.WriteToStream(ms, quest.ID);
            CUtils.WriteToStream(ms, (int)ms2.Length);
            CUtils.CopyStream(ms2, ms, new byte[DefaultChunkSize]);
        }
        // Recipes come before teleporters, matching the version 2 and version 3 reads.
        this.RecipeCollection.Serialize(ms);
        this.TeleporterCollection.Serialize(ms);
    }

    void setDefaultSkills()
    {
        MemoryStream ms = new MemoryStream();
        // Same layout loadSkillsIntoPlayer reads: a count, then each skill ID followed by its
        // level data.
        CUtils.WriteToStream(ms, CGlobals.PLAYER_DEFAULT_SKILLS.Length);
        foreach (var s in CGlobals.PLAYER_DEFAULT_SKILLS)
        {
            CUtils.WriteToStream(ms, s);
            LivingSkill skill = SkillDatabase.Instance.CreateSkill(s);
            skill.SerializeLevel(ms);
        }
        m_skillData = ms;
    }

    void setDefaultActionBarData()
    {
        m_actionBarData = new Dictionary<int, string>();
        // New characters start with one action-bar slot, slot 0.
        m_actionBarData.Add(0, "iHealPotion0");
    }

    void setDefaultQuests()
    {
        QuestList = new List<BaseQuest>();
        initTutorialQuest();
    }

    void initTutorialQuest()
    {
        foreach (string s in QuestManager.getTutorialList())
            addQuest(s);
    }

    void addQuest(string id)
    {
        BaseQuest quest = QuestManager.Instance.createQuest(id);
        if (quest == null)
            return;
        QuestList.Add(quest);
    }

    public void loadSkillsIntoPlayer(Player p)
    {
        // Reading advances the shared skill stream.
        MemoryStream ms = SkillData;
        //Prepare skills
        int c = CUtils.ReadFromStreamInt(ms);
        for (int i = 0; i < c; i++)
        {
            string id = CUtils.ReadFromStreamString(ms);
            LivingSkill s = SkillDatabase.Instance.CreateSkill(id);
            if (s != null)
            {
                s.DeserializeLevel(ms);
                p.addSkill(s, true);
            }
            else
            {
                // Skip the level data of a skill that no longer exists: version, level, XP,
                // subskill category and used power crystals.
                ms.Position += sizeof(byte) + sizeof(ushort) + sizeof(uint) + sizeof(byte) + sizeof(byte);
            }
        }
    }

    /// <summary>
    /// Rebuilds the skill stream from the player's current skills.
    /// </summary>
    public void saveSkillsFromPlayer(Player p)
    {
        List<LivingSkill> list = new List<LivingSkill>();
        for (int i = 0; i < p.SkillCount; i++)
        {
            var s = p.getSkill(i);
            // Empty entries and skills without an ID are left out, and the count is written after
            // this filtering so it matches the entries.
            if (s == null || s.ID == null)
                continue;

            list.Add(s);
        }
        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            CUtils.WriteToStream(ms, list[i].ID);
            list[i].SerializeLevel(ms);
        }
        // Replaces the stored stream; the next Serialize writes this data.
        m_skillData = ms;
    }
}
