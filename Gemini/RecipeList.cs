/*
 * List of recipe cells on ListBase. AddIcon instantiates a cell, fills it through Refresh, records
 * the recipe and stores the cell under the recipe Id as text; FindIcon returns the cell for an id,
 * or null.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using System.Collections.Generic;
using UniRx;
using Gemini.Resource.Cache;
using GeServerAgent.Utility;

namespace Gemini
{
    public class RecipeList : ListBase
    {
        [SerializeField]
        private RecipeIcon recipeIcon;

        /// <summary>
        /// Recipes in the order AddIcon received them.
        /// </summary>
        List<RecipeEntity> _recipes = new List<RecipeEntity>();
        public override string DefaultEmptyText
        {
            get
            {
                return "レシピがありません";
            }
        }

        public RecipeIcon AddIcon(RecipeEntity recipe)
        {
            var icon = Instantiate(recipeIcon);

            icon.Refresh(recipe);

            _recipes.Add(recipe);
            _listBody.Add(recipe.Id.ToString(), icon);

            return icon;
        }

        public RecipeIcon FindIcon(long recipeId)
        {
            // Uses the same text form of the id as AddIcon's key.
            var icon = _listBody.Find(recipeId.ToString());
            if (null != icon)
            {
                return (RecipeIcon)icon;
            }
            return null;
        }
    }
}
