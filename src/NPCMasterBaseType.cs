/*
 * Master crafter NPCs that teach a fixed sequence of recipes gated by player level, plus the
 * master alchemist. Recipe IDs and their required levels come once, in the constructor, from two
 * virtual methods and are paired by index. After the talking lines, the last line offers a recipe
 * option and a close option. Answer 0 looks up the first recipe the player's level allows whose
 * upgrade is not yet held, then teaches it, reports it as known, asks for a higher level, or says
 * everything is learned.
 */
using UnityEngine;

[FactoryObject("MasterAlchemist")]
public class NPCMasterAlchemistType : NPCMasterBaseType
{
    public NPCMasterAlchemistType(string name)
        : base(name)
    {

    }

    /// <summary>
    /// The master alchemist keeps the empty default recipe list, so CanBeInteractedWith is false
    /// for it.
    /// </summary>
    public override ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.MasterAlchemist; }
    }
}

public abstract class NPCMasterBaseType : NPCBaseType
{
    private string[] m_recipeList;
    private ushort[] m_recipeLevel;

    public NPCMasterBaseType(string name)
        : base(name)
    {
        // These virtual calls run the subclass overrides from the base constructor. The overrides
        // shown only return new arrays and use no instance state.
        m_recipeList = getRecipeIDs();
        m_recipeLevel = getNeededLevel();
    }

    protected virtual string[] getRecipeIDs()
    {
        return new string[0];
    }

    protected virtual ushort[] getNeededLevel()
    {
        // Six levels, paired by index with the recipe IDs: the first recipe at level 5, the second
        // at 10, then 20 up to 50.
        return new ushort[] { 5, 10, 20, 30, 40, 50 };
    }

    public override bool CanBeInteractedWith
    {
        get
        {
            // Needs both a recipe list and talking lines.
            return m_recipeList.Length > 0 && base.CanBeInteractedWith;
        }
    }

    protected override bool InteractLastLine(Player p)
    {
        if (m_recipeList.Length == 0)
            return base.InteractLastLine(p);
        // The first option's key ends in 2 when the next recipe is already known, otherwise in 1.
        // The line is read without advancing, so the player stays on the last line.
        BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine(p, false),
            new string[] { getTalkOption(p, needToCraftRecipe(p) ? 2 : 1), getTalkOption(p, 0) },
            new ushort[] { TextIcon.INTERFACE_RECIPE, TextIcon.INTERFACE_CLOSE }, p.Position, OnTalkAnswer));
        return true;
    }

    private void OnTalkAnswer(Player p, int answer)
    {
        BaseManager<TalkingWindowManager>.Instance.CloseWindowFor(p);
        if (answer == 0)
        {
            string recipe = getNextRecipe(p);
            if (string.IsNullOrEmpty(recipe))
            {
                // Below level 50 the player is told a higher level is needed; from level 50 on,
                // that everything is learned.
                if (p.Level < 50)
                    BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine("NeedHigherLevel"), p.Position));
                else
                    BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine("EverythingLearned"), p.Position));
            }
            else
            {
                // needToLearnRecipe finds the same next recipe again, and learnRecipe runs only
                // when it is missing from RecipeCollection.
                if (needToLearnRecipe(p))
                {
                    p.learnRecipe(RecipeDatabase.Instance.getRecipe(recipe));
                    BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine("NewRecipe"), p.Position));
                }
                else
                    BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine("RecipeKnown"), p.Position));
            }
        }
    }

    private bool needToLearnRecipe(Player p)
    {
        string recipe = getNextRecipe(p);
        if (string.IsNullOrEmpty(recipe))
            return false;
        return !p.RecipeCollection.Contains(recipe);
    }

    private bool needToCraftRecipe(Player p)
    {
        string recipe = getNextRecipe(p);
        if (string.IsNullOrEmpty(recipe))
            return false;
        return p.RecipeCollection.Contains(recipe);
    }

    private string getNextRecipe(Player p)
    {
        for (int i = 0; i < m_recipeList.Length; i++)
        {
            // Only recipes whose upgrade the player lacks are candidates, so a recipe already in
            // RecipeCollection comes back until its upgrade exists. A level 12 player with no
            // upgrades gets the first recipe; once that upgrade is held, the second.
            if (p.Level >= m_recipeLevel[i] && !p.UpgradeContainer.hasUpgrade(m_recipeList[i]))
                return m_recipeList[i];
        }
        // Null when no recipe qualifies, which both callers test with IsNullOrEmpty.
        return null;
    }
}
