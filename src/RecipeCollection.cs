/*
 * Holds a list of recipes that are unique by ID and kept in insertion order, and can be enumerated
 * directly. Serialize writes only the count and the IDs. The stream constructor rebuilds the list
 * by looking each ID up in RecipeDatabase.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class RecipeCollection : ISerializable, System.Collections.IEnumerable, IEnumerable<BaseRecipe>
{
    private List<BaseRecipe> m_allRecipes;

    public RecipeCollection()
    {
        m_allRecipes = new List<BaseRecipe>();
    }

    /// <summary>
    /// This constructor copies the array as given, so it does not check for duplicates or null
    /// entries.
    /// </summary>
    public RecipeCollection(BaseRecipe[] recipes)
    {
        m_allRecipes = new List<BaseRecipe>(recipes);
    }

	public RecipeCollection(MemoryStream ms) : this()
	{
		int count = CUtils.ReadFromStreamInt(ms);
		for (int i = 0; i < count; i++)
		{
			// If a lookup returns null, Add skips it, so unresolved IDs are dropped.
			Add(RecipeDatabase.Instance.getRecipe(CUtils.ReadFromStreamString(ms)));
		}
	}

    public List<BaseRecipe> Recipes
    {
        get { return m_allRecipes; }
    }

    public bool Add(BaseRecipe recipe)
    {
		// Null and duplicate IDs are rejected, and the return value reports whether anything was
		// added.
		if (recipe == null) return false;
        if (!Contains(recipe))
        {
            m_allRecipes.Add(recipe);
            return true;
        }
        return false;
    }

    public void Remove(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        BaseRecipe recipe = getRecipe(id);
        if (recipe != null)
        {
            m_allRecipes.Remove(recipe);
        }
    }

    public BaseRecipe getRecipe(string id)
    {
        // A linear search that returns the first match, or null when no recipe has this ID.
        return Recipes.FirstOrDefault(rec => rec.ID == id);
    }

    public bool Contains(BaseRecipe recipe)
    {
        return Contains(recipe.ID);
    }

    public bool Contains(string id)
    {
        return Recipes.Any(rec => rec.ID == id);
    }

	public void Serialize(MemoryStream ms)
	{
		CUtils.WriteToStream(ms, Recipes.Count);
		foreach (BaseRecipe recipe in Recipes)
		{
			CUtils.WriteToStream(ms, recipe.ID);
		}
	}

    public System.Collections.IEnumerator GetEnumerator()
    {
        return m_allRecipes.GetEnumerator();
    }

    IEnumerator<BaseRecipe> IEnumerable<BaseRecipe>.GetEnumerator()
    {
        return m_allRecipes.GetEnumerator();
    }
}
