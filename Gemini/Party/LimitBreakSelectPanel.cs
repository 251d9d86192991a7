/*
 * Lists the player's units whose UncapCount is still below UnitService.EvolutionUncapCount so one
 * can be picked for limit break, and passes each pick to the PartyPageModel's LimitBreakPanel.
 * OnDeploy must run first. It creates the wrap list and the filter once, then wires the filter's
 * sort and filter callbacks back into this panel and the list. InitializeUnitList fills the list,
 * flags each row by whether limit break is possible and material suffices, and sorts through
 * OnApplySort. RefreshUnit updates one existing row in place after its unit changes.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Gemini.Party
{
    public class LimitBreakSelectPanel : DeployableComponentBase
    {
        private LineOrnament _lineOrnament;

        public WrapUnitList _unitList;
        protected const int listWidth = 760;
        protected const int listMarginTop = 100;
        protected const int listMarginBottom = 0;
        protected const int listMarginLeft = 27;

        public ListFilterComponent _listFilter;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default aspect the whole panel is rescaled by
            // ScreenUtil.SCALE_FOR_WIDE_SCREEN and moved; otherwise it keeps its prefab scale and
            // position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, null, new Vector2(92f, 65f), new Vector2(826.3f, 0f));
            }

            var listLayoutOption = new ListLayoutOption()
            {
                Width = 753,
                Height = 380,
                MarginTop = 140,
                MarginLeft = 30,
                UseCenterAnchor = true
            };

            // The list and filter are created only on the first deploy and reused afterwards,
            // while the two callbacks below are reassigned on every deploy.
            if (null == _unitList)
            {
                _unitList = await Resource.Cache.ListPrefabCache.Instance.DeployWrapUnitList(this, listLayoutOption);
            }

            if (null == _listFilter)
            {
                _listFilter = await Resource.Cache.ListPrefabCache.Instance.DeployListFilter(this, new LayoutOption
                {
                    MarginLeft = 505,
                    MarginTop = 165,
                    UseCenterAnchor = true
                }, transform);

                // Reset with the Unit data type runs only when the filter is first created, not on
                // later deploys.
                _listFilter.Reset(PlayerDataType.Unit);
            }

            // Sort changes go through OnApplySort so the limit-break grouping key is reapplied
            // with the chosen sort; filter changes go straight to the list.
            _listFilter.OnApplySort = this.OnApplySort;
            _listFilter.OnApplyFilters = _unitList.ApplyFilters;
        }

        /// <summary>
        /// Rebuilds the list from scratch in single-select mode, scrolled to the top; it reads
        /// _unitList and _listFilter, so OnDeploy must have run.
        /// </summary>
        public void InitializeUnitList()
        {
            _unitList.Clear();
            _unitList.IsMultiSelectable = false;
            _unitList.ScrollToTop();

            // The current sort type is looked up under this class's name.
            var sortType = _listFilter.GetCurrentSortType(GetType().Name);

            var partyModel = this.SceneModel.FindModel<PartyPageModel>();

            // ステータスが上限に達してないユニットを取得
            var units = Model.Unit.GetAllUnits()
                                  .Where(u => u.UncapCount < UnitService.EvolutionUncapCount);

            // A row is disabled unless CanDoLimitBreak passes and material is enough; for example,
            // a unit that can limit break but lacks material is disabled with
            // IsEnouphLimitBreakMaterial false, which the sort turns into key 1.
            var datas = _unitList.InitializeUnits(units, WrapUnitListViewData.UsingSituationEnum.LimitBreak);

            foreach (var data in datas)
            {
                data.SortType = sortType;
                bool isEnoughMaterial = LimitBreakService.Instance.IsEnoughMaterial(data.Unit);
                data.ShowAsDisabled = !(LimitBreakService.Instance.CanDoLimitBreak(data.Unit) && isEnoughMaterial);
                data.IsEnouphLimitBreakMaterial = isEnoughMaterial;
                // Clicking a row shows the unit in the LimitBreakPanel and selects it in the list
                // by its PlayerUnitId string; disabled rows get this handler too.
                data.OnClick = d =>
                {
                    partyModel.LimitBreakPanel.SelectUnit(d.Unit);
                    _unitList.Select(d.Unit.PlayerUnitId.Value.ToString());
                };
            }

            // Sorting runs once after every row has its flags, because the grouping key reads
            // IsEnouphLimitBreakMaterial.
            OnApplySort(sortType);
        }

        /// <summary>
        /// 指定されたユニットを選択し、詳細を表示
        /// </summary>
        public void SelectFirstUnit(UnitEntity targetUnitEntity)
        {
            // A null unit leaves the selection unchanged; otherwise the same two steps as a row
            // click are done.
            if (targetUnitEntity != null)
            {
                var partyModel = this.SceneModel.FindModel<PartyPageModel>();
                partyModel.LimitBreakPanel.SelectUnit(targetUnitEntity);
                _unitList.Select(targetUnitEntity.PlayerUnitId.Value.ToString());
            }
        }

        /// <summary>
        /// ソート時の挙動
        /// 第1ソート:並び順で指定された相違等
        /// 第２ソート:名前順
        /// 第３ソート:Lv順
        /// 第4ソート:並び順で指定された相違等と同じソート処理（こうする事で外部から持ってくるとしても動作が変わらないようにしている）
        /// </summary>
        /// <param name="sortType"></param>
        private void OnApplySort(PlayerDataSortType sortType)
        {
            // The sort type is written onto every row before sorting, including rows built earlier
            // by InitializeUnitList.
            foreach (var data in _unitList.GetAllData())
            {
                data.SortType = sortType;
            }

            // Rows get key 0 when limit break is possible with enough material, 1 when possible
            // but material is short, and 2 when CanDoLimitBreak fails, so OrderBy puts usable
            // units first; name, level and the chosen sort type are passed alongside.
            _unitList.ApplyMutipleSort(
                new PlayerDataSortType[] { PlayerDataSortType.NameAsc, PlayerDataSortType.LevelDesc, sortType },
                list => list.OrderBy(data => {
                    var unitData = (WrapUnitListViewData)data;
                    // ステータス上限、または経験値上限に達しているもの
                    if (!LimitBreakService.Instance.CanDoLimitBreak(unitData.Unit))
                    {
                        return 2;
                    }
                    // 必要素材不足
                    if (!unitData.IsEnouphLimitBreakMaterial)
                    {
                        return 1;
                    }
                    // 上記以外
                    return 0;
                })
            );
        }

        public override void OnUndeploy()
        {
            // Only the ornament reference is dropped; the list and filter are kept for the next
            // deploy.
            _lineOrnament = null;
        }

        public void RefreshUnit(UnitEntity unit)
        {
            if (_unitList != null)
            {
                // Nothing happens before the list exists or when the unit has no row, such as a
                // unit left out by the UncapCount check.
                var data = _unitList.GetData(unit.PlayerUnitId);
                if (data != null)
                {
                    data.Refresh(unit);
                }
            }
        }
    }
}
