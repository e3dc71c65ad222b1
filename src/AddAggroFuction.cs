/*
 * Raises a mob's aggro toward the caster, on the server only, scaling the skill value by the
 * caster's weapon damage against the mob's base health and reducing it by the mob's physical
 * defense taken at the caster's level.
 */
using System.IO;

public class AddAggroFuction : BaseSkillFunction {
    public AddAggroFuction(TargetingHelper.ETarget target, float dmgBase, float dmgFactor) : base(target, true, dmgBase, dmgFactor) {
    }

    public AddAggroFuction(MemoryStream ms) : base(ms) {
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if(GameVars.Session.IsClient) { return; } // server-side only
        Mob m = entity as Mob;
        if(m == null) { return; }

        // Used when the physical defense stat is not a FormulaStat.
        float playerDMGMob = 0.3f;
        var d = m.getStat(EStatType.DefensePhysical) as FormulaStat;
        if(d != null) {
            playerDMGMob = d.getValueWithLevel(mySkill.Caster.LevelStat);
        }
        // Weapon damage 50, base health 500 and defense 0.3 give a multiplier of the factor times
        // 0.1 times 0.7.
        float playerDMGMult = CGlobals.AI_AGGRO_FACTOR_DAMAGE * (mySkill.Caster.getWeaponDamage() / m.HealthStat.BaseValue) * (1f - playerDMGMob);
        m.BrainAggro.RaiseAggro(mySkill.Caster, calcValue() * playerDMGMult);
    }

    public override string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills("Aggro.Desc"), calcValue());
    }

    protected override float calcValue() {
        return 1f + base.calcValue();
    }
}
