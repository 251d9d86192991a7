/*
 * Shows the player's units in a wrapping list that can be sorted and filtered, and reports a
 * clicked unit through OnUnitSelected. OnDeploy scales the panel for wide screens, deploys the
 * filter component and the list, connects the sort and filter callbacks, and subscribes to the
 * gift-present and tutorial streams. The refresh methods use _unitList and _listFilterComponent,
 * so they must run after OnDeploy has assigned them. RefreshUnitList fills the list in one call
 * and RefreshUnitListCoroutine fills it across frames; both then attach the click, lock and
 * display handlers to each entry. While a tutorial is active, only the unit whose id equals the
 * tutorial episode unit id is listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Office
{
    public class DearEventUnitListPanel : DeployableComponentBase
    {
        [SerializeField]
        private Button sortButton;

        [SerializeField]
        private Button filterButton;

        /// <summary>
        /// Assigned in OnDeploy and cleared in OnUndeploy; supplies the stored sort type and raises
        /// the sort and filter callbacks.
        /// </summary>
        public ListFilterComponent _listFilterComponent;

        /// <summary>
        /// Created only when null in OnDeploy, so an existing list is kept. OnUndeploy nulls it, so
        /// the next deploy creates a new one.
        /// </summary>
        private WrapUnitList _unitList;

        /// <summary>
        /// Raised with the clicked unit after the list selects it. It is also raised with the first
        /// listed unit when a tutorial resume is pending.
        /// </summary>
        public Action<UnitEntity> OnUnitSelected;

        private const double UnitsInitializeInterval = 160d;

        public override bool UseFrameWindow => true;

        public async override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector3(-475, 40, 0));
            }

            // On a presented gift, marks dirty the entry of each owned unit sharing the gift's
            // unit id, or only the tutorial unit during the tutorial. AddTo ends the subscription
            // together with this component.
            this.SceneModel
            .FindModel<DearEventPresentModel>()
            .OnGiftPresent
            .Subscribe(async newUnit =>
            {
                var units = new List<UnitEntity>();
                if (TutorialInfo.Instance.IsTutorialActive())
                {
                    var tutorialUnit = ServerProvider.Model.Unit
                        .GetAllUnits()
                        .Where(u => (long)u.UnitId == Gemini.Config.TutorialConfig.EpisodeUnitId)
                        .FirstOrDefault();
                    units = new List<UnitEntity> { tutorialUnit };
                }
                else
                {
                    units = UnitService.Instance.GetUnitsByUnitId(newUnit.UnitId);
                }

                foreach (var unit in units)
                {
                    _unitList.GetData(unit.PlayerUnitId).SetDirty();
                }
            }).AddTo(this);

            _listFilterComponent = await ListPrefabCache.Instance.DeployListFilter(this, new LayoutOption()
            {
                MarginLeft = 510,
                MarginTop = 37
            });

            if (null == _unitList)
            {
                // The list width and margins place it beside the filter, which starts at left
                // margin 510.
                _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, new ListLayoutOption()
                {
                    MarginLeft = 40,
                    MarginTop = 110,
                    MarginBottom = 40,
                    Width = 752
                });
            }
            // Sorting goes through ApplyUnitSort so the name and friendship keys are always
            // included, while filters are passed straight to the list.
            _listFilterComponent.OnApplySort = ApplyUnitSort;

            _listFilterComponent.OnApplyFilters = _unitList.ApplyFilters;

            var model = this.SceneModel.FindModel<OfficePageModel>();
            if (model != null)
            {
                // When the tutorial requests a unit icon, this registers a scroll-to-top hook and
                // turns click permission off with SetAllButtonClickAllowIgnoreFirst(false). It
                // then passes the entry at arg.SelectNumber to the tutorial callback.
                model.Tutorial.DearEvent.OnUnitIconSelectInfo.Subscribe(arg =>
                {
                    TutorialInfo.Instance.Param.ListScrollToTop = () => _unitList?.ScrollToTop();
                    _unitList.SetAllButtonClickAllowIgnoreFirst(false);
                    arg?.SendUnitListViewData?.Invoke(_unitList.GetDataByListNumber(arg.SelectNumber));
                }
                ).AddTo(this);
            }
        }

        public void OnLeaveViewLayer()
        {
        }

        public override void OnUndeploy()
        {
            // Turns back on the click permission that the tutorial subscription turned off, before
            // the references are dropped.
            _unitList.SetAllButtonClickAllowIgnoreFirst(true);
            _unitList = null;
            _listFilterComponent = null;
        }

        /// <summary>
        ///  指定されたユニットのステータスを更新
        /// </summary>
        /// <param name="unit"></param>
        public void RefreshUnit(UnitEntity unit)
        {
            _unitList.RefreshUnitEntity(unit);
        }


        /// <summary>
        /// ユニットリストを更新します。
        /// </summary>
        public void RefreshUnitList()
        {
            var model = this.SceneModel.FindModel<OfficePageModel>();
            var tabMenuModel = model.TabMenu;

            // Scrolls to the top and clears the list so that no entries from the previous fill
            // remain.
            _unitList.ScrollToTop();
            _unitList.Clear();
            // The stored sort type is keyed by the runtime class name, so a subclass keeps a
            // separate setting. RarityDesc is the default.
            var sortType = _listFilterComponent.GetCurrentSortType(
                GetType().Name,
                PlayerDataSortType.RarityDesc);

            ApplyUnitSort(sortType);

            List<UnitEntity> units = null;
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                var tutorialUnit = ServerProvider.Model.Unit
                    .GetAllUnits()
                    .Where(u => (long)u.UnitId == Gemini.Config.TutorialConfig.EpisodeUnitId)
                    .FirstOrDefault();
                units = new List<UnitEntity> { tutorialUnit };
            }
            else
            {
                units = ServerProvider.Model.Unit.GetAllUnits();
            }
            // Each returned entry receives the current sort type and a new flag read from the tab
            // menu model.
            var list = _unitList.InitializeUnits(units, WrapUnitListViewData.UsingSituationEnum.Relationship, false);
            foreach (var data in list)
            {
                data.SortType = sortType;
                data.IsNew = tabMenuModel.IsUnitNewInDear(data.Unit);
                // A click clears the new flag both on the entry and in the tab menu model, selects
                // the entry, and then notifies listeners.
                data.OnClick = d =>
                {
                    d.IsNew = false;
                    tabMenuModel.SetUnitInDearClicked(d.Unit);
                    _unitList.Select(d.Unit.PlayerUnitId);
                    OnUnitSelected?.Invoke(d.Unit);
                };

                // Lock changes and SD-display changes are both forwarded to the same model call.
                data.OnChangeLockClick = unit =>
                {
                    model.ChangeUnitParamter(unit);
                };

                data.OnChangeSDDisplayClick = unit =>
                {
                    model.ChangeUnitParamter(unit);
                };
            }

            model.Tutorial.DearEvent.DeployedUnitListPanel();
            // If the tutorial is waiting to resume, then one frame later this selects units[0] and
            // resumes the tutorial. The subscription disposes itself on its first run.
            if (TutorialInfo.Instance.Param.CallTutorialResume != null)
            {
                IDisposable onClickStream = null;
                onClickStream = Observable.Return(Unit.Default)
                    .DelayFrame(1)
                    .Subscribe(_ =>
                    {
                        onClickStream?.Dispose();
                        onClickStream = null;
                        OnUnitSelected?.Invoke(units[0]);
                        TutorialInfo.Instance.Param.CallTutorialResume();
                    });
            }
        }

        /// <summary>
        /// Does the same work as RefreshUnitList, but the entries are built by
        /// InitializeUnitsOnCoroutine with the argument 2, so the caller must run this as a
        /// coroutine.
        /// </summary>
        public IEnumerator RefreshUnitListCoroutine()
        {
            var isFinish = false;
            var model = this.SceneModel.FindModel<OfficePageModel>();
            var tabMenuModel = model.TabMenu;
            IEnumerable<WrapUnitListViewData> dataList = null;

            _unitList.ScrollToTop();
            _unitList.Clear();
            var sortType = _listFilterComponent.GetCurrentSortType(
                GetType().Name,
                PlayerDataSortType.RarityDesc);

            ApplyUnitSort(sortType);

            List<UnitEntity> units = null;
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                var tutorialUnit = ServerProvider.Model.Unit
                    .GetAllUnits()
                    .Where(u => (long)u.UnitId == Gemini.Config.TutorialConfig.EpisodeUnitId)
                    .FirstOrDefault();
                units = new List<UnitEntity> { tutorialUnit };
            }
            else
            {
                units = ServerProvider.Model.Unit.GetAllUnits();
            }
            StartCoroutine(_unitList.InitializeUnitsOnCoroutine(
                units,
                WrapUnitListViewData.UsingSituationEnum.Relationship,
                callback => dataList = callback,
                notice =>
                {
                    isFinish = notice;
                },
                2,
                false
            ));

            // Yields one frame at a time until the notice reports true. dataList is read only
            // after that point.
            while (!isFinish)
            {
                yield return null;
            }

            foreach (var data in dataList)
            {
                data.SortType = sortType;
                data.IsNew = tabMenuModel.IsUnitNewInDear(data.Unit);
                data.OnClick = d =>
                {
                    d.IsNew = false;
                    tabMenuModel.SetUnitInDearClicked(d.Unit);
                    _unitList.Select(d.Unit.PlayerUnitId);
                    OnUnitSelected?.Invoke(d.Unit);
                };

                data.OnChangeLockClick = unit =>
                {
                    model.ChangeUnitParamter(unit);
                };

                data.OnChangeSDDisplayClick = unit =>
                {
                    model.ChangeUnitParamter(unit);
                };
            }

            model.Tutorial.DearEvent.DeployedUnitListPanel();
            if (TutorialInfo.Instance.Param.CallTutorialResume != null)
            {
                IDisposable onClickStream = null;
                onClickStream = Observable.Return(Unit.Default)
                    .DelayFrame(1)
                    .Subscribe(_ =>
                    {
                        onClickStream?.Dispose();
                        onClickStream = null;
                        OnUnitSelected?.Invoke(units[0]);
                        TutorialInfo.Instance.Param.CallTutorialResume();
                    });
            }
            // Yields one last frame after the handlers and the tutorial hook have been set.
            yield return null;
        }

        public void RefreshSameUnit(UnitEntity unit)
        {
            // Compares by UnitId, so every owned copy of the same unit is reset. For example, two
            // copies with the same UnitId both get ResetData.
            var sameUnit = ServerProvider.Model.Unit.GetAllUnits().Where(u => u.UnitId == unit.UnitId).ToList();
            foreach (var u in sameUnit)
            {
                _unitList.ResetData(u);
            }
        }

        protected virtual void ApplyUnitSort(PlayerDataSortType sortType)
        {
            // Every entry records the chosen key, and the same value is assigned to new entries
            // during a refresh.
            foreach (var data in _unitList.GetAllData())
                data.SortType = sortType;

            // The list receives three keys in this order: NameAsc, then FriendshipDesc, then the
            // chosen type.
            _unitList.ApplyMutipleSort(new PlayerDataSortType[]
            {
                PlayerDataSortType.NameAsc,
                PlayerDataSortType.FriendshipDesc,
                sortType
            });
        }
    }
}
