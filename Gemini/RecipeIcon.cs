/*
 * Cell for one recipe in a recipe list. Refresh stores the recipe and fills the cell one of two
 * ways: a known recipe shows its output item icon, quantity, name, level and a missing-material
 * warning, while an unknown one shows a masked icon and placeholder text. Clicking the cell's
 * button calls OnClick with the stored recipe.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UniRx.Triggers;
using UniRx;

namespace Gemini
{
    public class RecipeIcon : IconBase
    {
        [SerializeField]
        [Tooltip("ここにアイコンが入ります")]
        private RectTransform iconArea;

        [SerializeField]
        private Text quantityText;

        [SerializeField]
        private Text recipeNameText;

        [SerializeField]
        private Text levelHeaderText;

        [SerializeField]
        private Text recipeLevelText;

        [SerializeField]
        private GameObject _notEnoughMaterial;

        [SerializeField]
        private Button detailButton;

        public Button DetailButton { get { return detailButton; } }

        public RecipeEntity RecipeEntity { get; private set; }

        /// <summary>
        /// Set by the owner; invoked with RecipeEntity when the icon button is clicked, and skipped
        /// when null.
        /// </summary>
        public System.Action<RecipeEntity> OnClick { get; set; }

        public void Refresh(RecipeEntity recipe)
        {
            Initialize(recipe);
        }

        private void Initialize(RecipeEntity recipe)
        {
            RecipeEntity = recipe;

            var hasRecipe = recipe.HasRecipe();

            if (hasRecipe)
            {
                InitializeRecipe();
            }
            else
            {
                InitializeUnknown();
            }

            // The detail button is available only for known recipes.
            detailButton.gameObject.SetActive(hasRecipe);

            Bind();
        }

        private void InitializeRecipe()
        {
            SimpleRecipeIconFactory.InstantiateRecipeItemIcon(iconArea, RecipeEntity.DefaultItem);
            // Shows the output quantity after a multiplication sign, for example ×2 for a quantity
            // of 2.
            quantityText.text = string.Format("×{0}", RecipeEntity.DefaultItem.Quantity);
            recipeNameText.text = RecipeEntity.Name;

            // Food recipes get a different level header from every other recipe type.
            if (RecipeEntity.RecipeType == RecipeType.Food)
            {
                levelHeaderText.text = "料理Lv.";
            }
            else
            {
                levelHeaderText.text = "製作Lv.";
            }

            // The level label shows the recipe's Exp value.
            recipeLevelText.text = RecipeEntity.Exp.ToString();

            // The warning shows when at least one material is short.
            _notEnoughMaterial.SetActive(!IsMaterialEnough(RecipeEntity));
        }

        private void InitializeUnknown()
        {
            SimpleRecipeIconFactory.InstantiateUnknownRecipeItemIcon(iconArea, RecipeEntity.DefaultItem);
            recipeNameText.text = "？？？";
            quantityText.text = string.Empty;
            levelHeaderText.text = string.Empty;
            recipeLevelText.text = "<color=#ff0000>未所持</color>";

            // Unknown recipes never show the shortage warning.
            _notEnoughMaterial.SetActive(false);
        }

        /// <summary>
        /// Returns true when every material's free quantity covers its required quantity, and true
        /// for an empty material list. It stops at the first short material: with a requirement of
        /// 3 and a free quantity of 2 it returns false without checking the rest.
        /// </summary>
        private bool IsMaterialEnough(RecipeEntity recipe)
        {
            var isEnough = true;

            foreach (var material in recipe.MaterialList)
            {
                // Free quantity is looked up by item type, item id and accessory plus value.
                isEnough = ItemService.Instance.GetFreeQuantity(material.item.ItemType, material.item.Id, material.accessoryPlusValue) >= material.requiredQuantity;

                if (!isEnough) break;
            }

            return isEnough;
        }

        private void Bind()
        {

            IconButton.OnClick(button =>
            {
                // RecipeEntity is read when the click happens, so it is the recipe of the latest
                // Refresh.
                OnClick?.Invoke(RecipeEntity);
            });
        }

        protected override void OnSelect()
        {
            
        }

        protected override void OnUnselect()
        {
           
        }
    }
}
