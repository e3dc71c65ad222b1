/*
 * Configures the player's stats after the base setup. Health, Stamina, Mana, Adrenaline, Focus,
 * Evade, Parry and Block get fixed base values. Linkers feed attribute stats into derived stats at
 * a set ratio. Formulas bound to Level turn each derived stat's PreValue into its final Value.
 * Most formulas scale PreValue by 0.01, cap it, or add a constant. Each is recomputed when Level
 * or the stat itself changes.
 */
using UnityEngine;

public class PlayerStatCollection : BaseStatCollection
{
    public PlayerStatCollection() : base()
    {
    }

    protected override void initStats()
    {
        base.initStats();
        Health.BaseValue = 100;
        Stamina.BaseValue = 50;
        Mana.BaseValue = 100;
        Adrenaline.BaseValue = 100;
        Focus.BaseValue = 10;
        Evade.BaseValue = 4;
        Parry.BaseValue = 4;
        Block.BaseValue = 4;
        DamageMelee.addLinker(new StatLinkerBasic(Strength, 1));
        // The level argument is unused here; binding to Level only makes the value recompute on
        // Level changes. A PreValue of 30 gives 1 + 30 * 0.01 = 1.3.
        DamageMelee.setFormula(Level, delegate (FormulaStat s, ModifiableStat l)
        {
            return 1f + s.PreValue * 0.01f;
        });
        
        // Each linker adds half of its source's Value, so Precision 20 and Dexterity 10 contribute
        // 15.
        DamageRange.addLinker(new StatLinkerBasic(Precision, 0.5f));
        DamageRange.addLinker(new StatLinkerBasic(Dexterity, 0.5f));
        DamageRange.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 1f + s.PreValue * 0.01f;
        });
        
        DamageMagic.addLinker(new StatLinkerBasic(Intelligence, 1));
        DamageMagic.setFormula(Level, delegate (FormulaStat s, ModifiableStat l)
        {
            return 1f + s.PreValue * 0.01f;
        });
        
        DefensePhysical.addLinker(new StatLinkerBasic(Armorfactor, 1));
        DefensePhysical.addLinker(new StatLinkerBasic(Strength, 1));
        DefenseMagical.addLinker(new StatLinkerBasic(Armorfactor, 0.5f));
        DefenseMagical.addLinker(new StatLinkerBasic(Intelligence, 1));
        
        
        CritChance.addLinker(new StatLinkerBasic(Precision, 1));
        CritChance.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            // Divides the linked part by a term that grows with level. At Level 10, with
            // ModifiedValue 0 and LinkedValue 35: 0.04 + 0.35 / 35 = 0.05.
            return 0.04f + 0.01f * s.ModifiedValue + 0.01f * s.LinkedValue / (10f + 2.5f * l.Value);
        });
        
        // Health gains Constitution times two on top of its base of 100.
        Health.addLinker(new StatLinkerBasic(Constitution, 2));
        Stamina.addLinker(new StatLinkerBasic(Strength, 0.01f));
        Stamina.addLinker(new StatLinkerBasic(Constitution, 0.01f));
        Stamina.addLinker(new StatLinkerBasic(Dexterity, 0.02f));
        Mana.addLinker(new StatLinkerBasic(Intelligence, 0.1f));
        
        // The regeneration formulas add a flat amount to PreValue, so HealthReg with PreValue 2
        // gives 3. AdrenalineReg scales by 0.01 instead.
        HealthReg.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 1f + s.PreValue;
        });
        
        StaminaReg.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 3f + s.PreValue;
        });
        
        ManaReg.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 5f + s.PreValue;
        });
        
        AdrenalineReg.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 0.01f * s.PreValue;
        });
        
        FocusReg.setFormula(Level, delegate (FormulaStat s, ModifiableStat l)
        {
            return 0.25f + 0.01f * s.PreValue;
        });
        
        // The formula caps PreValue at 50 before scaling, so Evade's Value never exceeds 0.5;
        // Block's cap of 70 limits it to 0.7.
        Evade.addLinker(new StatLinkerBasic(Dexterity, 0.0024f));
        Evade.addLinker(new StatLinkerBasic(Precision, 0.0032000002f));
        Evade.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 0.01f * Mathf.Min(s.PreValue, 50);
        });
        
        Parry.addLinker(new StatLinkerBasic(Strength, 0.0009999999f));
        Parry.addLinker(new StatLinkerBasic(Precision, 0.0009999999f));
        Parry.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 0.01f * Mathf.Min(s.PreValue, 50);
        });
        
        Block.addLinker(new StatLinkerBasic(Strength, 0.0009999999f));
        Block.addLinker(new StatLinkerBasic(Dexterity, 0.0009999999f));
        Block.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 0.01f * Mathf.Min(s.PreValue, 70);
        });
        
        // Falls from 1 to 0.5 as PreValue rises to 50, so PreValue 20 gives 0.8.
        Cooldown.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 1f - 0.01f * Mathf.Min(s.PreValue, 50);
        });
        
        // Capped at 150, then clamped below at 0, so the result lies between 0 and 1.5.
        Movespeed.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return Mathf.Max(0, 0.01f * Mathf.Min(s.PreValue, 150));
        });
        
        Attackspeed.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return Mathf.Max(0, 0.01f * Mathf.Min(s.PreValue, 150));
        });
        
        EXPBonus.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 1f + 0.01f * s.PreValue;
        });
        
        GoldBonus.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return 1f + 0.01f * s.PreValue;
        });
        
        // Passes PreValue through unchanged, but as a formula the value is cached and also
        // refreshed on Level changes.
        Luck.setFormula(Level, delegate(FormulaStat s, ModifiableStat l)
        {
            return s.PreValue;
        });
    }
}
