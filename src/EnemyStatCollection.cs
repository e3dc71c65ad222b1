using UnityEngine;

public class EnemyStatCollection : BaseStatCollection {
    public EnemyStatCollection() {
    }

    protected override void initStats() {
        base.initStats();
        // Damage multiplier: 1 plus 1% per point, so 25 points gives 1.25.
        DamageMelee.setFormula(Level, (s, l) => { return 1f + s.PreValue * 0.01f; });
        DamageRange.setFormula(Level, (s, l) => { return 1f + s.PreValue * 0.01f; });
        DamageMagic.setFormula(Level, (s, l) => { return 1f + s.PreValue * 0.01f; });
        HealthReg.setFormula(Level, (s, l) => { return 1f + s.PreValue; });
        // Stamina regenerates 3 per unit even with no bonus; health and mana start at 1.
        StaminaReg.setFormula(Level, (s, l) => { return 3f + s.PreValue; });
        ManaReg.setFormula(Level, (s, l) => { return 1f + s.PreValue; });
        AdrenalineReg.setFormula(Level, (s, l) => { return 0.01f * s.PreValue; });
        CritChance.setFormula(Level, (s, l) => { return 0.01f * s.PreValue; });
        // Avoidance chances are capped at 50 points, so never above 0.5.
        Evade.setFormula(Level, (s, l) => { return 0.01f * Mathf.Min(s.PreValue, 50f); });
        Parry.setFormula(Level, (s, l) => { return 0.01f * Mathf.Min(s.PreValue, 50f); });
        Block.setFormula(Level, (s, l) => { return 0.01f * Mathf.Min(s.PreValue, 50f); });
        // Speed percentage is capped at 150 and floored at 0; 120 gives a 1.2 multiplier and a
        // negative value gives 0.
        Movespeed.setFormula(Level, (s, l) => { return Mathf.Max(0f, 0.01f * Mathf.Min(s.PreValue, 150f)); });
        Attackspeed.setFormula(Level, (s, l) => { return Mathf.Max(0f, 0.01f * Mathf.Min(s.PreValue, 150f)); });
        // Enemies ignore cooldown, experience, gold and luck modifiers.
        Cooldown.setFormula(Level, (s, l) => { return 1f; });
        EXPBonus.setFormula(Level, (s, l) => { return 0f; });
        GoldBonus.setFormula(Level, (s, l) => { return 0f; });
        Luck.setFormula(Level, (s, l) => { return 0f; });
    }
}
