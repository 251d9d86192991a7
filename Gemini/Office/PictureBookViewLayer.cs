/*
 * Runs the picture-book screen layer, which switches between a unit list panel and a unit album
 * panel through one nullable tab property. On each entry it deploys any missing panels and wires
 * the album's previous and next buttons to cycle the model's selected unit. It then re-emits the
 * current tab so the tab subscriber reapplies panel visibility. Selecting a unit in the model
 * moves the tab to the album and loads that unit there, and a zoom request deploys a zoom panel on
 * first use. Leaving the layer folds album tabs back to their lists and may dispose album
 * handlers, which the next entry rebinds.
 */
#nullable enable

using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using Gemini.Resource.Cache;

namespace Gemini.Office
{
    /// <summary>
    /// 図鑑（ガーディアン・ユニットの確認）画面
    /// </summary>
    public class PictureBookViewLayer : PageViewLayerBase<OfficePageModel>
    {
        /// <summary>
        /// Each album tab has a parent list tab: both back navigation and leaving the layer move
        /// UnitAlbum to UnitList and GuardianAlbum to GuardianList.
        /// </summary>
        public enum Tab
        {
            UnitList,
            GuardianList,
            UnitAlbum,
            GuardianAlbum
        }

        [SerializeField] private UnitZoomPanel zoomPanel = null!;
        [SerializeField] private PictureBookMainPanel unitPanel = null!;
        [SerializeField] private PictureBookUnitMainPanel unitAlbumPanel = null!;
        [SerializeField] private PictureBookCommandPanel commandPrefab = null!;
        
        private PictureBookCommandPanel? _commandPanel;
        private UnitZoomPanel? _zoomPanel;
        private PictureBookMainPanel? _unitPanel;
        private PictureBookUnitMainPanel? _unitAlbumPanel;
        /// <summary>
        /// Null until the first entry sets UnitList; each change drives panel visibility and
        /// selection clearing in ViewLayerBind.
        /// </summary>
        private readonly ReactiveProperty<Tab?> _currentTab = new ReactiveProperty<Tab?>(null);

        // ユニットアルバムのサウンド同期用
        private StandImageDetailComponent? _standImageDetailComponent;
        /// <summary>
        /// Set by the album's animation or SD button; OnLeaveViewLayer reads and clears it to
        /// decide whether the album handlers are disposed.
        /// </summary>
        private bool isAnimeButtonClick = false;
        /// <summary>
        /// Set when OnLeaveViewLayer disposes the album handlers, so the next entry rebinds them on
        /// the kept panel instead of redeploying it.
        /// </summary>
        private bool isUnitMainPanelDeregistration = false;
        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.PictureBookMain;
        protected override GeServerAgent.Model.Entity.Define.UiSceneType? MySceneType => GeServerAgent.Model.Entity.Define.UiSceneType.SkipAutoForReadStatus;
        protected override GeServerAgent.Model.Entity.Define.DestinationPageType MyPageType => GeServerAgent.Model.Entity.Define.DestinationPageType.Announcement;

        protected override Task OnEnterPage(bool isFirstEnter) => Task.CompletedTask;

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Back handling returns true only after moving an album tab back to its list tab; on a
            // list tab or with no tab it returns false and changes nothing.
            SceneModel.View.ContextBackAction = () =>
            {
                var tab = _currentTab.Value;
                switch (tab)
                {
                    case Tab.UnitList:
                        return Task.FromResult(false);
                    case Tab.GuardianList:
                        return Task.FromResult(false);
                    case Tab.UnitAlbum:
                        _currentTab.Value = Tab.UnitList;
                        return Task.FromResult(true);
                    case Tab.GuardianAlbum:
                        _currentTab.Value = Tab.GuardianList;
                        return Task.FromResult(true);
                    default:
                        return Task.FromResult(false);
                }
            };

