/*
 * Event args carrying the recipe that was just learned.
 */
using System;

public class RecipeLearnedEventArgs : EventArgs
{
	public BaseRecipe Recipe;

	public RecipeLearnedEventArgs (BaseRecipe recipe)
	{
		Recipe = recipe;
	}
}
