/*
 * Plays scenario dialogs for UI-scene tutorials and for the step-based main tutorial, and controls
 * the loading blocker and saved BGM around them. PlayUiTutorial plays a UI scene's queued orders
 * one by one and saves each finished order to the server. PlayTutorial skips steps that have no
 * scenario, moves to the step's screen or battle through MoveToScene, then shows the scenario.
 * When that scenario ends, StepNumberCheck progresses or saves the tutorial and often calls
 * PlayTutorial again for the next step. A non-null _scenarioMainDialog blocks overlapping playback
 * until ResetScenarioDialog clears it. Subscriptions to ExceptionHandler.OnEventOccurs tear the
 * dialog down when an error event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using Gemini.Config;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.Scenario;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;

namespace Gemini.Resource
{
    [Prefab("ScenarioPlayerManager", true)]
    public class ScenarioPlayerManager: SingletonMonoBehaviour<ScenarioPlayerManager>, IDeployerComponent
    {
        /// <summary>
        /// Set by Initialized; blocker, scene-load and model lookups all go through it, so it must
        /// be set before any play method runs.
        /// </summary>
        private SceneModel _sceneModel;
        /// <summary>
        /// Non-null while a scenario dialog is deployed; both play methods return early while it is
        /// set, and ResetScenarioDialog clears it.
        /// </summary>
        private ScenarioMainDialog               _scenarioMainDialog;

        /// <summary>
        /// Null until SaveAudioClip runs; RestoreAudioClipAndPlayBgm replays whatever it holds.
        /// </summary>
        private AudioClip _saveAudioClip = null;

        /// <summary>
        /// True while a UI-tutorial scenario is shown; cleared when that scenario ends or an error
        /// event is raised.
        /// </summary>
        public static bool IsUiTutorial = false;
        /// <summary>
        /// Set when a main-tutorial scenario is shown; in this code it is cleared only in the
        /// EndTutorial_1 branch of StepNumberCheck.
        /// </summary>
        public static bool IsTutorial   = false;

        /// <summary>
        /// Every call uses ?., so leaving either BGM setting unassigned in the prefab just skips
        /// that BGM change.
        /// </summary>
        [SerializeField]
        private BgmSetting _homeBgmSetting = null;

        [SerializeField]
        private BgmSetting _officeBgmSetting = null;

        /// <summary>
        /// Single error subscription for the main tutorial chain; PlayTutorial creates it only when
        /// it is null, so nested PlayTutorial calls reuse the outer one.
        /// </summary>
        private IDisposable _scenarioPlayStream;

        private bool isDeployedUnitIcon;

        private bool _isSwitchCommandPanel;

        public ScenarioPlayerManagerModel Model => _model;

        private ScenarioPlayerManagerModel _model = new ScenarioPlayerManagerModel();

        SceneModel IDeployerComponent.SceneModel => _sceneModel;

        /// <summary>
        /// 現在再生中BGMを保持する
        /// </summary>
        public void SaveAudioClip()
        {
            _saveAudioClip = AudioManager.Instance.CurrentBgm;
        }

        /// <summary>
        /// 戦闘前BGMを再度再生する
        /// </summary>
        public void RestoreAudioClipAndPlayBgm()
        {
            // Before any SaveAudioClip call this passes null to PlayBgm.
            AudioManager.Instance.PlayBgm(_saveAudioClip, 0.5f);
        }

        public void Initialized(SceneModel model)
        {
            // A null model is ignored and the previous scene model is kept.
            if (model == null) return;

            _sceneModel = model;
        }

        /// <summary>
        /// Hides and forgets the current dialog so either play method can start again, then
        /// destroys leftover scenario objects and their clones, looked up by the names in
        /// ScenarioConfig.
        /// </summary>
        public void ResetScenarioDialog()
        {
            if (_scenarioMainDialog != null)
            {
                _scenarioMainDialog.Hide();
            }

            _scenarioMainDialog = null;

            foreach (var objectName in ScenarioConfig.ScenarioNameObjects)
            {
                // GameObject.Find only returns active objects, so inactive leftovers with these
                // names are not destroyed here.
                var scenarioObject = GameObject.Find(objectName);
                if (scenarioObject != null)
                    Destroy(scenarioObject);

                var gameObjectForClone = GameObject.Find(ScenarioConfig.CombineCloneString(objectName));
                if (gameObjectForClone != null)
                    Destroy(gameObjectForClone);
            }
        }

        public async Task PlayUiTutorial(UiSceneType? uiSceneType, Action onCompleted = null)
        {
            // Skips UI tutorials while the main tutorial is active or another scenario is showing,
            // before any blocker is shown.
            if (TutorialInfo.Instance.IsTutorialActive() || _scenarioMainDialog != null) return;

            if (uiSceneType == null || TutorialUiSceneService.Instance.IsCompleted(uiSceneType.Value)) return;

            VisibleBlocker();

            if (uiSceneType is null)
            {
                HideBlocker();
                return;
            }

            // Each call plays only the first order; its end callback removes that order and calls
            // this method again while more remain.
            var tutorialUiSceneOrders = TutorialUiSceneService.Instance.GetTutorialUiSceneOrderEntity(uiSceneType.Value);
            if (tutorialUiSceneOrders.Count <= 0)
            {
                HideBlocker();
                return;
            }

            // ここからチュートリアルシナリオ再生.
            IDisposable scenarioPlayStream = null;
            // Declared before assignment so the handler can dispose its own subscription. On an
            // error event it drops onCompleted so it never runs, stops the focus animation and
            // tears down the dialog.
            scenarioPlayStream = ExceptionHandler.Instance.OnEventOccurs.Subscribe(_ =>
                                                                                   {
                                                                                       IsUiTutorial = false;
                                                                                       onCompleted  = null;
                                                                                       scenarioPlayStream?.Dispose();
                                                                                       scenarioPlayStream = null;
                                                                                       Model.StopFocusAnimation();
                                                                                       ResetScenarioDialog();
                                                                                   });

            // The blocker stays up until the dialog has been deployed.
            _scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
            HideBlocker();

            IsUiTutorial = true;
            // Count was checked above, so FirstOrDefault returns the first order here.
            var tutorialUiScene = tutorialUiSceneOrders.FirstOrDefault()?.TutorialUiScene;
            _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
                                             {
                                                     ScenarioResourceId  = tutorialUiScene.ScenarioResourceId,
                                                     IsBackSceneFlag     = true,
                                                     IsTutorialFlag      = false,
                                                     OnScenarioEnd       = async () =>
                                                                           {
                                                                               try
                                                                               {
                                                                                   // -1 marks a missing order, in which case nothing is
                                                                                   // saved.
                                                                                   var tutorialUiSceneId = tutorialUiSceneOrders.FirstOrDefault()?.TutorialUiSceneId ?? -1;
                                                                                   if (tutorialUiSceneId != (-1))
                                                                                   {
                                                                                       await ServerProvider.Model.TutorialUiScene.SaveTutorialUiScene(tutorialUiSceneId);
                                                                                   }
                                                                                   IsUiTutorial = false;
                                                                                   if (tutorialUiSceneOrders.Count > 0)
                                                                                   {
                                                                                       // Example: with 3 orders, the first scenario ends, 2
                                                                                       // remain, and the next is played; when the last one
                                                                                       // ends, 0 remain and onCompleted runs. The dialog is
                                                                                       // reset before recursing, otherwise the recursive
                                                                                       // call's guard on _scenarioMainDialog would return
                                                                                       // at once.
                                                                                       tutorialUiSceneOrders.RemoveAt(0);
                                                                                       if (tutorialUiSceneOrders.Count > 0)
                                                                                       {
                                                                                           ResetScenarioDialog();
                                                                                           await PlayUiTutorial(uiSceneType, onCompleted);
                                                                                           return;
                                                                                       }
                                                                                   }

                                                                                   onCompleted?.Invoke();
                                                                                   Model.StopFocusAnimation();
                                                                                   ResetScenarioDialog();
                                                                               }
                                                                               catch (Exception e)
                                                                               {
                                                                                   // Errors inside the end callback go to
                                                                                   // ExceptionHandler instead of escaping the callback.
                                                                                   ExceptionHandler.Instance.Handle(e);
                                                                               }
                                                                           }
                                             });
        }

        /// <summary>
        /// Plays the next main tutorial step. It first moves to that step's screen or battle, then
        /// shows its scenario. canNotPlayedScenario runs when no scenario is played.
        /// completedPlayedScenario runs after the scenario ends normally.
        /// onStart runs as the play starts; runBeforeTutorialMovie just before the scenario shows,
        /// runAfterTutorialMovie as soon as it ends normally, and onComplete after
        /// completedPlayedScenario. Outside opening-movie mode the voice keeps playing when the
        /// scenario closes, as when play goes on into another scene.
        /// </summary>
        public async Task PlayTutorial(Func<Task> canNotPlayedScenario = null, Func<Task> completedPlayedScenario = null, bool isOpeningMovieMode = true,
                                       Func<Task> onStart = null, Func<Task> onComplete = null,
                                       Func<Task> runBeforeTutorialMovie = null, Func<Task> runAfterTutorialMovie = null)
        {
            // 他のシナリオが再生されている場合は再生しない
            if (_scenarioMainDialog != null)
                return;

            // onStart runs before the active-tutorial check, so it runs even when no scenario ends
            // up playing.
            if (onStart != null)
                await onStart();

            TutorialInfo tutorial = TutorialInfo.Instance;

            // This blocker is hidden on each early return below and after the dialog is shown.
            VisibleBlocker();
            if (!tutorial.IsTutorialActive())
            {
                if (canNotPlayedScenario != null)
                    await canNotPlayedScenario();
                canNotPlayedScenario = null;
                completedPlayedScenario = null;
                HideBlocker();
                return;
            }

            // A null next tutorial means no step remains to play.
            var nextTutorial = TutorialInfo.Instance.GetNextTutorial();
            if (nextTutorial is null)
            {
                if (canNotPlayedScenario != null)
                    await canNotPlayedScenario();
                HideBlocker();
                return;
            }

            // ステップ増やす処理
            SwitchStepNumber(nextTutorial.StepNumber);

            // シナリオ、バトルの直前にステップ番号増やす必要があるため、
            // 増やしたステップ番号のチュートリアルを再取得
            nextTutorial = TutorialInfo.Instance.GetNextTutorial();
            // For Summon and default scene types MoveToScene itself may call canNotPlayedScenario,
            // so it can run even when a scenario is shown afterwards.
            await MoveToScene(nextTutorial, canNotPlayedScenario, completedPlayedScenario);

            // Set only by a subscription created in this call; if an earlier call already owns
            // _scenarioPlayStream, that subscription sets the earlier call's flag instead.
            var isEventOccurs = false;
            if (_scenarioPlayStream == null)
            {
                // OnEventOccursの受信ストリームの破棄を行うのに通知後に各チュートリアルの受信ストリームが破棄されないよう制御
                _scenarioPlayStream = ExceptionHandler.Instance.OnEventOccurs.Subscribe(_ =>
                                                                                        {
                                                                                            _scenarioPlayStream?.Dispose();
                                                                                            _scenarioPlayStream = null;
                                                                                            isEventOccurs = true;
                                                                                            TutorialInfo.Instance.Param.IsEpisodeScenario = false;
                                                                                            completedPlayedScenario = null;
                                                                                            canNotPlayedScenario = null;
                                                                                            ResetScenarioDialog();
                                                                                        });
            }

            // Checked again because the awaits above can let another dialog be deployed in the
            // meantime.
            if (_scenarioMainDialog != null)
                return;

            if (runBeforeTutorialMovie != null)
                await runBeforeTutorialMovie();

            // ここからチュートリアルシナリオ再生
            _scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
            IsTutorial = true;
            _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(isOpeningMovieMode)
                                             {
                                                     ScenarioResourceId  = nextTutorial.ScenarioResourceId,
                                                     IsBackSceneFlag     = true,
                                                     IsTutorialFlag      = true,
                                                     OnScenarioEnd       = async () =>
                                                                           {
                                                                               try
                                                                               {
                                                                                   TutorialInfo.Instance.Param.IsEpisodeScenario = false;

                                                                                   // After an error event, the after-movie callback,
                                                                                   // step check and completion callbacks are all
                                                                                   // skipped.
                                                                                   if (isEventOccurs == false)
                                                                                   {
                                                                                       if (runAfterTutorialMovie != null)
                                                                                           await runAfterTutorialMovie();
                                                                                       // Uses the step of the scenario that just ended and
                                                                                       // passes a no-op completion callback; the caller's
                                                                                       // completedPlayedScenario runs below instead.
                                                                                       await StepNumberCheck(nextTutorial.StepNumber, async () => await Task.CompletedTask);
                                                                                       // Disposed only after StepNumberCheck, which may
                                                                                       // call PlayTutorial for the next step; those nested
                                                                                       // calls see this subscription still set and do not
                                                                                       // subscribe again.
                                                                                       _scenarioPlayStream?.Dispose();
                                                                                       _scenarioPlayStream = null;
                                                                                       if (completedPlayedScenario != null)
                                                                                           await completedPlayedScenario();
                                                                                       if (onComplete != null)
                                                                                           await onComplete();
                                                                                   }
                                                                                   canNotPlayedScenario = null;
                                                                                   completedPlayedScenario = null;
                                                                               }
                                                                               catch (Exception e)
                                                                               {
                                                                                   ExceptionHandler.Instance.Handle(e);
                                                                               }
                                                                           }
                                             });
            // Hidden once the dialog is shown, not when the scenario ends.
            HideBlocker();
        }

        /// <summary>
        /// Chooses the destination from the step's UiSceneType, loads that screen or battle, and
        /// then applies the saved volume options. The early returns on a bad stage setting or on an
        /// error also skip the volume update at the end.
        /// </summary>
        private async Task MoveToScene(TutorialEntity nextTutorial, Func<Task> canNotPlayedScenario, Func<Task> completedPlayedScenario)
        {
            switch (nextTutorial.UiSceneType)
            {
                case UiSceneType.StoryQuest:
                    try
                    {
                        var questService = ServerProvider.Model.Quest;

                        // チュートリアル用ステージの設定にバグがある場合は処理を止める
                        if (nextTutorial.AreaZoneStageId.HasValue is false)
                        {
                            GeLogger.Warning("invalid tutorial master setting... nextTutorial.AreaZoneStageId is null");
                            HideBlocker();
                            return;
                        }

                        var stage = questService.GetAreaZoneStage(nextTutorial.AreaZoneStageId.Value);

                        // チュートリアル用ステージがマスターに存在しない場合は処理を止める
                        if (stage is null)
                        {
                            GeLogger.Warning($"invalid tutorial master setting... area_zone_stage_id:{nextTutorial.AreaZoneStageId.Value} is not exist");
                            HideBlocker();
                            return;
                        }

                        // The basic quest is started on the server before the battle map scene
                        // loads.
                        await questService.StartBasicQuest(stage, 1, false);

                        await _sceneModel.Loader.Load(SceneFlag.BattleMap);
                        ResetScenarioDialog();
                        canNotPlayedScenario = null;
                        completedPlayedScenario = null;
                    }
                    catch (Exception e)
                    {
                        // After the error is handled the method returns, so the volume update
                        // below is skipped.
                        ExceptionHandler.Instance.Handle(e);
                        return;
                    }

                    break;
                case UiSceneType.EliteQuest:
                    await BattleLoadUtil.LoadBattle(_sceneModel, nextTutorial);
                    canNotPlayedScenario = null;
                    completedPlayedScenario = null;
                    break;
                case UiSceneType.Summon:
                {
                    // In Summon steps canNotPlayedScenario runs before the scene loads, even
                    // though PlayTutorial still shows a scenario afterwards.
                    if (canNotPlayedScenario != null)
                        await canNotPlayedScenario();

                    // The step number, cast to TutorialState, chooses which screen is loaded.
                    var state = (TutorialState)nextTutorial.StepNumber;
                    switch (state)
                    {
                        case TutorialState.S_6_Gacha_1:
                            var gachaModel = _sceneModel.FindModel<GachaPageModel>();
                            IDisposable switchGemGachaStream = null;
                            // Subscribing before the Gacha load lets the handler catch the first
                            // page-deploy notification raised during loading; it switches to the
                            // gem gacha and then disposes itself.
                            switchGemGachaStream = gachaModel.Tutorial.OnDeployedGachaPageBinder.First()
                                                             .Subscribe(
                                                                        _ =>
                                                                        {
                                                                            gachaModel.Tutorial.SwitchGemGacha();
                                                                            switchGemGachaStream?.Dispose();
                                                                            switchGemGachaStream = null;
                                                                        });
                            await _sceneModel.Loader.Load(SceneFlag.Gacha);
                            break;
                        case TutorialState.S_7_EpisodeLiesel_1:
                        case TutorialState.S_9_EpisodeLiesel_3:
                            await _sceneModel.Loader.Load(SceneFlag.DearEvent);
                            _officeBgmSetting?.Play();
                            break;
                        case TutorialState.EndTutorial_1:
                            await _sceneModel.Loader.Load(SceneFlag.Home);
                            _homeBgmSetting?.Play();
                            break;
                        default:
                            await _sceneModel.Loader.Load(SceneFlag.Home);
                            break;
                    }

                    canNotPlayedScenario = null;
                    completedPlayedScenario = null;
                }
                    break;
                case UiSceneType.Dashboard:
                case UiSceneType.Unknown:
                default:
                    // Dashboard, Unknown and any other type load no scene; they only run
                    // canNotPlayedScenario and reset the dialog.
                    if (canNotPlayedScenario != null)
                        await canNotPlayedScenario();

                    ResetScenarioDialog();
                    canNotPlayedScenario = null;
                    completedPlayedScenario = null;
                    break;
            }

            // シナリオで共有の音量設定を反映しておく
            var options = OptionService.Instance.OptionData;
            // Skipped when no option data is loaded.
            if (options != null)
            {
                AudioManager.Instance.SetVolume(options);
                VoiceManager.Instance.SetVolume(options);
            }
        }
     
        public bool IsSwitchCommandPanel => _isSwitchCommandPanel;

        /// <summary>
        /// 特定ユニットのエピソードを完了した時のイニシャライザ
        /// UI側での演出終了時に明示的に指定を行う。
        /// </summary>
        public Action EndUnitEpisodeScenarioForTutorial { get; set; } = null;

        public void OnTutorialProgress()
        {
            TutorialInfo.Instance.ProgressTutorial();
        }

        public async Task OnSaveTutorial()
        {
            await TutorialInfo.Instance.SaveTutorial();
        }

        /// <summary>
        /// Invoked and cleared at the start of StepNumberCheck, so a handler set here runs at most
        /// once, after the next main-tutorial scenario ends normally.
        /// </summary>
        public Action OnEndTutorialOnce { get; set; } = null;

        /// <summary>
        /// Progresses the current step, then passes the new next step to SwitchStepNumber. If that
        /// step is also in the listed set, it is progressed in turn, so a run of listed steps is
        /// passed in one call.
        /// </summary>
        private void ProgressNextTutorial(int stepNumber)
        {
            OnTutorialProgress();
            var nextTutorial = TutorialInfo.Instance.GetNextTutorial();

            if (nextTutorial is not null)
            {
                SwitchStepNumber(nextTutorial.StepNumber);
            }
        }

        /// <summary>
        /// For the listed steps the tutorial is progressed at once, without a scenario for that
        /// step; PlayTutorial then re-reads the next step. Any other step returns without change.
        /// </summary>
        private void SwitchStepNumber(int stepNumber)
        {
            var state = (TutorialState)stepNumber;
            switch (state)
            {
                case TutorialState.S_1_EpisodeKurena_1:
                case TutorialState.S_2_EpisodeKurena_2:
                case TutorialState.S_8_EpisodeLiesel_2:
                case TutorialState.EpisodeKurena_Extra_1:
                case TutorialState.EpisodeKurena_Extra_2:
                    ProgressNextTutorial(stepNumber);
                    break;
                default:
                    return;
            }
        }
      
        /// <summary>
        /// Runs after a main-tutorial scenario ends normally. Each branch may progress and save the
        /// tutorial, reset the dialog, load a scene and call PlayTutorial again with no-op
        /// callbacks and opening-movie mode off, chaining into the next step; branches with only
        /// break do nothing.
        /// </summary>
        private async Task StepNumberCheck(int stepNumber, Func<Task> completedPlayedScenario)
        {
            OnEndTutorialOnce?.Invoke();
            OnEndTutorialOnce = null;

            var state = (TutorialState)stepNumber;
            switch (state)
            {
                case TutorialState.S_1_EpisodeKurena_1:
                    break;
                case TutorialState.S_2_EpisodeKurena_2:
                    break;
                case TutorialState.S_3_EpisodeOrlaya_1:
                    // This step is progressed but not saved before returning to Home.
                    OnTutorialProgress();

                    ResetScenarioDialog();
                    await _sceneModel.Loader.Load(SceneFlag.Home);
                    
                    await PlayTutorial(async () => await Task.CompletedTask
                                     , async () => await Task.CompletedTask
                                     , false);
                    break;
                case TutorialState.S_4_BattleOrlaya_2:
                    OnTutorialProgress();
                    // Saved after progressing, so the stored state includes the new step; no
                    // further scenario is started from here.
                    await OnSaveTutorial();

                    ResetScenarioDialog();
                    break;
                case TutorialState.S_5_EpisodeOrlaya_2:
                    // The blocker covers the save, gacha banner preload and the switch to the
                    // Gacha scene.
                    VisibleBlocker();
                    OnTutorialProgress();
                    await OnSaveTutorial();
                    ResetScenarioDialog();

                    // 5章終了のタイミングで、初期ガチャの情報を取ってきてガチャバナーの初期化を行う。
                    var gachaEntity = await ServerProvider.Model.Gacha.LoadCurrentGacha();
                    // Banners are preloaded one after another for each gacha in the current list.
                    foreach (var gacha in gachaEntity.GetGachaList())
                    {
                        var resourceId = gacha.MenuResourceId;
                        await BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Gacha, resourceId).Preload();
                    }

                    _homeBgmSetting?.Play();

                    // Called without a null check; PlayTutorial always passes a no-op here.
                    await completedPlayedScenario();

                    // ここでロード中の背景を非表示化しておかないと、先ほどの背景が一瞬見えた後に切り替わるため、強制対応
                    _sceneModel.World.DisplayedBackground(false);

                    await _sceneModel.Loader.Load(SceneFlag.Gacha);

                    await PlayTutorial(async () => await Task.CompletedTask
                                     , async () => await Task.CompletedTask
                                     , false);
                    HideBlocker();
                    HideBlocker();
                    break;
                case TutorialState.S_6_Gacha_1:
                    // No progress or save here; the next PlayTutorial reads the step from
                    // TutorialInfo as it stands.
                    ResetScenarioDialog();
                    await PlayTutorial(async () => await Task.CompletedTask
                                     , async () => await Task.CompletedTask
                                     , false);

                    break;
                case TutorialState.S_7_EpisodeLiesel_1:
                    // Progress and save come first, so the PlayTutorial call below picks up the
                    // following step.
                    OnTutorialProgress();
                    await OnSaveTutorial();

                    ResetScenarioDialog();

                    await PlayTutorial(async () => await Task.CompletedTask
                                     , async () => await Task.CompletedTask
                                     , false);

                    break;
                case TutorialState.S_8_EpisodeLiesel_2:
                    break;
                case TutorialState.S_9_EpisodeLiesel_3:
                    ResetScenarioDialog();

                    await _sceneModel.Loader.Load(SceneFlag.Home);
                    
                    await PlayTutorial(async () => await Task.CompletedTask
                                     , async () => await Task.CompletedTask
                                     , false);
                    // Runs after the nested PlayTutorial returns, which is once the next scenario
                    // is shown, not when it ends.
                    _homeBgmSetting?.Play();

                    break;
                case TutorialState.EndTutorial_1:
                    // Ending sequence: progress and save, then the Home model ends the tutorial,
                    // the button ban list is cleared, the CompletedTutorial callback fires once,
                    // and IsTutorial is reset.
                    OnTutorialProgress();
                    await OnSaveTutorial();

                    ResetScenarioDialog();

                    var homeModel = _sceneModel.FindModel<HomeModel>();
                    await homeModel.EndTutorialAsync();

                    homeModel.TutorialModel.ButtonClickBanList.Clear();
                    homeModel.TutorialModel.CompletedTutorial?.Invoke();
                    homeModel.TutorialModel.CompletedTutorial = null;

                    IsTutorial = false;

                    // BGMを元に戻す
                    _homeBgmSetting?.Play();
                    break;
                case TutorialState.EpisodeKurena_Extra_1:
                    break;
                case TutorialState.EpisodeKurena_Extra_2:
                    break;
            }
        }

        /// <summary>
        /// 画面中央にローディングアイコンと半透明のBlockerを呼び出す
        /// BlockerScreenのタッチイベントが外部受け取れないので、ローディングアイコンのないBlocker表示をpublicにしています。
        /// </summary>
        public void VisibleBlocker(bool isBlockOnly = false, bool isShowShadow = true)
        {
            // Three modes: isBlockOnly sends a by-name command to the tutorial blocker,
            // isShowShadow shows the loading screen, and otherwise only NonAnimationBlock is set.
            if (isBlockOnly)
            {
                _sceneModel.View.InvokeBlockerForTutorial(new BlockerForTutorialInfo(){MethodName = "VisibleTutorialBlocker"});
            }
            else if (isShowShadow)
            {
                VisibleScreenLoader();
            }
            else
            {
                // Without its shadow the blocker only stops input; nothing darkens the screen.
                _sceneModel.View.NonAnimationBlock = true;
            }
        }

        public void VisibleScreenLoader()
        {
            _sceneModel.View.ShowLoadingScreen();
        }

        /// <summary>
        /// 呼び出したブロッカーを削除
        /// </summary>
        public void HideBlocker(bool isBlockOnly = false, bool isHideShadow = true)
        {
            if (isBlockOnly)
            {
                _sceneModel.View.InvokeBlockerForTutorial(new BlockerForTutorialInfo(){MethodName = "HideTutorialBlocker"});
            }
            else if (isHideShadow)
            {
                HideScreenLoader();
            }
            else
            {
                // Mirrors VisibleBlocker; pass the same flags as the matching show call so the
                // same mechanism is released.
                _sceneModel.View.NonAnimationBlock = false;
            }
        }

        public void HideScreenLoader()
        {
            _sceneModel.View.HideLoadingScreen();
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();
    }
}
