using UnityEngine;

/// <summary>
/// Explosion projectile whose hits run a skill's nested functions instead of plain weapon damage;
/// InitFromSkill must be called before any hit.
/// </summary>
public class SkillProjectile : ExplosionProjectile
{
    protected LivingSkill mySkill;
    protected LaunchProjectileFunction myProjectileFunction;

    public void InitFromSkill(LivingSkill skill, LaunchProjectileFunction projectileFunction)
    {
        mySkill = skill;
        myProjectileFunction = projectileFunction;
    }

    /// <summary>
    /// Called once per target the explosion harms, so the targeting area is that entity alone.
    /// </summary>
    protected override void harmEntity(WorldEntity we)
    {
        myProjectileFunction.ApplyNestedFunctionsTo(
                    new TargetingHelper(
                        myLiving,
                        we.Position,
                        transform.forward,
                        we.Position,
                        0,
                        0,
                        0,
                        0));
    }
}
