/*
 * Equipment fixed to the MainHand slot. It adds a weapon type, a damage type, a hit effect, the
 * attack stat that boosts it and a damage range. The range is derived from a single base damage at
 * construction, and getDamage rolls a value inside it. Both encodings append these fields after
 * the ItemEquipment data in the same order.
 */
using System;
using System.IO;
using UdpKit;
using UnityEngine;

public class ItemWeapon : ItemEquipment {
    /// <summary>
    /// Selects which damage stat boosts the weapon, through DmgBoostStat.
    /// </summary>
    public enum EItemAttackStat {
        Melee,
        Range,
        Magic
    }

    private EWeaponType m_type;
    private EDamageType m_dmgType;
    private string m_hitEffect;
    private EItemAttackStat m_dmgBoostedBy;

    private float m_minDamage;
    private float m_maxDamage;

    /// <summary>
    /// Defaults to zero upgrade stages.
    /// </summary>
    public ItemWeapon(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxdurability, EItemRarity rarity, EWeaponType type, EDamageType dmgtype, string hitEffect, EItemAttackStat boostedby, float damage) : this(id, buyprice, sellprice, level, 0, maxdurability, rarity, type, dmgtype, hitEffect, boostedby, damage) {
    }

    public ItemWeapon(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxstages, ushort maxdurability, EItemRarity rarity, EWeaponType type, EDamageType dmgtype, string hitEffect, EItemAttackStat boostedby, float damage) : base(id, buyprice, sellprice, level, maxstages, maxdurability, rarity, EEquipmentSlot.MainHand, EEquipmentClass.None) {
        WeaponType = type;
        DmgType = dmgtype;
        HitEffect = hitEffect;
        m_dmgBoostedBy = boostedby;
        // The range spans 80% to 120% of the base damage, rounded to one decimal. For example,
        // damage 7.3 gives 5.8 and 8.8, and damage 10 gives 8 and 12.
        MinDamage = (float)Math.Round(damage * 0.8f, 1);
        MaxDamage = (float)Math.Round(damage * 1.2f, 1);
    }

    /// <summary>
    /// Reads after the equipment fields and the version byte, in the order Serialize writes them.
    /// </summary>
    public ItemWeapon(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
            m_type = (EWeaponType)CUtils.ReadFromStreamInt(ms);
            m_dmgType = (EDamageType)CUtils.ReadFromStreamInt(ms);
            m_hitEffect = CUtils.ReadFromStreamString(ms);
            m_dmgBoostedBy = (EItemAttackStat)CUtils.ReadFromStreamInt(ms);
            m_minDamage = CUtils.ReadFromStreamFloat(ms);
            m_maxDamage = CUtils.ReadFromStreamFloat(ms);
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemWeapon(UdpPacket packet) : base(packet) { }

    public EWeaponType WeaponType {
        get {
            return m_type;
        }
        private set {
            m_type = value;
        }
    }

    public EDamageType DmgType {
        get {
            return m_dmgType;
        }
        private set {
            m_dmgType = value;
        }
    }

    public string HitEffect {
        get {
            return m_hitEffect;
        }
        private set {
            m_hitEffect = value;
        }
    }

    /// <summary>
    /// Maps the boosting attack stat to its damage stat. Magic and any unlisted value both map to
    /// DamageMagic.
    /// </summary>
    public EStatType DmgBoostStat {
        get {
            switch (m_dmgBoostedBy) {
                case EItemAttackStat.Melee:
                    return EStatType.DamageMelee;
                case EItemAttackStat.Range:
                    return EStatType.DamageRange;
                default:
                    return EStatType.DamageMagic;
            }
        }
    }

    public float MinDamage {
        get { return m_minDamage; }
        // Internal setters let code in the same assembly change the damage range after
        // construction.
        internal set { m_minDamage = value; }
    }

    public float MaxDamage {
        get { return m_maxDamage; }
        internal set { m_maxDamage = value; }
    }

    /// <summary>
    /// Returns a random float drawn by Unity between MinDamage and MaxDamage.
    /// </summary>
    public float getDamage() {
        return UnityEngine.Random.Range(MinDamage, MaxDamage);
    }

    /// <summary>
    /// The version byte sits between the equipment data and the weapon fields, where the stream
    /// constructor expects it.
    /// </summary>
    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);

        CUtils.WriteToStream(ms, (byte)0); //VERSION
        CUtils.WriteToStream(ms, (int)this.m_type);
        CUtils.WriteToStream(ms, (int)this.m_dmgType);
        CUtils.WriteToStream(ms, this.m_hitEffect);
        CUtils.WriteToStream(ms, (int)this.m_dmgBoostedBy);
        CUtils.WriteToStream(ms, this.m_minDamage);
        CUtils.WriteToStream(ms, this.m_maxDamage);
    }

    /// <summary>
    /// Called from the base UdpPacket constructor, so the weapon fields are read after all
    /// equipment and stat data, matching Write.
    /// </summary>
    public override void Read(UdpPacket packet) {
        base.Read(packet);
        this.m_type = (EWeaponType)packet.ReadInt();
        this.m_dmgType = (EDamageType)packet.ReadInt();
        this.m_hitEffect = packet.ReadString();
        this.m_dmgBoostedBy = (EItemAttackStat)packet.ReadInt();
        this.m_minDamage = packet.ReadFloat();
        this.m_maxDamage = packet.ReadFloat();
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);
        packet.WriteInt((int)this.m_type);
        packet.WriteInt((int)this.m_dmgType);
        packet.WriteString(this.m_hitEffect);
        packet.WriteInt((int)this.m_dmgBoostedBy);
        packet.WriteFloat(this.m_minDamage);
        packet.WriteFloat(this.m_maxDamage);
    }
}
