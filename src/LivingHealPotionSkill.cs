/*
 * A potion skill that refuses use at full health; its extra requirement check returns error code
 * 1, which maps to the full-health error message.
 */
using System.IO;

public class LivingHealPotionSkill : LivingSkill {
    public LivingHealPotionSkill(string id) : base(id) { }
    public LivingHealPotionSkill(MemoryStream ms) : base(ms) { }

    protected override int checkAdditionalRequirements(Living liv) {
        if(liv.HealthStat.isMax) { return 1; }
        return 0;
    }

    protected override string getAdditionalErrorMessage(int errorid, Living caster) {
        if(errorid == 1) { return createErrorMessage("LivingSkill.Error.FullHealth"); }
        return null;
    }
}
