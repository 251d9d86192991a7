/*
 * Drives the battle map's pre-battle ready page. PageBind queues PreloadAsync on the preloader.
 * PreloadAsync wires the start, stage info, party info and map/unit-group switch buttons, and
 * draws the route panel for the first unit group. It redraws that panel whenever the view asks for
 * another index. In full-auto mode the buttons are hidden and the start button is clicked in code
 * whenever the state is Ready. Entering the ready layer may start a tutorial scenario, and
 * finishing one chains into the next if that tutorial also belongs to map opening.
 */
using UnityEngine;
using static System.Diagnostics.Debug;
using System.Linq;
using UniRx;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System;
using UnityEngine.UI;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using Gemini.Resource;
using Gemini.Scenario;

namespace Gemini
{
    /// <summary>
    /// バトルマップページの準備状態を扱うバインダーです．
    /// </summary>
    public class BattleMapReadyBinder : PageBinderBase<BattleMapModel, BattleMapPreloader>
    {
        [SerializeField] private Button startButton;
        [SerializeField] private Button stageInfoButton;
        [SerializeField] private Button unitGroupInfoButton;
        [SerializeField] private Text selectedUnitGrupNameText;
        [SerializeField] private Image selectedRouteImage;
        [SerializeField] private Text selectedRouteText;
        [SerializeField] private ScrollRect routeScroll;
        [SerializeField] private BattleMapEventIcon eventIconPrefab;
        [SerializeField] private AudioClip startSe;
        [SerializeField] private BattleMapPartyInfoDialog battleMapPartyInfoDialogPrefab;

        [SerializeField] private RectTransform unitGroupPanel;
        [SerializeField] private Button unitGroupAndMapSwitchingButton;
        private ScenarioMainDialog _scenarioMainDialog;

        public override SceneFlag MySceneFlag => SceneFlag.BattleMap;

        protected override UiSceneType? MySceneType => UiSceneType.BattleMapEnd;

        protected override DestinationPageType MyPageType => DestinationPageType.Battle_Prepare;

        protected override void PageBind(SceneModel model)
        {
            model.FindModel<BattleMapPreloader>().PushPreloader(async () =>
            {
                await PreloadAsync(model);
            });

            // Only a tutorial whose timing is BattleMapOpen starts here; any other tutorial is
            // ignored on this layer change.
            model.View.OnLayerChangeTo(ViewLayerFlagName.BattleMapReady).Subscribe(async (layer) =>
            {
                // Tutorialだったらその時に入れるタイミングならば新チュートリアルを開始する
                var tutorialInfo = TutorialInfo.Instance;
                if (tutorialInfo.IsTutorialActive())
                {
                    var tutorial = tutorialInfo.GetNextTutorial();
                    if (null != tutorial)
                    {
                        if (TutorialTimingType.BattleMapOpen == tutorial.TimingType)
                        {
                            await PlayTutorial(tutorial);
                        }
                    }
                }
            })
        .AddTo(model).AddTo(this).AddTo(Disposables);
            // Runs PlayTutorialUiScene each time the map model asks for a UI tutorial.
            model.FindModel<BattleMapModel>().OnPlayUiTutorial.Subscribe(async _ =>
            {
                await PlayTutorialUiScene();
            });
        }

