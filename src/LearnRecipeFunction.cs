/*
 * On the server, a Player learns one recipe picked at random from the recipes they have not
 * learned yet for a given profession. The profession is stored as the base value, so nothing
 * beyond the base data is serialized.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LearnRecipeFunction : BaseSkillFunction {
    /// <summary>
    /// The profession is stored as the base value, cast to int and back to float, and cast back to
    /// EProfession wherever it is read.
    /// </summary>
    public LearnRecipeFunction(EProfession profession) : base(TargetingHelper.ETarget.Self, false, (int)profession, 0f) {
    }

    public LearnRecipeFunction(MemoryStream ms) : base(ms) {
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if (GameVars.Session.IsClient) {
            return;
        }
        Player player = entity as Player;
        if (player == null) {
            return;
        }
        List<BaseRecipe> allPossibleUnlearnedRecipes = RecipeDatabase.Instance.getAllPossibleUnlearnedRecipes(player, (EProfession)(int)myValueBase);
        // Nothing is learned when the list is null or empty.
        if (allPossibleUnlearnedRecipes == null || allPossibleUnlearnedRecipes.Count == 0) {
            return;
        }
        // The int overload of Random.Range excludes the upper bound, so the index is always inside
        // the list.
        int index = Random.Range(0, allPossibleUnlearnedRecipes.Count);
        player.learnRecipe(allPossibleUnlearnedRecipes[index]);
    }

    public override string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills((!IsTargetingMyself) ? ("LearnRecipe." + (EProfession)(int)myValueBase + ".Desc") : ("LearnRecipe." + (EProfession)(int)myValueBase + ".DescSelf")));
    }
}
