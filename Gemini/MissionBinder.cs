/*
 * Drives the mission page. Each time the page is entered, it refreshes mission data from the
 * server and plays the home character's mission voice line. On first use it deploys the tab menu
 * and the mission window, then refreshes the window and returns to the main tab. Tab selections
 * from the menu are forwarded to the window's tab index.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;
using UniRx;

namespace Gemini {
    public class MissionBinder : PageBinderBase<MissionModel, MissionPagePreloader>
    {
        /// <summary>
        /// The main tab is restored on every page entry.
        /// </summary>
        private const MissionTabType DefaultTabType = MissionTabType.Main;

        public override SceneFlag MySceneFlag
        {
            get { return SceneFlag.Mission; }
        }

        protected override UiSceneType? MySceneType => UiSceneType.Mission;
        protected override DestinationPageType MyPageType => DestinationPageType.Home;

        private TabMenuPanel _tabMenuPanel;

        [SerializeField] private MissionWindow missionWindowPrefab;

        private MissionWindow _missionWindow;

        

        private async Task InitializeTabMenuPanel(SceneModel model, MissionModel pageModel)
        {
            _tabMenuPanel = await CommonComponentPrefabCache.Instance.DeployTabMenuPanel(this);
            // As the first sibling, the tab menu is drawn behind the elements deployed after it.
            _tabMenuPanel.transform.SetAsFirstSibling();
            _tabMenuPanel.Initialize(PageModel.TabMenu, (int) DefaultTabType);
            
            _tabMenuPanel.OnTabIndex.Subscribe(index =>
            {
                // The tab menu exists before the window, so tab events can arrive while the window
                // is still null.
                if (_missionWindow != null)
                {
                    _missionWindow.SetTabIndex(index);
                }
            }).AddTo(_tabMenuPanel);
        }

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            // Server mission data is awaited before the window refresh below reads it.
            await MissionService.Instance.Update();
            var homeModel = SceneModel.FindModel<HomeModel>();
            VoiceManager.Instance.StopVoice();
            VoiceSetting.CreateInstance(homeModel.CharacterUnitId.ToString(), VoiceType.Mission06)
                .PlayVoice();

            // The tab menu is created first because the window's InitTab needs it.
            if (_tabMenuPanel == null)
            {
                await InitializeTabMenuPanel(SceneModel, PageModel);
            }

            if (_missionWindow == null)
            {
                var missionWindow = await missionWindowPrefab.Deploy(
                    missionWindowPrefab,
                    this, new LayoutOption
                    {
                        MarginLeft = 145,
                        Width = 1120,
                        Height = 520,
                        MarginTop = 10,
                        UseCenterAnchor = true
                    });

                _missionWindow = missionWindow;
                _missionWindow.InitTab(_tabMenuPanel);
                await _missionWindow.Refresh();
            }
            else
            {
                await _missionWindow.Refresh();
            }

            // The tab is switched only when it differs, which avoids a redundant tab change when
            // it is already on main.
            if (_tabMenuPanel.CurrentTabIndex != (int) DefaultTabType)
            {
                _tabMenuPanel.SetActiveTab((int) DefaultTabType);
            }
            
            await PlayTutorialUiScene();
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        protected override void PageBind(SceneModel model)
        {
        }
    }
}