        public Task PreloadAsync(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            startButton.OnPush(startSe, _ =>
            {
                // The voice belongs to the leader of the first unit group; First throws if there
                // are no groups.
                var voiceSetting = VoiceSetting.CreateInstance(map.UnitGroups.First().Leader.UnitId.ToString(), VoiceType.Trigger_BattleMapStart);

                voiceSetting.PlayVoice();
                // Setting State to Start ends the ready phase; the touch layer also drops any held
                // unit group on this state.
                map.State = BattleMapState.Start;
            });
            stageInfoButton.OnClick(async _ =>
            {
                // Errors from the dialog go to the global handler so they do not escape the async
                // click handler.
                try
                {
                    await StageInfoDialog.ShowDialog(new StageInfoDialog.DialogParameter(PageModel.Stage.CurrentState.Entity), this);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            }, 0.5f,null);
            unitGroupInfoButton.OnClick(async _ => {
                var dialog = await BattleMapPartyInfoDialog.DeployAsDialog(battleMapPartyInfoDialogPrefab,this);
                dialog.Show(new BattleMapPartyInfoDialog.ShowParameter());
                            }, 0.5f,null);
            // Index 0, so the first unit group's route is shown before any selection.
            UpdateRouteSubWindow(map, 0);

            map.View.updateRouteSubWindow.Subscribe(i =>
            {
                UpdateRouteSubWindow(map, i);
            }).AddTo(Disposables);
            
            // The unit-group panel starts hidden and the switch button toggles it.
            unitGroupPanel.gameObject.SetActive(false);
            unitGroupAndMapSwitchingButton.OnClick(_ =>
            {
                unitGroupPanel.gameObject.SetActive(!unitGroupPanel.gameObject.activeSelf);
                // Reads activeSelf after the toggle, so true is passed when the panel is now
                // hidden and the map is in view.
                map.SwitchMapAndUnitGroup(!unitGroupPanel.gameObject.activeSelf);
             });

            // Full auto hides the manual buttons, but BattleMapFullAutoStart still clicks the
            // start button from code.
            if (map.IsFullAuto)
            {
                startButton.gameObject.SetActive(false);
                stageInfoButton.gameObject.SetActive(false);
                unitGroupInfoButton.gameObject.SetActive(false);
            }

            // The check runs on every state emission, so in full auto the start fires whenever the
            // state becomes Ready.
            map.OnState.Subscribe(s =>
            {
                BattleMapFullAutoStart(map);
            }).AddTo(Disposables);
            return Task.CompletedTask;
        }
        private void BattleMapFullAutoStart(BattleMapModel map)
        {
            if (map.IsFullAuto)
            {
                if (map.State == BattleMapState.Ready)
                {
                    // Invoke runs the button's onClick listeners just as a tap would.
                    startButton.onClick.Invoke();
                }
            }
        }
        public void UpdateRouteSubWindow(BattleMapModel map, int unitGroupIndex)
        {
            // Destroy takes effect at frame end, so the child count stays stable during this loop
            // and old icons go before new ones are added.
            for (int i = 0; i < routeScroll.content.childCount; i++)
                Destroy(routeScroll.content.GetChild(i).gameObject);

            // unitGroupIndex must be a valid index into UnitGroups; the group's RouteIndex then
            // picks the route whose name, sprite and events are shown.
            var group = map.UnitGroups[unitGroupIndex];

            selectedUnitGrupNameText.text = group.UnitGroupName;
            // GetButton is chosen by whether the route is the main one.
            selectedRouteImage.sprite = map.UiResource.GetButton(map.Routes[group.RouteIndex].IsMain);
            selectedRouteText.text = map.Routes[group.RouteIndex].RouteName;
            
            var route = map.Routes[group.RouteIndex];

            // Only event types that IsRouteEvent accepts get icons. Each icon is valued from the
            // event, the group's squad and the route's battle attribute.
            foreach (var e in route.Events.Where(ev => BattleMapEventIcon.IsRouteEvent(ev.EventType)))
            {
                var eventSprite = map.EventResource.GetEventSprite(e);
                var icon = Instantiate(eventIconPrefab, routeScroll.content);
                icon.SetIcon(eventSprite.icon);
                
                icon.SetValuation(e,group.squad,route.BattleAttribute);
            }

        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Has two paths. A BattleMapEnd tutorial plays as a scenario dialog and returns. Any other
        /// tutorial hides a dialog that is still open, and a Gacha tutorial also loads the Home
        /// scene.
        /// </summary>
        private async Task PlayTutorial(TutorialEntity tutorial)
        {
            if (null == tutorial)
            {
                GeLogger.Warning($"nextTutorial is null...");
                return;
            }

            if (UiSceneType.BattleMapEnd == tutorial.UiSceneType)
            {
                // 演出時のSE、BGMを保存
                ScenarioPlayerManager.Instance.SaveAudioClip();
                
                _scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
                _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
                {
                    ScenarioResourceId = tutorial.ScenarioResourceId,
                    IsBackSceneFlag = true,
                    IsTutorialFlag = true,
                    OnScenarioEnd = async () => {
                        // The tutorial is progressed before GetNextTutorial so the lookup returns
                        // the following tutorial rather than the one just played.
                        _scenarioMainDialog.Hide();
                        _scenarioMainDialog = null;
                        TutorialInfo.Instance.ProgressTutorial();
                        
                        // 演出時のSE、BGMを戻す
                        ScenarioPlayerManager.Instance.RestoreAudioClipAndPlayBgm();

                        // シナリオが最後まで流れた
                        var tutorialAfterScenario = TutorialInfo.Instance.GetNextTutorial();
                        // With no next tutorial, null never equals BattleMapOpen, so the chain
                        // stops.
                        if (TutorialTimingType.BattleMapOpen == tutorialAfterScenario?.TimingType)
                        {
                            await PlayTutorial(tutorialAfterScenario);

                        }
                    }
                });
                return;
            }

            // Closes a scenario dialog left open from an earlier scenario tutorial before changing
            // scene.
            if (null != _scenarioMainDialog)
            {
                _scenarioMainDialog.Hide();
            }
           
            // Only Gacha triggers a scene change; other types do nothing further.
            switch (tutorial.UiSceneType)
            {
                case UiSceneType.Gacha:
                    {
                        await SceneModel.Loader.Load(SceneFlag.Home, true);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
