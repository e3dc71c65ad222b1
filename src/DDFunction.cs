/*
 * Deals direct damage of a configured damage type and hit-number type from the caster to the
 * target, on the server only. The amount is one plus the base skill value, and the tooltip shows
 * the same amount. Both enums are written as ints after the base data, and the stream constructor
 * reads them back in that order.
 */
using System.IO;

public class DDFunction : BaseSkillFunction {
    private EDamageType DamageType;
    private CUtils.EHitNumberType HitType;

    public DDFunction(TargetingHelper.ETarget target, float dmgBase, float dmgFactor, EDamageType damageType, CUtils.EHitNumberType hitType) : base(target, true, dmgBase, dmgFactor) {
        DamageType = damageType;
        HitType = hitType;
    }

    public DDFunction(MemoryStream ms) : base(ms) {
        DamageType = (EDamageType)CUtils.ReadFromStreamInt(ms);
        HitType = (CUtils.EHitNumberType)CUtils.ReadFromStreamInt(ms);
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if(GameVars.Session.IsClient) { return; } // server-side only
        mySkill.Caster.addDamageToEntity(entity, calcValue(), DamageType, HitType, null, mySkill, null);
    }

    public override string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills("DD.Desc"), calcValue());
    }

    protected override float calcValue() {
        return 1f + base.calcValue();
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (int)DamageType);
        CUtils.WriteToStream(ms, (int)HitType);
    }
}
