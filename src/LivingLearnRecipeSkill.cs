/*
 * A recipe-learning skill bound to one profession. It fails with error code 1, reported as no
 * learnable recipe, when the recipe database says the living cannot learn new recipes for that
 * profession. The profession is serialized as an int after the base data.
 */
using System.IO;

public class LivingLearnRecipeSkill : LivingSkill {
    private EProfession m_profession;

    public LivingLearnRecipeSkill(string id, EProfession profession) : base(id) {
        m_profession = profession;
    }

    public LivingLearnRecipeSkill(MemoryStream ms) : base(ms) {
        m_profession = (EProfession)CUtils.ReadFromStreamInt(ms);
    }

    protected override int checkAdditionalRequirements(Living liv) {
        if(!RecipeDatabase.Instance.canLearnNewRecipes(liv as Player, m_profession)) { return 1; }
        return 0;
    }

    protected override string getAdditionalErrorMessage(int errorid, Living caster) {
        if(errorid == 1) { return createErrorMessage("LivingSkill.Error.NoRecipeLearnable"); }
        return null;
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (int)m_profession);
    }
}
