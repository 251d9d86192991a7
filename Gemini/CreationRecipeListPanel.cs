/*
 * Shows a scrollable recipe list and a sort/filter control, both taken from a shared prefab cache,
 * and passes the user's choices to the scene's CreationPageModel. OnDeploy must run before
 * Refresh, because it creates the list that Refresh clears and fills. The display-count dropdown
 * and icon clicks report to the model, and each Refresh selects the first visible recipe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Gemini.Quest;
using Gemini.Resource.Cache;
using Gemini.Tutorial;

namespace Gemini
{
    public class CreationRecipeListPanel : DeployableComponentBase
    {
        [SerializeField] private Text headerText;
        [SerializeField] private Dropdown dropDown;
        [SerializeField] private RectTransform recipeListRoot;

        RecipeList _recipeList;
        ListFilterComponent _listFilter;
        public ListFilterComponent ListFilter => _listFilter;
        ItemAbilityDetailDialog _cookingDetailDialog;


        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // レシピリストをデプロイ
            if (_recipeList == null)
            {
                // The list width follows the root's current rect, so the icons fit inside the
                // container.
                var recipeListLayout = new ListLayoutOption
                {
                    Width = (int)recipeListRoot.rect.width
                };
                // The null check means later deploys reuse this list instead of creating another
                // one.
                _recipeList = await ListPrefabCache.Instance.DeployRecipeList(this, recipeListLayout, recipeListRoot);
                // An alpha of 0 makes the list background fully transparent.
                _recipeList.SetBackgroundColor(new Color(1, 1, 1, 0));
            }

            var creationModel = SceneModel.FindModel<CreationPageModel>();

            // 表示数
            dropDown.ObserveEveryValueChanged(d => d.value)
                .Subscribe(index =>
                {
                    // The option label itself is the count, so a label of "20" sets 20 rows.
                    // int.Parse throws if a label is not numeric.
                    var value = int.Parse(dropDown.options[index].text);
                    creationModel.ChangeNumberOfDisplay(value);
                })
                .AddTo(this);

            _listFilter = await ListPrefabCache.Instance.DeployListFilter(
                this,
                new LayoutOption { MarginLeft = 334, MarginTop = 62 },
                transform);
            // RecipeType.defaults maps to DefaultRecipe, and every other recipe type maps to
            // SpeRecipe.
            var playerType = creationModel.recipeType == RecipeType.defaults ? PlayerDataType.DefaultRecipe : PlayerDataType.SpeRecipe;
            _listFilter.Reset(playerType);
        }

        public void ChangeHeader(string header)
        {
            headerText.text = header;
        }

        public async Task Refresh(IEnumerable<RecipeEntity> recipes)
        {
            var creationModel = SceneModel.FindModel<CreationPageModel>();

            _recipeList.Clear();

            var firstTime = false;
            foreach (var recipe in recipes)
            {
                // A hidden recipe gets no icon and can never become the automatic first selection.
                if (recipe.DefaultItem.IsShow() == false) continue;

                var icon = _recipeList.AddIcon(recipe);
                icon.UseWideFrameOnSelect = true;
                icon.OnClick = _recipe =>
                {
                    // The list marks the selection by the recipe Id as a string, and the page
                    // model receives the recipe object.
                    _recipeList.Select(_recipe.Id.ToString());
                    creationModel.SelectRecipe(_recipe, true);
                };
                icon.DetailButton.OnClick(async _ =>
                {
                    // A dialog is deployed on every press, and the field keeps only the latest
                    // one.
                    _cookingDetailDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployItemAbilityDetailDialog(this);
                    var parameter = new ItemAbilityDetailDialog.ShowParameter
                    {
                        Item = recipe.DefaultItem
                    };
                    _cookingDetailDialog.Show(parameter);
                });

                // Only the first visible recipe is auto-selected. For recipes [A hidden, B, C], B
                // is selected, and an all-hidden input leaves nothing selected.
                if (!firstTime)
                {
                    _recipeList.Select(recipe.Id.ToString());

                    creationModel.SelectRecipe(recipe, true);
                    firstTime = true;
                }
            }
            _recipeList.ScrollToTop();
        }

        public override void OnUndeploy()
        {
        }

        public Action<PlayerDataSortType> OnApplySort;
        public Action<IEnumerable<PlayerDataFilterType>> OnApplyFilters;
    }
}
