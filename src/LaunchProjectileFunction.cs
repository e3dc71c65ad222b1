/*
 * Skill function that makes the caster launch a projectile, doing nothing on a client. When a
 * projectile name is set, that projectile is launched and must be a SkillProjectile, which is then
 * set up from the skill and this function. When no name is set, a plain projectile is launched
 * with calcValue as its argument.
 */
using System.IO;
using UnityEngine;

public class LaunchProjectileFunction : BaseNestedSkillFunction {
    private string m_projectile;

    /// <summary>
    /// Damage-only form: the projectile name is null, so OnApplyTo takes the plain launch branch.
    /// </summary>
    public LaunchProjectileFunction(float dmgBase, float dmgFactor) : this(null, dmgBase, dmgFactor) {
    }

    /// <summary>
    /// Named form: the damage base and factor are both 0.
    /// </summary>
    public LaunchProjectileFunction(string projectile) : this(projectile, 0f, 0f) {
    }

    private LaunchProjectileFunction(string projectile, float dmgBase, float dmgFactor) : base(TargetingHelper.ETarget.Self, false, dmgBase, dmgFactor) {
        m_projectile = projectile;
    }

    public LaunchProjectileFunction(MemoryStream ms) : base(ms) {
        m_projectile = ms.ReadFromStreamString();
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if (GameVars.Session.IsClient) {
            return;
        }
        // An empty string takes the same branch as null, and the same rule picks the tooltip key.
        if (!string.IsNullOrEmpty(m_projectile)) {
            SkillProjectile skillProjectile = mySkill.Caster.LaunchProjectile(m_projectile, 0f) as SkillProjectile;
            if (skillProjectile == null) {
                // Logs a warning and stops when the launched object is not a SkillProjectile, so
                // InitFromSkill is never reached.
                Debug.LogWarning("Wrong class on skill projectile '" + m_projectile + "'");
                return;
            }
            skillProjectile.InitFromSkill(mySkill, this);
        } else {
            mySkill.Caster.LaunchProjectile(calcValue());
        }
    }

    protected override string getMyTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills(string.IsNullOrEmpty(m_projectile) ? "LaunchProjectile.Desc" : "LaunchProjectileSkill.Desc"), calcValue());
    }

    protected override float calcValue() {
        // Adds 1 to the base result. For example, a base result of 0.25 gives 1.25, and this value
        // is used for both the launch and the tooltip.
        return 1f + base.calcValue();
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream(m_projectile);
    }
}
