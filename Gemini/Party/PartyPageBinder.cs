/*
 * Drives the party page's UI from its page model. When the model reports a new view layer, the
 * handler deploys the tab menu, frame window and unit detail panel, maps the layer to a tab and
 * picks the frame window layout. Tab clicks, window-type changes and detail-panel requests reach
 * the binder as model callbacks or streams wired in PageBind, and each handler deploys its panel
 * lazily before using it. The panel fields are shared state: OnLeavePage hides and clears the
 * detail panels and drops the tab menu so they are deployed again later, while the frame window is
 * kept and reactivated.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using GeServerAgent.Security;
using static GeServerAgent.ServerProvider;

using Gemini.Resource.Cache;

namespace Gemini.Party
{
    /// <summary>
    /// PartyPage
    /// </summary>
    public class PartyPageBinder : PageBinderBase<PartyPageModel, PartyPagePreloader>
    {
        /// <summary>
        /// Prefab instantiated by DeployFrameWindowPanel; the other panels are deployed through
        /// CommonComponentPrefabCache instead.
        /// </summary>
        [SerializeField]
        FrameWindowPanel frameWindowPanelPrefab;

        /// <summary>
        /// Deployed panels; null means not yet deployed or cleared on leave, and every handler
        /// checks for null before deploying or using one.
        /// </summary>
        TabMenuPanel _tabMenuPanel;
        FrameWindowPanel _frameWindowPanel;
        UnitDetailPanel _unitDetailPanel;
        AccessoryDetailPanel _accessoryDetailPanel;
        GuardianDetailPanel _guardianDetailPanel;

        public override SceneFlag MySceneFlag => SceneFlag.PartyEdit;

        protected override UiSceneType? MySceneType => null;

        protected override DestinationPageType MyPageType => DestinationPageType.PartyEdit;

        /// <summary>
        /// Wires all model events for the page; stream subscriptions are collected in Disposables,
        /// while the tab click is a plain callback assignment.
        /// </summary>
        protected override void PageBind(SceneModel model)
        {
            // 編成画面：おもて面が表示されたら呼ばれる処理
            PageModel.OnCurrentViewLayer
                .Subscribe(async viewLayer =>
                {
                    // タブメニュー、フレームウィンドウ、詳細パネルをデプロイ
                    await DeployComponents();
                    // GetTabType maps a view layer to a tab; a layer that is no tab yields null,
                    // and then CurrentTab and the window type are left unchanged, though the
                    // panels were already deployed.
                    var tabType = PageModel.TabMenu.GetTabType(viewLayer);
                    if (!tabType.HasValue) return;
                    PageModel.TabMenu.CurrentTab = tabType.Value;

                    // Edit and GuestEdit use the None frame layout and every other tab uses
                    // LeftOnly; SwitchTab applies the same mapping.
                    switch (tabType.Value)
                    {
                        case PartyTabType.Edit:
                        case PartyTabType.GuestEdit:
                            PageModel.FrameWindow.CurrentWindowType = FrameWindowType.None;
                            break;
                        default:
                            PageModel.FrameWindow.CurrentWindowType = FrameWindowType.LeftOnly;
                            break;
                    }
                })
                .AddTo(Disposables);


            // タブ押下
            PageModel.TabMenu.OnTabClick = tabIndex =>
            {
                // This overload takes the clicked index; an index with no tab is logged and
                // ignored.
                var tab = PageModel.TabMenu.GetTabType(tabIndex);
                if (!tab.HasValue)
                {
                    GeLogger.Warning($"tabType for tabIndex:{tabIndex} is not exist");
                    return;
                }
                // Clicking the tab that is already shown (BeforeTab) does nothing, so detail
                // panels stay open and no layer switch happens.
                if (PageModel.TabMenu.BeforeTab == tab.Value) return;
                // タブ表示切り替え
                SwitchTab(tab.Value);
            };

            // フレームウィンドウ
            PageModel.FrameWindow.OnCurrentWindowType
                .Subscribe(windowType =>
                {
                    // Window-type changes that arrive before the frame panel exists are dropped;
                    // DeployFrameWindowPanel refreshes with None on creation, and the view-layer
                    // handler sets the real type after deploying.
                    if (null == _frameWindowPanel) return;
                    _frameWindowPanel.Refresh(windowType);
                })
                .AddTo(Disposables);

            // 「ユニット詳細ウィンドウ」のリクエスト
            PageModel.UnitDetailPanel.OnRequest
                .Subscribe(async request =>
                {
                    // Deploys on the first request if the view-layer handler has not done so yet;
                    // a null UnitEntity hides the panel, any other value shows it.
                    if (null == _unitDetailPanel)
                    {
                        await DeployUnitDetailPanel();
                    }

                    if (request.UnitEntity == null)
                    {
                        _unitDetailPanel?.Hide();
                    }
                    else
                    {
                        _unitDetailPanel?.Show(request.UnitEntity);
                    }
                })
                .AddTo(Disposables);

            // 「アクセサリー詳細ウィンドウ」のリクエスト
            PageModel.AccessoryDetailPanel.OnRequest
                .Subscribe(async request =>
                {
                    // The accessory panel is deployed only on its first request, 10 from the top
                    // and 980 from the left with a center anchor; on wide screens it is rescaled
                    // and moved to (265, 0). A null Accessory hides it.
                    if (null == _accessoryDetailPanel)
                    {
                        // 表示位置更新
                        LayoutOption option;
                        option = new LayoutOption();
                        option.MarginTop = 10;
                        option.MarginLeft = 980;
                        option.UseCenterAnchor = true;

                        _accessoryDetailPanel = await CommonComponentPrefabCache.Instance.DeployAccessoryDetailPanel(this, option);

                        if (ScreenUtil.ScreenIsWiderAspectThanDefault())
                        {
                            //表示位置更新
                            _accessoryDetailPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                            _accessoryDetailPanel.transform.localPosition = new Vector2(265f, 0f);
                        }
                    }

                    if (request.Accessory == null)
                    {
                        _accessoryDetailPanel?.Hide();
                    }
                    else
                    {
                        _accessoryDetailPanel?.Show(request.Accessory);
                    }
                })
                .AddTo(Disposables);

            // 「神獣詳細ウィンドウ」のリクエスト
            PageModel.GuardianDetailPanel.OnRequest
                .Subscribe(async request =>
                {
                    // Same steps as the accessory panel, with a fixed height of 520; a null
                    // Guardian hides the panel.
                    if (null == _guardianDetailPanel)
                    {
                        // 表示位置更新
                        LayoutOption option;
                        option = new LayoutOption();
                        option.MarginTop = 10;
                        option.MarginLeft = 980;
                        option.Height = 520;
                        option.UseCenterAnchor = true;

                        _guardianDetailPanel = await CommonComponentPrefabCache.Instance.DeployGuardianDetailPanel(this, option);

                        if (ScreenUtil.ScreenIsWiderAspectThanDefault())
                        {
                            //表示位置更新
                            _guardianDetailPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                            _guardianDetailPanel.transform.localPosition = new Vector2(265f, 0f);
                        }
                    }

                    if (request.Guardian == null)
                    {
                        _guardianDetailPanel?.Hide();
                    }
                    else
                    {
                        _guardianDetailPanel?.Show(request.Guardian);
                    }
                })
                .AddTo(Disposables);
        }

        /// <summary>
        /// タブの切り替え
        /// </summary>
        /// <param name="tabType"></param>
        private void SwitchTab(PartyTabType tabType, bool hideDetailPanel = true)
        {
            // Nothing happens until the tab menu has been deployed.
            if (null == _tabMenuPanel) return;

            // タブを切り替えたと描画
            _tabMenuPanel.SetActiveTab((int)tabType);

            // 詳細画面を非表示
            if (hideDetailPanel)
            {
                _unitDetailPanel?.Hide();
                _accessoryDetailPanel?.Hide();
                _guardianDetailPanel?.Hide();
            }
            // Same mapping as in the view-layer handler: None for Edit and GuestEdit, LeftOnly
            // otherwise.
            switch (tabType)
            {
                case PartyTabType.Edit:
                case PartyTabType.GuestEdit:
                    PageModel.FrameWindow.CurrentWindowType = FrameWindowType.None;
                    break;
                default:
                    PageModel.FrameWindow.CurrentWindowType = FrameWindowType.LeftOnly;
                    break;
            }

            // The refresh runs before SwitchViewLayer, so Edit tab guardian data is updated before
            // the layer changes; the layer change then fires OnCurrentViewLayer, which sets
            // CurrentTab and the window type again.
            ChangeTabReflesh(tabType);

            // タブに対応したパーティーウィンドウを表示する
            PageModel.TabMenu.SwitchViewLayer(SceneModel, tabType);
        }

        private void ChangeTabReflesh(PartyTabType tabType)
        {
            switch (tabType)
            {
                case PartyTabType.Edit: // パーティ編成タブ
                    // Only the Edit tab has refresh work: if guardians were flagged as updated,
                    // the active party's guardian data is reloaded once and the flag is cleared so
                    // later switches skip it.
                    int partyNo = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;
                    PartyEditModel partyModel = this.SceneModel.FindModel<PartyPageModel>().PartyEditModel;

                    if (partyModel.IsGuardianUpdated)
                    {
                        partyModel.UpdateGuardian(partyNo);
                        partyModel.IsGuardianUpdated = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets the starting tab to the default and shows the campaign icon on the Enhance tab
        /// only when the campaign flag is true; a null flag counts as off.
        /// </summary>
        protected override Task OnEnterPage(bool isFirst)
        {
            PageModel.InitializeTabType = PartyPageModel.DefaultTabType;

            // UIキャンペーンに合わせ、アイコン非表示化/表示化してください。
            var campaignEnable = HomeService.Instance.isUnitEnhanceCampaign ?? false;
            // TabPanels is indexed by the enum value, so panel order must follow PartyTabType.
            _tabMenuPanel.TabPanels[(int)PartyTabType.Enhance].ShowCampaignIcon(campaignEnable);

            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            // 初期表示タブを戻す
            PageModel.InitializeTabType = PartyPageModel.DefaultTabType;

            // 詳細ウィンドウを非表示
            if (null != _unitDetailPanel)
            {
                // Clearing each detail panel reference forces a new deploy the next time the view
                // layer changes or a panel is requested.
                _unitDetailPanel.Hide();
                _unitDetailPanel = null;
            }
            if (null != _accessoryDetailPanel)
            {
                _accessoryDetailPanel.Hide();
                _accessoryDetailPanel = null;
            }
            if (null != _guardianDetailPanel)
            {
                _guardianDetailPanel.Hide();
                _guardianDetailPanel = null;
            }

            // The tab menu is dropped without hiding; the frame window keeps its reference and
            // DeployFrameWindowPanel reactivates it.
            _tabMenuPanel = null;

            return Task.CompletedTask;
        }

        // 各パーツをデプロイ
        private async Task DeployComponents()
        {
            // Deploys one after another in this order; each step skips creation if its panel
            // already exists.
            await DeployTabMenuPanel();
            await DeployFrameWindowPanel();
            await DeployUnitDetailPanel();
        }

        // タブメニューをデプロイ
        private async Task DeployTabMenuPanel()
        {
            if (null == _tabMenuPanel)
            {
                _tabMenuPanel = await CommonComponentPrefabCache.Instance.DeployTabMenuPanel(this);
                // Starts on InitializeTabType, cast to its index.
                _tabMenuPanel.Initialize(PageModel.TabMenu, (int)PageModel.InitializeTabType);
                // Skip(1) ignores the first index the stream delivers, so only later ones set
                // CurrentTab; AddTo ties the subscription to the panel's GameObject.
                _tabMenuPanel.OnTabIndex.Skip(1).Subscribe(index =>
                {
                    // Relies on tab indices equalling PartyTabType values.
                    var type = (PartyTabType)index;
                    PageModel.TabMenu.CurrentTab = type;
                }).AddTo(_tabMenuPanel);
            }
            else
            {
                _tabMenuPanel.gameObject.SetActive(true);
            }
        }

        // パーティフレームをデプロイ
        private async Task DeployFrameWindowPanel()
        {
            if (null == _frameWindowPanel)
            {
                // Fixed 850x700 frame, offset -638 left and -350 top, with height stretching off.
                var layoutOption = new LayoutOption { Width = 850, Height = 700, MarginTop = -350, MarginLeft = -638, StretchHeight = false };
                _frameWindowPanel = await frameWindowPanelPrefab.Deploy(deployer: this, layoutOption: layoutOption);
                _frameWindowPanel.Refresh(FrameWindowType.None);
            }
            else
            {
                _frameWindowPanel.gameObject.SetActive(true);
            }

            // Runs on every deploy, both new and reactivated: on wide screens the frame is
            // rescaled and moved to (-516, 272).
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                //表示位置更新
                _frameWindowPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _frameWindowPanel.transform.localPosition = new Vector2(-516f, 272f);
            }
        }

        // ユニット詳細ウィンドウをデプロイ(ユニット詳細で初起動)
        private async Task DeployUnitDetailPanel()
        {
            // New unit panels forward lock changes and accessory changes to the page model.
            if (null == _unitDetailPanel)
            {
                // ユニットデータ
                var option = new ListLayoutOption { MarginLeft = 980, Width = 280, Height = 520, MarginTop = 10, UseCenterAnchor = true };
                _unitDetailPanel = await CommonComponentPrefabCache.Instance.DeployUnitDetailPanel(this, option);
                _unitDetailPanel.OnUnitLockOrUnlock = (unit, isLock) =>
                {
                    PageModel.ChangeUnitParamter(unit);
                };
                _unitDetailPanel.OnAccessoryChanged = unit =>
                {
                    PageModel.InvokeUnitAccessoryChange(unit);
                };
            }

            // On wide screens the panel is moved to (265, 0) but, unlike the accessory and
            // guardian panels, not rescaled.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                //表示位置更新
                _unitDetailPanel.transform.localPosition = new Vector2(265f, 0f);
            }
        }
    }
}
