/*
 * Builds the shared set of stats that every collection derived from this one starts with.
 * initStats creates one stat per EStatType and stores each in a protected field, so subclasses can
 * reach them by name. The Level stat is passed to each formula set here, though only the two
 * defense formulas read it. Raw attributes are ModifiableStat, pools such as Health are VitalStat,
 * and derived values are FormulaStat. Subclasses override initStats, call this version first, and
 * then attach their own formulas to the fields it filled.
 */
using Bolt;
using UnityEngine;

public class BaseStatCollection : StatCollection {
    /// <summary>
    /// Passed as the second formula argument (l) to every setFormula call in this class and in
    /// EnemyStatCollection, even where the formula ignores it.
    /// </summary>
    protected ModifiableStat Level;

    protected ModifiableStat Strength;
    protected ModifiableStat Dexterity;
    protected ModifiableStat Constitution;
    protected ModifiableStat Precision;
    protected ModifiableStat Intelligence;
    protected ModifiableStat Armorfactor;

    protected FormulaStat DamageMelee;
    protected FormulaStat DamageRange;
    protected FormulaStat DamageMagic;
    protected FormulaStat DefensePhysical;
    protected FormulaStat DefenseMagical;
    protected FormulaStat CritChance;
    protected FormulaStat CritDamage;

    protected VitalStat Health;
    protected VitalStat Stamina;
    protected VitalStat Mana;
    protected VitalStat Adrenaline;
    protected VitalStat Focus;

    protected FormulaStat HealthReg;
    protected FormulaStat StaminaReg;
    protected FormulaStat ManaReg;
    protected FormulaStat AdrenalineReg;
    protected FormulaStat FocusReg;

    protected FormulaStat Evade;
    protected FormulaStat Parry;
    protected FormulaStat Block;
    protected FormulaStat BlockValue;

    protected FormulaStat Cooldown;
    protected FormulaStat Movespeed;
    protected FormulaStat Attackspeed;
    protected FormulaStat EXPBonus;
    protected FormulaStat GoldBonus;
    protected FormulaStat Luck;

    public BaseStatCollection() {
    }

    /// <summary>
    /// Every field stays null until this method runs, so a subclass override must call
    /// base.initStats before it calls setFormula on any of them.
    /// </summary>
    protected override void initStats() {
        Level = this.createStat<ModifiableStat>(EStatType.Level);
        // Level starts at 1. The defense formulas still clamp it with Mathf.Max(1, ...), so a
        // lower level never shrinks their divisor.
        Level.BaseValue = 1f;
        Strength = this.createStat<ModifiableStat>(EStatType.Strength);
        Dexterity = this.createStat<ModifiableStat>(EStatType.Dexterity);
        Constitution = this.createStat<ModifiableStat>(EStatType.Constitution);
        Precision = this.createStat<ModifiableStat>(EStatType.Precision);
        Intelligence = this.createStat<ModifiableStat>(EStatType.Intelligence);
        Armorfactor = this.createStat<ModifiableStat>(EStatType.Armorfactor);
        DamageMelee = this.createStat<FormulaStat>(EStatType.DamageMelee);
        DamageRange = this.createStat<FormulaStat>(EStatType.DamageRange);
        DamageMagic = this.createStat<FormulaStat>(EStatType.DamageMagic);
        DefensePhysical = this.createStat<FormulaStat>(EStatType.DefensePhysical);
        // Returns a ratio that rises toward 1 as PreValue grows and falls as level rises. For
        // example, if PreValue equals the factor times the level, the result is exactly 0.5.
        DefensePhysical.setFormula(Level, (s, l) => { return s.PreValue / (s.PreValue + CGlobals.STAT_DEFENSE_PHYSICAL_FACTOR * Mathf.Max(1f, l.Value)); });
        DefenseMagical = this.createStat<FormulaStat>(EStatType.DefenseMagical);
        DefenseMagical.setFormula(Level, (s, l) => { return s.PreValue / (s.PreValue + CGlobals.STAT_DEFENSE_MAGICAL_FACTOR * Mathf.Max(1f, l.Value)); });
        CritChance = this.createStat<FormulaStat>(EStatType.CritChance);
        CritDamage = this.createStat<FormulaStat>(EStatType.CritDamage);
        // The level argument is unused here. A PreValue of 0 gives 0.5, and a PreValue of 50 gives
        // 1.0.
        CritDamage.setFormula(Level, (s, l) => { return 0.5f + 0.01f * s.PreValue; });
        // The Health field is created with the EStatType.Life key, and HealthReg below uses
        // LifeReg.
        Health = this.createStat<VitalStat>(EStatType.Life);
        Stamina = this.createStat<VitalStat>(EStatType.Stamina);
        Mana = this.createStat<VitalStat>(EStatType.Mana);
        Adrenaline = this.createStat<VitalStat>(EStatType.Adrenaline);
        Focus = this.createStat<VitalStat>(EStatType.Focus);
        HealthReg = this.createStat<FormulaStat>(EStatType.LifeReg);
        StaminaReg = this.createStat<FormulaStat>(EStatType.StaminaReg);
        ManaReg = this.createStat<FormulaStat>(EStatType.ManaReg);
        AdrenalineReg = this.createStat<FormulaStat>(EStatType.AdrenalineReg);
        FocusReg = this.createStat<FormulaStat>(EStatType.FocusReg);
        Evade = this.createStat<FormulaStat>(EStatType.Evade);
        Parry = this.createStat<FormulaStat>(EStatType.Parry);
        Block = this.createStat<FormulaStat>(EStatType.Block);
        BlockValue = this.createStat<FormulaStat>(EStatType.BlockValue);
        // Passes PreValue through unchanged; the level is not used.
        BlockValue.setFormula(Level, (s, l) => { return s.PreValue; });
        Cooldown = this.createStat<FormulaStat>(EStatType.Cooldown);
        Movespeed = this.createStat<FormulaStat>(EStatType.Movespeed);
        // Movespeed and Attackspeed start at 100. If EnemyStatCollection's formula sees a PreValue
        // of 100, it turns that into 1.0.
        Movespeed.BaseValue = 100f;
        Attackspeed = this.createStat<FormulaStat>(EStatType.Attackspeed);
        Attackspeed.BaseValue = 100f;
        EXPBonus = this.createStat<FormulaStat>(EStatType.EXPBonus);
        GoldBonus = this.createStat<FormulaStat>(EStatType.GoldBonus);
        Luck = this.createStat<FormulaStat>(EStatType.Luck);
    }
}
