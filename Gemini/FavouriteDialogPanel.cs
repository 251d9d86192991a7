/*
 * Lists the player's units in a single-select grid so one can be picked as the favourite, with the
 * current favourite marked. Deploying the panel builds the list and, once per deploy cycle, a sort
 * and filter bar whose choices feed back into the list. Clicking a unit loads its abilities and
 * opens a change component, created on first use, that is given the current favourite and the
 * picked unit. The component also receives ChangedClose, which forwards its result to the OnClose
 * callback set by the owning dialog and then hides that dialog.
 */
using Gemini.Resource.Cache;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using static GeServerAgent.ServerProvider.Model;

namespace Gemini
{
    public class FavouriteDialogPanel : DialogPanelBase<FavouriteDialog, FavouriteDialog.ShowParameterType>
    {
        [SerializeField] private FavouriteUnitChangeComponent favouriteUnitChangeComponentPrefab;
        private FavouriteUnitChangeComponent _favouriteUnitChangeComponent;

        [SerializeField] private Button _cancelButton;

        private WrapUnitList _unitList;
        private ListFilterComponent _listFilterComponent;

        /// <summary>
        /// Resident共通のMonoBehaviourライフサイクル
        /// </summary>
        public override bool UseDialogFrame => true;
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "お気に入り登録";
            // Plays the button sound and hides the parent dialog without calling OnClose.
            _cancelButton.onClick.AddListener(() =>
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                _parentDialog.Hide();
            });

            ListLayoutOption listLayoutOption = new ListLayoutOption()
            {
                Width = 905,
                Height = 320,
                MarginLeft = 45,
                MarginTop = 125,
                MarginRight = 50,
                MarginBottom = 37,
                SpacingScrollbarForSide = 12
            };
            _unitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployWrapUnitList(this, listLayoutOption);
            _unitList.IsMultiSelectable = false;
            _unitList.ListBody.GridLayoutGroup.childAlignment = TextAnchor.UpperCenter;

            var favouriteUnit = GeServerAgent.ServerProvider.Model.Unit.GetFavoriteUnit();
            var units = GeServerAgent.ServerProvider.Model.Unit.GetSimpleUnitsForFavorite();
            foreach (var data in _unitList.InitializeUnits(units, WrapUnitListViewData.UsingSituationEnum.Gallery, false))
            {
                // Marks the unit whose UnitId matches the current favourite's UnitId.
                data.IsFavourite = data.Unit.UnitId.Value == favouriteUnit.UnitId.Value;
                // Each iteration's handler captures its own data, so a click acts on the unit that
                // was clicked.
                data.OnClick = async (d) =>
                {
                    GeServerAgent.ServerProvider.Model.Unit.SetUnitAbilities(data.Unit);
                    await FavouriteChange(data.Unit);
                };
                data.IsLongClickable = false;
            }

            // The filter bar is created only while no reference is held; OnPanelUndeploy clears it
            // so a redeploy builds a new one wired to the new list.
            if (_listFilterComponent == null)
            {
                _listFilterComponent = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption() { MarginLeft = 665, MarginTop = 56 });
                _listFilterComponent.Reset(PlayerDataType.UnitAlbum);
                _listFilterComponent.OnApplySort = OnApplyUnitSort;
                _listFilterComponent.OnApplyFilters = _unitList.ApplyFilters;
            }
        }

        public void InitializeUnitList()
        {
            // Passes this class's name as the key and RarityDesc as the default sort type.
            var sortType = _listFilterComponent.GetCurrentSortType(GetType().Name, PlayerDataSortType.RarityDesc);
            OnApplyUnitSort(sortType);
        }

        public async Task FavouriteChange(UnitEntity unit)
        {
            if (_favouriteUnitChangeComponent == null)
            {
                // Created on the first click and reused afterwards; SetActive(true) shows it again
                // on every later click.
                _favouriteUnitChangeComponent = await favouriteUnitChangeComponentPrefab.Deploy(favouriteUnitChangeComponentPrefab, this, new LayoutOption());
            }
            _favouriteUnitChangeComponent.gameObject.SetActive(true);

            var favoriteUnit = GeServerAgent.ServerProvider.Model.Unit.GetFavoriteUnit();
            _favouriteUnitChangeComponent.Initialize(favoriteUnit, unit, ChangedClose, OnChange);
        }

        public Action<HomeUnitEntity> OnClose { get; set; }

        public Func<HomeUnitEntity, HomeUnitEntity> OnChange { get; set; }

        public void ChangedClose(HomeUnitEntity homeUnitInfo)
        {
            OnClose?.Invoke(homeUnitInfo);
            if (_parentDialog != null)
            {
                _parentDialog.Hide();
            }
        }

        private void OnApplyUnitSort(PlayerDataSortType sortType)
        {
            // The sort keys are name ascending and battle attribute, followed by the chosen type.
            _unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.BattleAttribute, sortType });
        }

        public void Reset()
        {
            // Returns the list to its top and clears any selection.
            _unitList.ScrollToTop();
            _unitList.UnselectAll();
        }

        protected override void OnPanelUndeploy()
        {
            _listFilterComponent = null;
        }
    }
}
