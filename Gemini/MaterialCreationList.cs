/*
 * List of material cells built on ListBase. AddIcon instantiates a cell from the prefab,
 * initializes it and stores it in the list body under the material item's Id as text. FindIcon
 * looks a cell up by the same text key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using UniRx;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;

namespace Gemini
{
    public class MaterialCreationList : ListBase
    {
        [SerializeField]
        private MaterialCreationIcon materialIcon;

        public override string DefaultEmptyText
        {
            get
            {
                return "素材がありません";
            }
        }

        public MaterialCreationIcon AddIcon(RecipeEntity.Material material, bool hasRecipe)
        {
            var icon = Instantiate(materialIcon);

            icon.Initialize(material, hasRecipe);

            // The key is the item Id as text, so FindIcon must convert its id the same way to
            // match.
            _listBody.Add(material.item.Id.ToString(), icon);

            return icon;
        }

        /// <summary>
        /// Returns the material cell stored under the id, or null.
        /// </summary>
        public MaterialCreationIcon FindIcon(long materialId)
        {
            // Returns null when nothing is stored under the key; the cast relies on every cell
            // stored here being a MaterialCreationIcon, which is all AddIcon adds.
            var icon = _listBody.Find(materialId.ToString());
            if (null != icon)
            {
                return (MaterialCreationIcon)icon;
            }
            return null;
        }
    }
}
