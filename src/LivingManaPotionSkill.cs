/*
 * A potion skill that refuses use at full mana; its extra requirement check returns error code 1,
 * which maps to the full-mana error message.
 */
using System.IO;

public class LivingManaPotionSkill : LivingSkill {
    public LivingManaPotionSkill(string id) : base(id) { }
    public LivingManaPotionSkill(MemoryStream ms) : base(ms) { }

    protected override int checkAdditionalRequirements(Living liv) {
        if(liv.ManaStat.isMax) { return 1; }
        return 0;
    }

    protected override string getAdditionalErrorMessage(int errorid, Living caster) {
        if(errorid == 1) { return createErrorMessage("LivingSkill.Error.FullMana"); }
        return null;
    }
}
