/*
 * Builds the picture-book unit grid. OnDeploy applies the wide-screen layout, deploys a
 * single-select wrap list and, once per deployment, a sort and filter control wired back to that
 * list. UnitListInitialize applies the stored sort, fills the list with picture-book units and
 * makes only units with a level above zero pressable. A press passes the unit to
 * UpdUnitFriendship, clears its new mark and publishes it through PictureBookModel.SelectedUnit.
 * OnDeploy must run before UnitListInitialize, because that method uses both deployed components,
 * and Bind must supply the model before any press.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using ServerProvider = GeServerAgent.ServerProvider;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using Gemini.Office;

namespace Gemini
{
    /// <summary>
    /// 図鑑のメインビューを表示する。
    /// </summary>
    public class PictureBookMainPanel : DeployableComponentBase
    {
        /// <summary>
        /// Set by Bind; each entry's click handler writes the pressed unit into it, so it must be
        /// bound before the list is used.
        /// </summary>
        PictureBookModel _pictureBookModel;
        WrapUnitList _unitList;
        ListFilterComponent _listFilterComponent;
        PictureBookCommandPanel _pictureBookCommandPanel;

        const double UnitsInitializeInterval = 16;

        public override bool UseFrameWindow { get { return true; } }

        public void Bind(SceneModel model, PictureBookModel pictureBookModel)
        {
            _pictureBookModel = pictureBookModel;
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On wider screens the panel gets the wide-screen scale and is shifted 405 units left.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, new Vector3(-405, 0, 0), null, null);
            }

            var option = new ListLayoutOption()
            {
                Width = 1030,
                MarginLeft = 40,
                MarginTop = 110,
                MarginBottom = 37,
                SpacingScrollbarForSide = 12,
            };

            _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, option);
            _unitList.IsMultiSelectable = false;

            // The null check keeps the filter from being deployed twice; OnUndeploy clears the
            // field, so the next deploy creates and wires a fresh one.
            if (_listFilterComponent == null)
            {
                _listFilterComponent = await ListPrefabCache.Instance.DeployListFilter(this, new LayoutOption()
                {
                    MarginLeft = 785,
                    MarginTop = 39
                });

                _listFilterComponent.Reset(PlayerDataType.UnitAlbum);
                _listFilterComponent.OnApplySort = ApplyUnitSort;
                // Filters go straight to the list, while sorting goes through ApplyUnitSort so
                // each entry's SortType follows the chosen key.
                _listFilterComponent.OnApplyFilters = _unitList.ApplyFilters;
            }

        }

        public IEnumerator UnitListInitialize()
        {
            // Falls back to RarityDesc when nothing is stored under this class's name.
            var sortType = _listFilterComponent.GetCurrentSortType(GetType().Name, PlayerDataSortType.RarityDesc);
            ApplyUnitSort(sortType);

            var tabMenuModel = SceneModel.FindModel<OfficePageModel>().TabMenu;

            var unitEntities = ServerProvider.Model.Unit.GetSimpleUnitsForPictureBook(); 

            var unitData = _unitList.InitializeUnits(unitEntities, WrapUnitListViewData.UsingSituationEnum.Gallery);

            foreach (var entry in unitData)
            {
                // Level 0 entries are listed but not pressable; GetExistUnitList uses the same
                // level test.
                entry.ButtonIntertractable = 0 < entry.Unit.Level;
                entry.SortType = sortType;
                entry.IsNew = tabMenuModel.IsUnitNewInPictureBook(entry.Unit.UnitId.Value, entry.Unit.CreatedAt);
                entry.OnClick = (d) =>
                {
                    ServerProvider.Model.Unit.UpdUnitFriendship(d.Unit);
                    tabMenuModel.SetUnitInPictureClicked(d.Unit);
                    _pictureBookModel.SelectedUnit = d.Unit;
                    // The flag is cleared on the entry itself and SetDirty redraws it without
                    // rebuilding the list.
                    d.IsNew = false;
                    d.SetDirty();
                };
                entry.IsLongClickable = false;
            }

            // All work above runs synchronously; the coroutine only waits one frame before
            // finishing.
            yield return null;
        }

        /// <summary>
        /// Returns the same level-above-zero units that UnitListInitialize made pressable.
        /// </summary>
        public List<UnitEntity> GetExistUnitList()
        {
            return _unitList.GetAllData()
                            .Where(data => 0 < data.Unit.Level)
                            .Select(data => data.Unit)
                            .ToList();
        }

        public void Reset()
        {
            _unitList.ScrollToTop();
            _unitList.UnselectAll();
        }

        public override void OnUndeploy()
        {
            _listFilterComponent = null;
        }

        public void SetCommandPanelInstance(PictureBookCommandPanel pictureBookCommandPanel)
        {
            _pictureBookCommandPanel = pictureBookCommandPanel;
        }

        protected virtual void ApplyUnitSort(PlayerDataSortType sortType)
        {
            // The chosen key is passed along with name-ascending and battle-attribute keys.
            _unitList.ApplyMutipleSort(PlayerDataSortType.NameAsc, PlayerDataSortType.BattleAttribute, sortType);
            // Entries carry the sort type too, matching what UnitListInitialize sets on newly
            // created entries.
            foreach (var data in _unitList.GetAllData())
            {
                data.SortType = sortType;
            }
        }
    }
}
