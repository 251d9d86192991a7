/*
 * Fills the header of the recipe selected in CreationPageModel: the result item's icon, name,
 * level and description, plus a back button and a details button. OnDeploy clears the fields and
 * wires the back button to DequeueRecipe. Refresh then fills the panel for a given recipe, or
 * clears it on null. Learned recipes show their real data; unlearned ones get a placeholder icon,
 * "？？？" as name, and blank level and description. Refresh ends by rebinding the details button to
 * that recipe and deciding whether the back button shows.
 */
using System.Threading.Tasks;
using Gemini.Quest;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    /// <summary>
    /// Header panel showing the selected recipe's result item, name, level and description.
    /// </summary>
    public class CreationRecipeDetailPanel : DeployableComponentBase
    {
        [SerializeField] private Button leftButton;

        [SerializeField] private Text recipeNameText;

        [SerializeField] private Text levelHeaderText;

        [SerializeField] private Text levelText;

        [SerializeField] private RectTransform iconArea;

        [SerializeField] private Text descriptionText;

        [SerializeField] private Button detailButton;

        private ItemAbilityDetailDialog _creationResultDetailDialog;
        private ItemIcon currentItemIcon;

        /// <summary>
        /// Clears every text and destroys all children of iconArea, which is where Refresh places
        /// its icons.
        /// </summary>
        public void Initialize()
        {
            // 料理名
            recipeNameText.text = string.Empty;
            // "料理Lv."
            levelHeaderText.text = string.Empty;
            // 料理Lv
            levelText.text = string.Empty;
            // 説明
            descriptionText.text = string.Empty;
            // アイコンエリア
            foreach (Transform child in iconArea.transform)
            {
                // Unity defers Destroy to the end of the frame, so removing children does not
                // disturb this loop over them.
                GameObject.Destroy(child.gameObject);
            }
        }
        
        public void Refresh(RecipeEntity recipe)
        {
            // A null recipe only clears the panel; the detail and back buttons keep their last
            // state.
            if (recipe == null)
            {
                Initialize();
                return;
            }

            // The previous icon is destroyed before a new one is created, so only one stays in the
            // area.
            if (currentItemIcon != null)
            {
                Destroy(currentItemIcon.gameObject);
            }

            //完成図が保持されている場合は、アイテム詳細と同じ見た目で表示
            //未習得は？を表示して説明を出さない
            bool hasRecipe = recipe.HasRecipe();
            if (hasRecipe)
            {
                currentItemIcon = SimpleRecipeIconFactory.InstantiateRecipeItemIcon(iconArea, recipe.DefaultItem);
                recipeNameText.text = recipe.Name;
                descriptionText.text = recipe.DefaultItem.Description;
                // Cooking recipes get the cooking level label; every other type gets the making
                // label.
                levelHeaderText.text = recipe.RecipeType == RecipeType.Cooking ? "料理Lv." : "製作Lv.";
                levelText.text = recipe.Exp.ToString();
            }
            else
            {
                currentItemIcon = SimpleRecipeIconFactory.InstantiateUnknownRecipeItemIcon(iconArea, recipe.DefaultItem);
                recipeNameText.text = "？？？";
                levelHeaderText.text = string.Empty;
                levelText.text = string.Empty;
                descriptionText.text = string.Empty;
            }
            
            RefreshDetailButton(recipe);
            // Back button appears only for learned recipes with earlier recipes in the model's
            // history.
            leftButton.gameObject.SetActive(hasRecipe && SceneModel.FindModel<CreationPageModel>().GetRecipeHistoryCount() > 0);
        }

        /// <summary>
        /// Runs synchronously; Initialize leaves the panel blank until the first Refresh.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Initialize();
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            
            leftButton.OnClick(_ =>
            {
                creationModel.DequeueRecipe();
            }, 0.5f);

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
        
        /// <summary>
        /// Holds the details button's current click subscription; it stays null until a learned
        /// recipe is refreshed.
        /// </summary>
        private UniRx.CompositeDisposable disposable;
        private void RefreshDetailButton(RecipeEntity recipe)
        {
            bool hasRecipe = recipe.HasRecipe();
            detailButton.gameObject.SetActive(hasRecipe);
            // For unlearned recipes the return keeps the earlier subscription, but the button is
            // hidden by then.
            if (!hasRecipe)
                return;
            // Previous click handler is disposed so the button never opens the dialog for a stale
            // recipe.
            disposable?.Dispose();
            disposable = new UniRx.CompositeDisposable();
            detailButton.OnClickDisposables(async _ =>
            {
                // A new ability dialog is deployed on each click and replaces the stored
                // reference.
                _creationResultDetailDialog = await DialogPrefabCache.Instance.DeployItemAbilityDetailDialog(this, null);
                // The recipe is captured by the click handler, so the dialog always shows the
                // result item of the recipe this binding was made for.
                ItemAbilityDetailDialog.ShowParameter param = new ItemAbilityDetailDialog.ShowParameter
                {
                    Item = recipe.DefaultItem
                };
                _creationResultDetailDialog.Show(param);
            }, disposable, 0.5f);
        }
    }
}
