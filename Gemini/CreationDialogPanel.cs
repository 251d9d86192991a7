/*
 * Drives the recipe list screen for creating and disassembling, kept in sync through the
 * CreationPageModel found in the scene model. It deploys a list panel, a pager and a detail panel,
 * and deploys a creation or disassembly panel the first time one is requested. Recipes are fetched
 * from RecipeService, filtered by the list's filter choices, sorted, cut into pages of
 * _currentPageSize and handed to the list panel. Filter, sort and page-size changes end in
 * RefreshRecipeEntityList, and page changes end in ShowRecipeList. Model events for recipe
 * selection, list refresh and closing are relayed to the sub-panels and the parent dialog.
 * Refreshing reads _pager and _listPanel, which are only set in OnPanelDeploy, so that must finish
 * first.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
#pragma warning disable 0649
    public class CreationDialogPanel : DialogPanelBase<CreationDialog, CreationDialog.ShowParameter>
    {
        /// <summary>
        /// Rows per page until the model reports another display count.
        /// </summary>
        private const int defaultPageSize = 10;

        public override bool UseDialogFrame
        {
            get
            {
                return false;
            }
        }

        /// <summary>リストパネルPrefab</summary>
        [SerializeField]
        CreationRecipeListPanel listPanelPrefab;
        /// <summary>リストパネル</summary>
        CreationRecipeListPanel _listPanel;

        /// <summary>詳細パネルPrefab</summary>
        [SerializeField]
        CreationRecipeDetailPanel detailPanelPrefab;
        /// <summary>詳細パネル</summary>
        CreationRecipeDetailPanel _detailPanel;

        /// <summary>作成パネルPrefab</summary>
        [SerializeField]
        CreationRecipeCreationPanel creationPanelPrefab;
        /// <summary>作成パネル</summary>
        CreationRecipeCreationPanel _creationPanel;

        /// <summary>分解パネルPrefab</summary>
        [SerializeField]
        CreationRecipeDisassemblePanel disassemblePanelPrefab;
        /// <summary>分解パネル</summary>
        CreationRecipeDisassemblePanel _disassemblePanel;

        [SerializeField] private BackgroundImageSetting creationBackgroundImageSetting;
        [SerializeField] private BackgroundImageSetting disassembleBackgroundImageSetting;
        [SerializeField] private Image backgroundImage;

        /// <summary>
        /// Created once in OnPanelDeploy; each page change it reports calls OnChangePage.
        /// </summary>
        private Pager _pager;
        /// <summary>現在のページ表示数</summary>
        private int _currentPageSize;

        private RecipeType _recipeType;
        /// <summary>
        /// Full filtered and sorted result of the last refresh, from which ShowRecipeList slices
        /// each page.
        /// </summary>
        private List<RecipeEntity> _filtedAndSortedRecipes;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 16:9より横幅の長い機種の場合、UI倍率を調整
            if (ScreenUtil.ScreenIsWiderAspectThan(16,9))
            {
                // Only screens wider than 16:9 are rescaled; 16:9 and narrower screens keep their
                // scale.
                transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // Each sub-panel is deployed only once, so later deploys reuse it and skip the wiring
            // inside the guard.
            if (null == _listPanel)
            {
                LayoutOption option = new LayoutOption();
                option.UseCenterAnchor = true;
                option.MarginTop = 0;
                option.Width = 1280;
                option.Height = 720;
                _listPanel = await listPanelPrefab.Deploy(listPanelPrefab, this, option);

                // ListFilterイベント登録
                _listPanel.ListFilter.OnApplyFilters = OnApplyFilters;
                _listPanel.ListFilter.OnApplySort = OnApplySort;
            }

            // ページャーを配置
            CreationPageModel creationModel = this.SceneModel.FindModel<CreationPageModel>();
            if (null == _pager)
            {
                _pager = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployPager(this, new LayoutOption()
                {
                    MarginLeft = 152,
                    MarginTop = -255,
                    UseCenterAnchor = true
                });

                _pager.ActivateHeadTailButton(true);
                _currentPageSize = defaultPageSize;
                _pager.OnPageChange = OnChangePage;
                // The page-size subscription is made only together with the pager, so it is
                // registered once, and AddTo ties its disposal to this component.
                creationModel.OnChangeNumberOfDisplay.Subscribe(OnChangePageSize).AddTo(this);
            }
            // The model's subject keeps no value, so this pushes the current size straight to the
            // subscriber above, which stores it and refreshes the list.
            creationModel.ChangeNumberOfDisplay(_currentPageSize);

            // 詳細パネルを配置
            if (null == _detailPanel)
            {
                LayoutOption option = new LayoutOption();
                option.UseCenterAnchor = true;
                option.MarginTop = 0;
                option.Width = 1280;
                option.Height = 720;
                _detailPanel = await detailPanelPrefab.Deploy(detailPanelPrefab, this, option);
            }

            // The ?? turns a missing setting into a completed task, because awaiting the null that
            // ?. yields would throw. Both preloads finish before the model events are wired.
            await (creationBackgroundImageSetting?.Preload() ?? Task.CompletedTask);
            await (disassembleBackgroundImageSetting?.Preload() ?? Task.CompletedTask);

            creationModel.OnCloseDialog.Subscribe(_ =>
            {
                Hide();
            }).AddTo(this);

            // A selected recipe always reaches the detail panel, but reaches the creation and
            // disassembly panels only if they have been deployed.
            creationModel.OnSelectRecipe.Subscribe(recipe =>
            {
                _detailPanel.Refresh(recipe);
                _creationPanel?.Refresh(recipe);
                _disassemblePanel?.Refresh(recipe);
            }).AddTo(this);

            creationModel.OnRefreshList.Subscribe(_ =>
            {
                // Going through -1 first makes the final assignment of 1 a change of value even
                // when page 1 is already current.
                _pager.CurrentPage = -1;
                _pager.CurrentPage = 1;
            }).AddTo(this);

            // ダイアログ表示前にCreationPageModelのCurrentSelectRecipeがnullでない場合は詳細表示を補充する
            if (null != creationModel.CurrentSelectRecipe)
            {
                _detailPanel.Refresh(creationModel.CurrentSelectRecipe);
            }
        }

        public void InitializeCreationList(RecipeType recipeType)
        {
            _recipeType = recipeType;
            RefreshRecipeEntityList();
        }

        //---------------------------
        //      Filter & Sort
        //---------------------------

        public void OnApplyFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            RefreshRecipeEntityList();
        }

        public void OnApplySort(PlayerDataSortType sortType)
        {
            RefreshRecipeEntityList();
        }

        //---------------------------
        //      Pager制御
        //---------------------------
        void OnChangePageSize(int pageSize)
        {
            _currentPageSize = pageSize;
            RefreshRecipeEntityList();
        }

        /// <summary>
        /// Fetches all recipes for the model's recipe type, filters and sorts them, and recomputes
        /// the page count. It keeps the current page if that is still in range, otherwise it goes
        /// to page 1, and then shows that page. It is async void, so callers cannot await it.
        /// </summary>
        private async void RefreshRecipeEntityList()
        {
            CreationPageModel creationModel = this.SceneModel.FindModel<CreationPageModel>();
            List<RecipeEntity> recipes = await RecipeService.Instance.GetAllRecipes(creationModel.recipeType);
            // ToList runs the lazy filter and sort once, so later page slices do not query
            // material counts again.
            _filtedAndSortedRecipes = GetFiltedAndSortedRecipes(recipes).ToList();
            // The float casts avoid integer division. Example: 23 recipes at 10 per page give
            // ceil(2.3) = 3 pages, while 0 recipes give 0 pages, and pageNo then stays 1.
            int maxPage = Mathf.CeilToInt((float)_filtedAndSortedRecipes.Count / (float)_currentPageSize);
            _pager.MaxPage = maxPage;
            int pageNo = 1;
            // 選択ページページのレイアウトを作り直し、指定ページへ移行する
            if (_pager.CurrentPage <= maxPage && _pager.CurrentPage >= 1)
            {
                pageNo = _pager.CurrentPage;
            }
            _pager.SwitchPageTo(pageNo, false);
            ShowRecipeList(pageNo);
        }

        IEnumerable<RecipeEntity> GetFiltedAndSortedRecipes(IEnumerable<RecipeEntity> recipes)
        {
            // Filtering runs first, so only the kept recipes are ordered.
            return SortRecipeEntityList(GetFiltedRecipeEntityList(recipes));
        }

        void OnChangePage(int pageNo)
        {
            ShowRecipeList(pageNo);
        }

        private async void ShowRecipeList(int pageNo)
        {
            // Page n covers items (n-1)*size to n*size-1. For example, page 3 at 10 per page skips
            // 20 and takes up to 10, and the last page may be shorter.
            IEnumerable<RecipeEntity> displayRecipes =
                    _filtedAndSortedRecipes.Skip((_pager.CurrentPage - 1) * _currentPageSize).Take(_currentPageSize);
            await _listPanel.Refresh(displayRecipes);
        }

        IEnumerable<RecipeEntity> GetFiltedRecipeEntityList(IEnumerable<RecipeEntity> recipes)
        {
            // A null filter set returns recipes unfiltered. An empty set still goes through the
            // conditions below, which then keep everything.
            IEnumerable<PlayerDataFilterType> filters = _listPanel.ListFilter.CurrentPlayerDataFilterTypes;

            if (filters == null)
            {
                return recipes;
            }

            // Filter values that are not one of these six categories add nothing here. If none is
            // chosen, the type condition accepts every recipe.
            List<AccessoryType> avaliableTypes = new List<AccessoryType>();
            foreach (PlayerDataFilterType type in filters)
            {
                switch (type)
                {
                    case PlayerDataFilterType.Neckless:
                        avaliableTypes.Add(AccessoryType.NECKLEST);
                        break;

                    case PlayerDataFilterType.Earrings:
                        avaliableTypes.Add(AccessoryType.EARRINGS);
                        break;

                    case PlayerDataFilterType.Bracelet:
                        avaliableTypes.Add(AccessoryType.BRACELET);
                        break;

                    case PlayerDataFilterType.FingerRing:
                        avaliableTypes.Add(AccessoryType.RING);
                        break;

                    case PlayerDataFilterType.HairOrnament:
                        avaliableTypes.Add(AccessoryType.HAIR_ORNAMENT);
                        break;

                    // 武器
                    case PlayerDataFilterType.Weapon:
                        avaliableTypes.Add(AccessoryType.WEAPON);
                        break;
                }
            }

            List<System.Func<RecipeEntity, bool>> whereConditions = new List<System.Func<RecipeEntity, bool>>();
            // Once any category is chosen, recipes without a result accessory type are dropped.
            // For example, Earrings plus Weapon keeps only results of type EARRINGS or WEAPON.
            whereConditions.Add(r => (avaliableTypes.Count == 0 || (r.ResultAccessoryType.HasValue && avaliableTypes.Contains(r.ResultAccessoryType.Value))));

            // At most one of these four branches applies. Material sufficiency is used when
            // exactly one of EnoughRecipe/NotEnoughRecipe is chosen. Otherwise the
            // HasRecipe/HasNotRecipe pair is checked the same way, and choosing both of a pair
            // adds no condition.
            if (filters.Contains(PlayerDataFilterType.EnoughRecipe) && !filters.Contains(PlayerDataFilterType.NotEnoughRecipe))
            {
                whereConditions.Add(r => EnoughMaterial(r));
            }
            else if (!filters.Contains(PlayerDataFilterType.EnoughRecipe) && filters.Contains(PlayerDataFilterType.NotEnoughRecipe))
            {
                whereConditions.Add(r => !EnoughMaterial(r));
            }
            else if (filters.Contains(PlayerDataFilterType.HasRecipe) && !filters.Contains(PlayerDataFilterType.HasNotRecipe))
            {
                whereConditions.Add(r => r.HasRecipe());
            }
            else if (!filters.Contains(PlayerDataFilterType.HasRecipe) && filters.Contains(PlayerDataFilterType.HasNotRecipe))
            {
                whereConditions.Add(r => !r.HasRecipe());
            }

            // A recipe is kept only if every condition holds. Where is lazy, so the conditions run
            // when the result is enumerated.
            return recipes.Where(r => whereConditions.All(c => c.Invoke(r)));
        }

        /// <summary>
        /// リストのソート
        /// </summary>
        /// <returns></returns>
        IEnumerable<RecipeEntity> SortRecipeEntityList(IEnumerable<RecipeEntity> recipes)
        {
            // The key passed to GetCurrentSortType joins this class name and the recipe type, so
            // each recipe type is looked up separately, with CreationTimeAsc as the fallback.
            PlayerDataSortType sortType = _listPanel.ListFilter.GetCurrentSortType(GetType().Name+_recipeType.ToString(), PlayerDataSortType.CreationTimeAsc);
            IEnumerable<RecipeEntity> sortedRecipes;
            switch (sortType)
            {
                case PlayerDataSortType.CreationTimeAsc:
                    sortedRecipes = recipes.OrderBy((recipe) => recipe.RequiredSecond).ToList();
                    break;

                case PlayerDataSortType.CreationTimeDesc:
                    sortedRecipes = recipes.OrderByDescending((recipe) => recipe.RequiredSecond).ToList();
                    break;

                case PlayerDataSortType.QuantityAsc:
                    sortedRecipes = recipes.OrderBy((recipe) => recipe.DefaultItem.Quantity).ToList();
                    break;

                case PlayerDataSortType.QuantityDesc:
                    sortedRecipes = recipes.OrderByDescending((recipe) => recipe.DefaultItem.Quantity).ToList();
                    break;

                case PlayerDataSortType.NameAsc:
                    sortedRecipes = recipes.OrderBy((recipe) => recipe.Name).ToList();
                    break;

                // Sort types without a case keep the filtered order.
                default:
                    sortedRecipes = recipes;
                    break;
            }

            // 解放済みを前方へ，作成可能ならさらに前方へ
            return sortedRecipes.OrderBy((recipe) => recipe.HasRecipe() ? 0 : 1).OrderByDescending((recipe) => EnoughMaterial(recipe) && recipe.HasRecipe());
        }

        /// <summary>
        /// 素材が十分か判定
        /// </summary>
        /// <param name="recipe"></param>
        /// <returns></returns>
        bool EnoughMaterial(RecipeEntity recipe)
        {
            // Starts true, so a recipe with no materials counts as having enough. The loop stops
            // at the first material whose free quantity is below the required quantity.
            bool isEnough = true;
            foreach (RecipeEntity.Material material in recipe.MaterialList)
            {
                isEnough = ItemService.Instance.GetFreeQuantity(material.item.ItemType,
                    material.item.Id,
                    material.accessoryPlusValue) >= material.requiredQuantity;
                if (false == isEnough)
                {
                    break;
                }
            }
            return isEnough;
        }

        /// <summary>
        /// Dialogが開くときに作成/分解ボタンから飛ばれるので、その時にどっちなのかを受け取ってパネル作る
        /// </summary>
        public async Task OnShowPanel(bool IsCreation)
        {
            // Each sub-panel is deployed on its first request only. The background sprite and list
            // header are set at that moment, not on later shows.
            if (IsCreation)
            {
                if (null == _creationPanel)
                {
                    CreationRecipeCreationPanel creationPanel = await creationPanelPrefab.Deploy(creationPanelPrefab, this, new LayoutOption()
                    {
                        UseCenterAnchor = true,
                        MarginTop = 0,
                        Width = 1280,
                        Height = 720
                    });

                    _creationPanel = creationPanel;

                    backgroundImage.sprite = creationBackgroundImageSetting?.GetCachedSprite();

                    _listPanel.ChangeHeader("レシピ一覧");
                }
                CreationPageModel model = this.SceneModel.FindModel<CreationPageModel>();
                // Only the creation panel is refreshed here with an already selected recipe; the
                // disassembly panel receives recipes through the OnSelectRecipe subscription.
                if (null != model.CurrentSelectRecipe)
                {
                    _creationPanel.Refresh(model.CurrentSelectRecipe);
                }
            }
            else
            {
                if (null == _disassemblePanel)
                {
                    var disassemblePanel = await disassemblePanelPrefab.Deploy(disassemblePanelPrefab, this, new LayoutOption()
                    {
                        UseCenterAnchor = true,
                        MarginTop = 0,
                        Width = 0,
                        Height = 720
                    });

                    _disassemblePanel = disassemblePanel;

                    backgroundImage.sprite = disassembleBackgroundImageSetting?.GetCachedSprite();

                    _listPanel.ChangeHeader("一覧");
                }
            }
        }

        private void Hide()
        {
            _parentDialog.Hide();
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
