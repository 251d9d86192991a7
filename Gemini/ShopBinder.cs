/*
 * Drives the shop page. On entering, it deploys the main panel once and rebuilds the tab menu. Tab
 * selection flows from the tab panel into PageModel.TabMenu.CurrentTab, and the OnCurrentTab
 * stream carries it back to the highlight, the main panel and the reported scene type. OnLeavePage
 * disposes both subscriptions, drops the panel references and resets the page model's initial tab
 * and exchange to defaults.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ShopBinder : PageBinderBase<ShopPageModel, ShopPagePreloader>
    {
        private const ShopTabType DefaultTabType = ShopTabType.Point;
        private TabMenuPanel _tabMenuPanel;
        [SerializeField] private ShopMainPanel mainPanel;
        /// <summary>
        /// Deployed instance of the mainPanel prefab. Null means it is deployed on the next enter,
        /// which OnLeavePage forces.
        /// </summary>
        private ShopMainPanel _mainPanel;
        private IDisposable changeTabStream;
        private IDisposable saleItemStream;

        private UiSceneType? _mySceneType = UiSceneType.Shop;

        public override SceneFlag MySceneFlag
        {
            get { return SceneFlag.Shop; }
        }

        protected override UiSceneType? MySceneType
        {
            get { return _mySceneType; }
        }

        protected override DestinationPageType MyPageType
        {
            get { return DestinationPageType.Shop; }
        }

        private async Task InitializeTabMenuPanel(SceneModel model,
            ShopPageModel pageModel)
        {
            _tabMenuPanel = await CommonComponentPrefabCache.Instance.DeployTabMenuPanel(this, null);
            _tabMenuPanel.transform.SetAsFirstSibling();
            // The initial tab is applied to the model before the panel is initialized, so the
            // panel opens on that tab's index.
            pageModel.TabMenu.ChangeTab(pageModel.InitialShopTabType);
            _tabMenuPanel.Initialize(PageModel.TabMenu, pageModel.TabMenu.CurrentTabIndex);
            _tabMenuPanel.OnTabIndex
                .Subscribe(index =>
                {
                    // Tab indices are cast straight to ShopTabType, so tab order must match the
                    // enum values. Setting CurrentTab feeds the OnCurrentTab stream subscribed in
                    // OnEnterPage.
                    ShopTabType shopTabType = (ShopTabType)index;
                    PageModel.TabMenu.CurrentTab = shopTabType;
                }).AddTo(_tabMenuPanel);

            saleItemStream = PageModel.hasSaleItemForTORVATRAShop.Subscribe(delegate(bool isOn)
            {
                // The sale notice mark goes on the first tab only.
                _tabMenuPanel.TabPanels[0].ShowNoticeIcon(isOn);
            });

            _tabMenuPanel.SetSceneFlag(MySceneFlag);
        }

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            // NonAnimationBlock is forced on for the whole enter sequence and restored to its
            // earlier value at the end.
            var beforeState = SceneModel.View.NonAnimationBlock;
            SceneModel.View.NonAnimationBlock = true;
            if (null == _mainPanel)
            {
                var mainScene = await mainPanel.Deploy<ShopMainPanel>(mainPanel, this, new LayoutOption
                {
                    MarginLeft = 145, Width = 1120, Height = 520, MarginTop = 10,
                    UseCenterAnchor = true
                });

                _mainPanel = mainScene;
                _mainPanel.Bind(PageModel);
            }

            // The tab menu panel is deployed again on every enter, not only the first.
            await InitializeTabMenuPanel(SceneModel, PageModel);

            if (isFirstEnter)
            {
                // Assigned only on the first enter. A click on the Exchange tab applies the
                // Exchange type and refreshes the main panel.
                PageModel.TabMenu.OnTabClick = tabIndex =>
                {
                    var tabType = PageModel.TabMenu.GetTabType(tabIndex);
                    if (tabType == ShopTabType.Exchange)
                    {
                        PageModel.ChangeTabType(ShopTabType.Exchange);
                        _mainPanel?.Refresh(ShopTabType.Exchange);
                    }
                };

            }

            // タブ移動のハンドリング
            changeTabStream = PageModel.TabMenu.OnCurrentTab
                .Skip(1)
                .Subscribe(async tabType =>
                {
                    // Skip(1) drops the first value delivered after subscribing, because the
                    // initial tab was already applied above. Later changes update the highlight,
                    // page model, main panel and scene type, then check the tutorial.
                    _tabMenuPanel.SetActiveTab((int)tabType);
                    PageModel.ChangeTabType(tabType);
                    _mainPanel?.Refresh(tabType);

                    // タブ毎にSceneTypeを変更
                    UpdateMySceneType(tabType);

                    // 初回表示のチュートリアルをチェック
                    await PlayTutorialUiScene();
                });

            // Common
            _mainPanel.transform.SetAsLastSibling();
            // The scene type is set here for the initial tab because the stream skips its first
            // value.
            UpdateMySceneType(PageModel.InitialShopTabType);

            // ダイアログ表示ボイス再生
            var characterUnitId = SceneModel.FindModel<HomeModel>().CharacterUnitId;
            VoiceSetting.CreateInstance(characterUnitId.ToString(), VoiceType.焔陰鬼の間).PlayVoice();

            // 初回表示のチュートリアルをチェック
            await PlayTutorialUiScene();

            // 挙動を戻す
            SceneModel.View.NonAnimationBlock = beforeState;
        }

        protected override Task OnLeavePage()
        {
            // Defaults are restored so the next visit opens on the Point tab, with the common
            // exchange type and no preselected exchange.
            PageModel.InitialShopTabType = DefaultTabType;
            PageModel.InitialShopExchangeType = ExchangeType.Common;
            PageModel.InitialShopExchangeId = null;
            changeTabStream?.Dispose();
            changeTabStream = null;
            saleItemStream?.Dispose();
            saleItemStream = null;
            _tabMenuPanel = null;
            _mainPanel = null;
            return Task.CompletedTask;
        }

        protected override void PageBind(SceneModel model)
        {
        }

        /// <summary>
        /// タブに合わせてScene情報を切り替え
        /// </summary>
        /// <param name="tabType"></param>
        private void UpdateMySceneType(ShopTabType tabType)
        {
            // Only Point and Exchange have their own scene types; every other tab reports the
            // plain Shop scene.
            switch (tabType)
            {
                case ShopTabType.Point:
                    _mySceneType = UiSceneType.ShopPoint;
                    break;
                case ShopTabType.Exchange:
                    _mySceneType = UiSceneType.ShopExchange;
                    break;
                default:
                    _mySceneType = UiSceneType.Shop;
                    break;
            }
        }
    }
}
