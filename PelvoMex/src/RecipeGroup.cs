/*
 * Builds a recipe group for one phone model from its recipe definitions, keeping only recipes that
 * report themselves valid. For LEGACY matrices it also registers the group in a shared lookup
 * keyed by the matrix internal name plus the phone name.
 */
using System.Collections.Generic;

namespace PelvoMex
{
	public class RecipeGroup
	{
		public PhoneModel Model { get; private set; }
		public List<Recipe> Recipes { get; private set; }
		public bool Valid { get; private set; }

		public RecipeGroup( RecipeDef[] recipes, PhoneModel phoneModel )
		{						
			Model = phoneModel;
			Recipes = new List<Recipe>();
			Valid = false;
			foreach (RecipeDef def in recipes)
			{
				Recipe recipe = new Recipe(def, this);
				if (recipe.Valid)
				{
					Recipes.Add(recipe);
				}
			}
			// Valid becomes true only when at least one definition yields a valid recipe, so an
			// empty array leaves it false.
			if (Recipes.Count > 0)
			{
				Valid = true;
			}

			if (Model.RootMatrix.MxType == MatrixType.LEGACY)
			{
				string key = phoneModel.RootMatrix.InternalName + phoneModel.Name;
				// The first group registered for a key is kept; later groups with the same key are
				// only logged, not stored.
				if (!MatrixHandler.Instance.CarrierPhoneNameToRecipeGroupLookup.ContainsKey(key))
				{
					MatrixHandler.Instance.CarrierPhoneNameToRecipeGroupLookup.Add(key, this);
				}
				else
				{
					Moto.Log.Error(TAG, string.Format("CarrierPhoneName {0} is duplicated", phoneModel.RootMatrix.Carrier + phoneModel.Name));
				}
			}
		}
		private string TAG { get { return GetType().FullName; } }
	}
}
