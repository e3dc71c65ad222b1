/*
 * A usable item that wraps a LivingSkill set to the item's level. Using it applies that skill's
 * effect to a living target, and its cooldown values come from the skill. Only the skill's ID is
 * stored, so both load paths rebuild the skill from SkillDatabase. An item whose skill cannot be
 * rebuilt reports Junk rarity and zero cooldown, and Use returns false.
 */
using System;
using System.IO;
using UdpKit;

public class ItemConsumable : ItemBase, IUseableItem, ILevelDependent, ICooldownable {
    protected LivingSkill mySkill;
    protected ushort myLevel;

    public ItemConsumable(string id, uint buyprice, uint sellprice, ushort stacksize, EItemRarity rarity, ushort level, LivingSkill skill) : base(id, buyprice, sellprice, stacksize, rarity) {
        myLevel = level;
        mySkill = skill;
        // The skill's level is set from the item level here and again on every load.
        mySkill.setLevel(myLevel);
    }

    public ItemConsumable(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
            myLevel = CUtils.ReadFromStreamUShort(ms);
            string id = CUtils.ReadFromStreamString(ms);
            // If the stored skill ID no longer resolves, the item's current database definition,
            // looked up by this item's own ID, supplies the skill.
            mySkill = SkillDatabase.Instance.CreateSkill(id);
            if (mySkill == null) {
                ItemConsumable item = ItemDatabase.Instance.CreateItem(this.ID) as ItemConsumable;
                if (item != null && item.mySkill != null) {
                    mySkill = SkillDatabase.Instance.CreateSkill(item.mySkill.ID);
                }
            }
            if (mySkill != null) {
                mySkill.setLevel(myLevel);
            }
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemConsumable(UdpPacket packet) : base(packet) { }

    public LivingSkill Skill {
        get { return mySkill; }
    }

    public float CooldownTime {
        get { return mySkill != null ? mySkill.CooldownTime : 0f; }
    }

    public string SharedCooldownID {
        get { return mySkill != null ? mySkill.SharedCooldownID : string.Empty; }
    }

    /// <summary>
    /// The stored rarity is kept unchanged. Only the reported value drops to Junk while the skill
    /// is missing.
    /// </summary>
    public override EItemRarity Rarity {
        get { return mySkill != null ? myRarity : EItemRarity.Junk; }
    }

    public bool Use(Living liv) {
        // An item whose skill could not be restored cannot be used.
        if (mySkill == null || liv.IsDead || !mySkill.checkRequirements(liv)) {
            return false;
        }
        return mySkill.ApplyEffectAsItem(liv, UnityEngine.Vector3.zero);
    }

    public ushort LevelRequirement {
        get { return myLevel; }
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)0); //VERSION
        CUtils.WriteToStream(ms, myLevel);
        CUtils.WriteToStream(ms, mySkill != null ? mySkill.ID : string.Empty);
    }

    /// <summary>
    /// Runs from the base UdpPacket constructor. Unlike the stream path, there is no fallback
    /// through ItemDatabase when the skill ID does not resolve.
    /// </summary>
    public override void Read(UdpPacket packet) {
        base.Read(packet);
        myLevel = packet.ReadUShort();
        string id = packet.ReadString();
        mySkill = SkillDatabase.Instance.CreateSkill(id);
        if (mySkill != null) {
            mySkill.setLevel(myLevel);
        }
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);
        packet.WriteUShort(myLevel);
        packet.WriteString(mySkill != null ? mySkill.ID : string.Empty);
    }
}