            var picturebookModel = SceneModel.FindModel<PictureBookModel>()!;
            if (null == _unitPanel)
            {
                var unitPanel = await this.unitPanel.Deploy<PictureBookMainPanel>(this.unitPanel, this, new LayoutOption
                {
                    MarginLeft = 145,
                    Width = 1120,
                    Height = 520,
                    MarginTop = 7,
                    UseCenterAnchor = true,
                    Background = true
                });
                _unitPanel = unitPanel;
                _unitPanel.Bind(SceneModel, picturebookModel);
                await StartCoroutine(_unitPanel.UnitListInitialize());
                
                // On the first entry the command panel is not deployed yet, so this passes null;
                // the command-panel block below passes the deployed instance again.
                _unitPanel.SetCommandPanelInstance(_commandPanel);
            }

            if (null == _commandPanel)
            {
                var commandPanel = await commandPrefab.Deploy<PictureBookCommandPanel>(commandPrefab, this, new LayoutOption
                {
                    MarginLeft = 385,
                    MarginBottom = -553,
                    UseBottomAnchor = true
                }, null);
                _commandPanel = commandPanel;
                _unitPanel!.SetCommandPanelInstance(_commandPanel);
            }

            if (null == _unitAlbumPanel)
            {
                var option = new ListLayoutOption
                {
                    Width = 842,
                    Height = 520,
                    MarginLeft = ScreenUtil.ScreenIsWiderAspectThanDefault() ? 235 : 145,
                    MarginTop = ScreenUtil.ScreenIsWiderAspectThanDefault() ? 0 : 7,
                    UseCenterAnchor = true,
                };
                var unitAlbumPanel = await this.unitAlbumPanel.Deploy<PictureBookUnitMainPanel>(this.unitAlbumPanel, this, option, null);
                _unitAlbumPanel = unitAlbumPanel;
                _unitAlbumPanel.DeployedPage = PictureBookUnitMainPanel.PageType.PictureBook;
                _unitAlbumPanel.Bind(SceneModel);
                _unitAlbumPanel.previousButtonOnClick = () =>
                {
                    // Previous wraps around: with three existing units and index 0 selected, the
                    // new index is lastIndex 2; otherwise it steps back by one. The selected unit
                    // must be in this list, since First throws when nothing matches.
                    var existUnitList = _unitPanel!.GetExistUnitList();
                    var lastIndex = existUnitList.Count - 1;
                    var selectIndex = existUnitList
                        .Select((u, i) => new { u, i })
                        .First(x => x.u == picturebookModel.SelectedUnit).i;
                    var index = (selectIndex > 0) ? selectIndex - 1 : lastIndex;
                    picturebookModel.SelectedUnit = existUnitList[index];
                };
                _unitAlbumPanel.nextButtonOnClick = () =>
                {
                    var existUnitList = _unitPanel!.GetExistUnitList();
                    var lastIndex = existUnitList.Count - 1;
                    var selectIndex = existUnitList
                        .Select((u, i) => new { u, i })
                        .First(x => x.u == picturebookModel.SelectedUnit).i;
                    // Next wraps the other way: from index 2 of three units it returns to 0.
                    var index = (selectIndex < lastIndex) ? selectIndex + 1 : 0;
                    picturebookModel.SelectedUnit = existUnitList[index];
                };
                // These clicks only set the flag that lets OnLeaveViewLayer keep the album's
                // animation layer and back-button control alive.
                _ = _unitAlbumPanel.AnimationButton.OnClick(_ => isAnimeButtonClick = true);
                _ = _unitAlbumPanel.SDButton.OnClick(_ => isAnimeButtonClick = true);
            }
            else if(isUnitMainPanelDeregistration)
            {
                // Restores the button handlers that OnLeaveViewLayer disposed while the panel
                // object itself was kept.
                _unitAlbumPanel.BindForOnClickButton();
                isUnitMainPanelDeregistration = false;
            }

            // ユニットアルバムのサウンド同期用コンポーネント
            if (null == _standImageDetailComponent)
            {
                _standImageDetailComponent = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployStandImageDetailComponent(this, new LayoutOption { Background = true });
            }
            // The sound-sync component is deployed once per page and kept hidden; SetUnit receives
            // it along with each selected unit.
            _standImageDetailComponent.gameObject.SetActive(false);

