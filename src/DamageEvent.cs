/*
 * Event carrying one hit of damage: its raw amount, type and sender, plus the weapon, skill or
 * buff behind it. The shorter constructors chain to the full one and pass null for the sources
 * they lack.
 */
using UnityEngine;

public class DamageEvent : BaseEvent
{
    public EDamageType DamageType;
    public float DamageAmount;
    public WorldEntity Sender;
    public ItemWeapon Weapon;
    public LivingSkill Skill;
    public BaseBuff Buff;

    public float DefenseFactor;
    public float CritDamage;
    public float FinalDamage;

    public DamageEvent(float amount,
                        EDamageType type,
                        WorldEntity sender,
                        ItemWeapon weapon,
                        LivingSkill skill,
                        BaseBuff buff)
    {
        DamageType = type;
        DamageAmount = amount;
        Sender = sender;
        Weapon = weapon;
        Skill = skill;
        Buff = buff;

        // Result fields that the processing code fills in later; they start at zero.
        DefenseFactor = 0;
        CritDamage = 0;
        FinalDamage = 0;
    }

    /// <summary>
    /// Sender-only form, which uses the Generic damage type.
    /// </summary>
    public DamageEvent(float amount, Living sender) :
        this(amount, EDamageType.Generic, sender, null, null, null)
    {
    }

    public DamageEvent(float amount,
                        EDamageType type,
                        WorldEntity sender,
                        ItemWeapon weapon) :
        this(amount, type, sender, weapon, null, null)
    {
    }
}
