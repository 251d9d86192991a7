/*
 * Runs the present page. On each entry it deploys the main list panel, the command panel, a pager
 * and a tab menu if they are missing, and keeps them in fields so later entries reuse them. Tab
 * changes and SetLeadPage reset the pager to page 1. The pager's handler then shows that tab's
 * page and refreshes MaxPage and the command panel. Receiving presents goes through the command
 * panel's button, and the page count is recomputed afterwards.
 */
#region

using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

#endregion

namespace Gemini
{
    public class PresentBinder : PageBinderBase<PresentPageModel, PresentPagePreloader>
    {
        private const PresentTabType DefaultTabType = PresentTabType.All;
        private TabMenuPanel _tabMenuPanel;
        private Pager _pager;

        [SerializeField] private PresentMainPanel mainPanel;

        private PresentMainPanel _mainPanel;

        [SerializeField] private PresentCommandPanel commandPrefab;
        private PresentCommandPanel _commandPanel;

        public override SceneFlag MySceneFlag => SceneFlag.Present;

        protected override UiSceneType? MySceneType => null;

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            if (_mainPanel == null)
            {
                var panel = await mainPanel.Deploy<PresentMainPanel>(mainPanel, this,
                    new LayoutOption
                    {
                        MarginLeft = 145, Width = 1130, Height = 520, MarginTop = 10, UseCenterAnchor = true
                    });
                _mainPanel = panel;
            }

            await _mainPanel.Initialize();

            if (_commandPanel == null)
            {
                LayoutOption option;
                // Screens wider than 16:9 place the command panel 175 units above the bottom
                // instead of 250.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    option = new LayoutOption
                    {
                        MarginLeft = 0, MarginBottom = 175, UseBottomAnchor = true
                    };
                }
                else
                {
                    option = new LayoutOption
                    {
                        MarginLeft = 0, MarginBottom = 250, UseBottomAnchor = true
                    };
                }

                _commandPanel = await commandPrefab.Deploy<PresentCommandPanel>(commandPrefab, this, option);
            }

            if (null == _pager)
            {
                var pager =
                    await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployPager(this,
                        new LayoutOption
                        {
                            MarginLeft = 190, MarginTop = 216, UseCenterAnchor = true
                        });
                _pager = pager;
                
                // On wider screens the pager is also scaled down and moved to a fixed local
                // position, replacing the position set by the layout margins.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _pager.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                    _pager.transform.localPosition = new Vector2(-365, 165);
                }

                _pager.OnPageChange = (page) =>
                {
                    // Pages of 0 or below are ignored; SetLeadPage relies on this when it writes
                    // -1.
                    if (page <= 0)
                    {
                        return;
                    }

                    var tabIndex = _tabMenuPanel.CurrentTabIndex;
                    _mainPanel.ChangeActive(tabIndex, page);
                    _pager.MaxPage = _mainPanel.GetMaxPage();
                    _commandPanel.SetActive((PresentTabType)tabIndex);
                };
            }

            // The pager must exist before the tab menu, because the tab subscription calls
            // SetLeadPage, which writes to _pager.
            if (_tabMenuPanel == null)
            {
                _tabMenuPanel = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance
                    .DeployTabMenuPanel(this);

                InitializeTabMenuPanel(SceneModel, PageModel);
            }

            // タブインデックス0なら画面を初期化
            if (_tabMenuPanel.CurrentTabIndex == 0)
            {
                SetLeadPage();
            }
            else
            {
                _tabMenuPanel.SetActiveTab(0);
            }

            // チュートリアル中の画面演出など定義できます
            await PlayTutorialUiScene();

            // Handlers are assigned rather than added, so re-entering the page replaces them
            // instead of stacking them.
            _commandPanel.OnReceiveButtonClick = async () =>
            {
                // MaxPage is refreshed after the awaited receive because receiving can change how
                // many pages the list needs.
                var isAutoSell = _commandPanel.SetAutoSellToggleState();
                await _mainPanel.ClickReceiveButton(isAutoSell);
                _pager.MaxPage = _mainPanel.GetMaxPage();
            };

            _mainPanel.OnReceivePresentClick = () =>
            {
                _pager.MaxPage = _mainPanel.GetMaxPage();
            };
        }

        /// <summary>
        /// Moving the tab menu to first sibling draws it beneath later UI; it starts on tab 0 and
        /// resets to the lead page for every index it publishes.
        /// </summary>
        private void InitializeTabMenuPanel(SceneModel model, PresentPageModel pageModel)
        {
            _tabMenuPanel.transform.SetAsFirstSibling();
            _tabMenuPanel.Initialize(PageModel.TabMenu, 0);

            _tabMenuPanel.OnTabIndex.Subscribe(index =>
            {
                SetLeadPage();
            }).AddTo(_tabMenuPanel);
        }

        /// <summary>
        /// Writing -1 first guarantees that the write of 1 changes the value even when the pager
        /// already showed page 1; the -1 itself is dropped by the OnPageChange guard.
        /// </summary>
        public void SetLeadPage()
        {
            _pager.CurrentPage = -1;
            _pager.CurrentPage = 1;
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        protected override void PageBind(SceneModel model)
        {
        }

        protected override DestinationPageType MyPageType => DestinationPageType.Present;
    }
}
