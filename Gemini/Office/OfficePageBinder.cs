/*
 * Drives the office page. On entering, it deploys the shared tab menu panel and unit detail panel
 * once per visit, and it wires "new" badges from the models to the tab panels. Tab selection is
 * routed through PageModel.TabMenu.CurrentTab. PageBind subscribes to OnCurrentTab, and SwitchTab
 * then highlights the tab, swaps the view layer, updates the UI scene type and plays the tutorial.
 * The _mySceneType field backs MySceneType and follows the current tab. OnLeavePage resets the
 * initial tab and drops both panel references, so the next entry deploys fresh panels.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UnityEngine;
using System.Threading.Tasks;
using Gemini.Tutorial;
using UniRx;

namespace Gemini.Office
{
    public class OfficePageBinder : PageBinderBase<OfficePageModel, OfficePagePreloader>
    {
        private const OfficeTabType DefaultTabType = OfficeTabType.Dear;
        private const int tabMenuPanelMarginLeft = 80;

        private TabMenuPanel _tabMenuPanel;
        private UnitDetailPanel _unitDetailPanel;
        /// <summary>
        /// Starts as the album type until UpdateMySceneType picks a type from a tab.
        /// </summary>
        private UiSceneType _mySceneType = UiSceneType.DearEventAlbum;

        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;
        protected override UiSceneType? MySceneType => _mySceneType;
        protected override DestinationPageType MyPageType => DestinationPageType.DearEventAlbum;

        private async Task InitializeTabMenuPanel()
        {
            // The panel is built only once per page visit, because OnLeavePage nulls it.
            if (null != _tabMenuPanel) return;

            // Client input stays blocked while the panel is deployed and wired, and it is released
            // on the last line of this method.
            SceneModel.View.ClientBlock = true;

            _tabMenuPanel = await CommonComponentPrefabCache.Instance
                .DeployTabMenuPanel(this, null);

            // TabMenuPanelのInitialize
            _tabMenuPanel.Initialize(PageModel.TabMenu);

            // フレンドのアイコン
            var friendPanel = _tabMenuPanel.TabPanels[(int)OfficeTabType.Friend];


            // The friend tab's badge follows the friend model's notice stream, and the
            // subscription lives as long as that tab panel.
            SceneModel.FindModel<FriendModel>().Notice.Subscribe(hasNew => { friendPanel.ShowNewIcon(hasNew); })
                .AddTo(friendPanel);

            // 親愛度のアイコン

            var dearPanel = _tabMenuPanel.TabPanels[(int)OfficeTabType.Dear];
            PageModel.TabMenu.HasAnyNewUnitInDear.Subscribe(hasNew => { dearPanel.ShowNewIcon(hasNew); })
                .AddTo(dearPanel);
            // The check runs after subscribing, so the recomputed value reaches the badge that was
            // just wired.
            PageModel.TabMenu.CheckHasAnyNewUnitInDear();


            // 図鑑のアイコン

            var pictureBookPanel = _tabMenuPanel.TabPanels[(int)OfficeTabType.Reference];
            PageModel.TabMenu.HasAnyNewUnitInPicture
                .Subscribe(hasNew => { pictureBookPanel.ShowNewIcon(hasNew); })
                .AddTo(pictureBookPanel);
            PageModel.TabMenu.CheckHasAnyNewUnitInPicture();


            // アイテムのアイコン
            var itemPanel = _tabMenuPanel.TabPanels[(int)OfficeTabType.Item];
            PageModel.TabMenu.HasAnyNewItem
                .Subscribe(hasNew => { itemPanel.ShowNewIcon(false); })
                .AddTo(itemPanel);

            // The tab index is cast straight to OfficeTabType, so the panel's tab order must match
            // the enum values. Writing CurrentTab is the change that PageBind routes to SwitchTab.
            _tabMenuPanel.OnTabIndex.Subscribe(index =>
            {
                var tabType = (OfficeTabType)index;
                PageModel.TabMenu.CurrentTab = tabType;
            }).AddTo(_tabMenuPanel);


            _tabMenuPanel.SetSceneFlag(MySceneFlag);

            SceneModel.View.ClientBlock = false;
        }


        protected override void PageBind(SceneModel model)
        {
            // A BGM request from the page model plays the page's BGM.
            PageModel.OnPlayBgm.Subscribe(_ => { PlayBgm(); }).AddTo(Disposables);

            // タブメニューのタブが切り替わったら各タブの画面に遷移させます
            PageModel.TabMenu.OnCurrentTab
                .Subscribe(async tabType => { await SwitchTab(tabType); })
                .AddTo(Disposables);
        }

        /// <summary>
        /// OfficePageへ入った際のハンドラ処理
        /// </summary>
        /// <remarks>
        /// OPでタブが選択され、該当画面へ遷移することがあるためこのタイミングで初期表示タブを設定する
        /// </remarks>

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            // The tab menu must exist before CurrentTab is set, because SwitchTab returns early
            // while _tabMenuPanel is null.
            await InitializeTabMenuPanel();

            // Opens the tab chosen before entry, which OnLeavePage sets back to Dear.
            PageModel.TabMenu.CurrentTab = PageModel.InitialOfficeTabType;


            if (null == _unitDetailPanel)
            {
                // ユニット詳細パネル
                var unitDetailPanel = await CommonComponentPrefabCache.Instance.DeployUnitDetailPanel(this,
                    new ListLayoutOption
                    {
                        MarginLeft = 980,
                        Width = 290,
                        Height = 520,
                        MarginTop = 7,
                        UseCenterAnchor = true
                    });
                // The detail panel sits to the right of the tab content: 290 wide, 520 high, 980
                // from the left.
                _unitDetailPanel = unitDetailPanel;
                // A lock or unlock in the detail panel republishes the unit through the page
                // model's OnUnitParameterChanged.
                _unitDetailPanel.OnUnitLockOrUnlock = (unit, isLock) => { PageModel.ChangeUnitParamter(unit); };
                PageModel.UnitDetailPanel.OnRequest.Subscribe(request =>
                    {
                        // A request with no unit hides the panel, and any other request shows that
                        // unit.
                        if (null == request.UnitEntity)
                            _unitDetailPanel?.Hide();
                        else
                        {
                            _unitDetailPanel?.Show(request.UnitEntity);
                        }
                    })
                    .AddTo(Disposables);
            }

            // The scene type is set from the initial tab before the tutorial plays, so the
            // tutorial for that tab is used.
            UpdateMySceneType(PageModel.InitialOfficeTabType);
            await PlayTutorialUiScene();
        }


        protected override Task OnLeavePage()
        {
            // The next visit opens the Dear tab unless something sets InitialOfficeTabType before
            // it.
            PageModel.InitialOfficeTabType = OfficeTabType.Dear; // 初期化
            _tabMenuPanel = null;
            _unitDetailPanel = null;

            return Task.CompletedTask;
        }


        private async Task SwitchTab(OfficeTabType tabType)
        {
            GeLogger.Debug($"OnCurrentTab tabType:{tabType}");

            // Tab changes that arrive before the tab menu is deployed are ignored.
            if (null == _tabMenuPanel)
                return;

            _tabMenuPanel.SetActiveTab((int) tabType);

            // The tab button is highlighted first, and then the model swaps in the view layer for
            // that tab.
            PageModel.TabMenu.SwitchViewLayer(SceneModel, tabType);

            UpdateMySceneType(tabType);

            // チュートリアルの表示
            await PlayTutorialUiScene();
        }

        private void UpdateMySceneType(OfficeTabType tabType)
        {
            // Dear gives DearEventTop and Friend gives DearEventFriend; Reference, Scenario and
            // Item all fall to DearEventAlbum.
            switch (tabType)
            {
                case OfficeTabType.Dear: //親愛度
                    _mySceneType = UiSceneType.DearEventTop;
                    break;
                case OfficeTabType.Friend: //フレンド
                    _mySceneType = UiSceneType.DearEventFriend;
                    break;
                default:
                    _mySceneType = UiSceneType.DearEventAlbum;
                    break;
            }
        }
    }
}