            if (!_currentTab.Value.HasValue)
            {
                _currentTab.Value = Tab.UnitList;
            }
            else
            {
                // ReactiveProperty does not notify for an unchanged value, so re-entry forces one
                // to make the tab subscriber reapply visibility and selection clearing.
                _currentTab.SetValueAndForceNotify(_currentTab.Value);
            }
        }

        protected override Task OnLeaveViewLayer()
        {
            _unitPanel?.Reset();
            _unitAlbumPanel?.Reset();

            // ユニットアルバム画面に遷移する：isAnimeButtonClick = false
            // ユニットアルバム画面から遷移する：isAnimeButtonClick = true
            // ユニットアルバム画面へのボタンが複数ある場合はisAnimeButtonClickにfalseを設定する
            if (!isAnimeButtonClick)
            {
                // Leaving without an animation or SD click disposes these two album members and
                // marks them for rebinding on the next entry.
                _unitAlbumPanel?.showAnimationLayer.Dispose();
                _unitAlbumPanel?.backButtonControl.Dispose();
                isUnitMainPanelDeregistration = true;
            }

            if (_currentTab.Value.HasValue)
            {
                // Album tabs fall back to their list tab so the next entry opens on a list; list
                // tabs stay as they are.
                switch (_currentTab.Value.Value)
                {
                    case Tab.UnitAlbum:
                        _currentTab.Value = Tab.UnitList;
                        break;
                    case Tab.GuardianAlbum:
                        _currentTab.Value = Tab.GuardianList;
                        break;
                }
            }

            // サウンド同期経路が重複しないように isAnimeButtonClick = false
            isAnimeButtonClick = false;

            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            // Cleared references make the next OnEnterViewLayer deploy fresh panels and a fresh
            // sound-sync component.
            _unitPanel = null;
            _unitAlbumPanel = null;
            _zoomPanel = null;

            // ユニットアルバムのサウンド同期用コンポーネント
            _standImageDetailComponent = null;

            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
            var picturebookModel = SceneModel.FindModel<PictureBookModel>()!;
            _currentTab.Subscribe(tab =>
            {
                if (!tab.HasValue) return;
                // Only UnitList and UnitAlbum have panels in this layer, so both guardian tabs
                // hide both panels.
                _unitPanel?.gameObject.SetActive(tab == Tab.UnitList);
                _unitAlbumPanel?.gameObject.SetActive(tab == Tab.UnitAlbum);
                switch (tab)
                {
                    case Tab.UnitList:
                        // Entering a list tab clears the matching model selection; album tabs
                        // leave the selection as it is.
                        picturebookModel.SelectedUnit = null;
                        break;
                    case Tab.GuardianList:
                        picturebookModel.SelectedGuardian = null;
                        break;
                }
            }).AddTo(this);

            picturebookModel.OnSelectedUnit.Subscribe(async unit =>
            {
                try
                {
                    // Null units are ignored; otherwise the tab switches first so the album panel
                    // is active before the unit is loaded into it.
                    if (null == unit) return;
                    _currentTab.Value = Tab.UnitAlbum;
                    await _unitAlbumPanel!.SetUnit(unit, DetailDataType.Unit, true, _standImageDetailComponent);
                }
                catch (Exception e)
                {
                    // The async lambda runs outside the subscription's error path, so failures
                    // from SetUnit are caught and handed to the shared handler here.
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            }).AddTo(this);

            picturebookModel.OnViewZoom.Subscribe(async entity =>
            {
                // Deployed on the first zoom request and reused afterwards; OnLeavePage clears it
                // so a later page deploys a new one.
                if (_zoomPanel is null)
                {
                    _zoomPanel = await zoomPanel.Deploy<UnitZoomPanel>(zoomPanel, this, new LayoutOption());
                }
                ScreenUtil.TryResizeForWiderScreen(_zoomPanel!.transform);
                await _zoomPanel.Show(entity);
            }).AddTo(this);
        }
    }
}
