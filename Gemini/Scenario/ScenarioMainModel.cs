/*
 * Holds the shared state and panel references for one scenario playback session and drives it
 * frame by frame. A scenario reaches a CommandLoader as downloaded JSON text, a loaded asset or a
 * ready command list, and the loader's callback replaces Command. PlayScenario then subscribes a
 * per-frame UniRx stream that calls Play. Play waits for preload, does a one-time canvas and
 * camera switch, skips ahead over chained talk commands, updates the current command and handles
 * auto, skip and the wait-click icon. Click, IsSkip and IsAutoPlay feed player input into the same
 * command state and message window. ClearChache undoes the camera switch, stops the stream and
 * drops panels and loader resources.
 */
#pragma warning disable IDE0051 // 使用されていないプライベート メンバーを削除
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gemini;
using Gemini.CameraEffect;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Config;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public class ScenarioMainModel
    {
        public bool CanHighSpeed { get; set; } = true;
        public bool CanVisibleLogPanel { get; set; } = true;
        public IDeployerComponent RootDeployer { get; set; }
        public Sprite TutorialFocusArrow { get; set; }
        /// <summary>
        /// Defaults to null but OnCanvasEnable enumerates it on every Play frame for a non-empty
        /// command, so it has to be assigned before playback starts.
        /// </summary>
        public List<Canvas> ScenarioDialogCanvases { get; set; } = null;
        public Action<bool> OnShowBlock { get; set; }
        public bool IsDenialSystem { get; set; }

        private Camera uiCamera;

        /// <summary>
        /// Resolved lazily and cached: in the ScenarioEditor scene it is Camera.main, otherwise the
        /// Camera on the object tagged UICamera. If nothing is found the cache stays null and the
        /// lookup repeats on the next get. ClearChache resets the cache.
        /// </summary>
        public Camera UICamera
        {
            get
            {
                if (uiCamera == null)
                {
                    if (SceneManager.GetActiveScene().name == "ScenarioEditor")
                    {
                        uiCamera = Camera.main;
                    }
                    else
                    {
                        uiCamera = GameObject.FindGameObjectWithTag("UICamera")?.GetComponent<Camera>();
                    }
                }

                return uiCamera;
            }
        }

        public SceneModel SceneModel { get; set; }

        public Action OnSkipEpisode { get; set; }

        public ScenarioMainEmotePlayer ScenarioMainEmotePlayer { get; set; }

        public ScenarioMainBackgroundPanel ScenarioMainBackGroundPanel { get; set; }

        public ScenarioMainCutinPanel ScenarioMainCutinPanel { get; set; }

        public ScenarioMainMessageWindowPanel ScenarioMainMessageWindowPanel { get; set; }

        public ScenarioMainFadePanel ScenarioMainFadePanel { get; set; }

        public ScenarioMainButtonPanel ScenarioMainButtonPanel { get; set; }

        public ScenarioMainLogPanel ScenarioMainLogPanel { get; set; }

        public ScenarioMainChoicesPanel ScenarioMainChoicesPanel { get; set; }

        public ScenarioMainCharacterStandPanel ScenarioMainCharacterStandPanel { get; set; }

        public ScenarioCutinCanvas ScenarioCutinCanvas { get; set; }

        public List<BooleanNotifier> StandImageUpdate { get; set; } = new List<BooleanNotifier>();

        private CharacterSlotManager _characterSlotManager = new CharacterSlotManager();
        public CharacterSlotManager CharacterSlotManager => _characterSlotManager;

        private ScenarioBgvManager _scenarioBgvManager;
        /// <summary>
        /// Created on first access with this model. ClearChache clears it and sets the field to
        /// null, so the next access after a teardown builds a fresh manager.
        /// </summary>
        public ScenarioBgvManager ScenarioBgvManager
        {
            get
            {
                if (_scenarioBgvManager == null)
                {
                    _scenarioBgvManager = new ScenarioBgvManager(this);
                }

                return _scenarioBgvManager;
            }
        }

        private ScenarioAudioSourceManager _scenarioAudioSourceManager = new ScenarioAudioSourceManager();
        public ScenarioAudioSourceManager ScenarioAudioSourceManager => _scenarioAudioSourceManager;

        /// <summary>
        /// One SE controller per slot number. PlaySE replaces a controller that reports
        /// IsCompleted, and StopSE removes the entry, so the next PlaySE on that slot gets a new
        /// controller.
        /// </summary>
        private Dictionary<int, ISoundController> seChannels = new Dictionary<int, ISoundController>();

        private CommandLoader _editorCommandLoader;
        /// <summary>
        /// LoadScenarioData always replaces this loader, while the other load paths create one only
        /// if none exists. ClearChache disposes its resources and sets it to null, and Play reads
        /// it without a null check.
        /// </summary>
        private CommandLoader _commandLoader;
        public CommandLoader CommandLoader => _commandLoader;
        public Image UIBlock { get; set; }

        // Scenario UI Hides
        public Action OnHide { get; set; }

        /// <summary>
        /// The setter also updates the skip button image and the message wait time: 0 while
        /// skipping, otherwise AutoMessageSpeed or MessageSpeed depending on the auto flag. For
        /// example, turning skip off while auto is on restores AutoMessageSpeed.
        /// </summary>
        public bool IsSkip
        {
            get => isSkipPlay;
            set
            {
                this.isSkipPlay = value;
                this.ScenarioMainButtonPanel?.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Skip, value);
                this.ScenarioMainMessageWindowPanel?.SetWaitTime(value ? 0 : (isAutoPlay ? AutoMessageSpeed : MessageSpeed));
            }
        }

        public bool IsContinuedAutoModeAfterChoices { get; set; } = false;

        /// <summary>
        /// The setter pushes the flag to the message window and chooses AutoMessageSpeed or
        /// MessageSpeed. Unlike IsSkip's setter, it does not look at the skip flag, so turning auto
        /// on during skip replaces the wait time of 0.
        /// </summary>
        public bool IsAutoPlay
        {
            get => isAutoPlay;
            set
            {
                this.isAutoPlay = value;
                this.ScenarioMainMessageWindowPanel?.SetAutoPlayFlag(isAutoPlay);
                this.ScenarioMainMessageWindowPanel?.SetWaitTime(value ? AutoMessageSpeed : MessageSpeed);
                this.ScenarioMainButtonPanel?.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Auto, value);
            }
        }

        public bool WaitClick { get; set; }
        public float MessageSpeed { get; set; }
        public float AutoMessageSpeed { get; set; }
        public bool IsAutoPlayVoice
        {
            get => _isAutoPlayVoice;
            set
            {
                this._isAutoPlayVoice = value;
                this.ScenarioMainMessageWindowPanel?.SetPlayingVoiceFlagFromTo(_isAutoPlayVoice);
            }
        }
        public Canvas ScenarioCanvas { get; set; }
        public ScenarioCommand Command { get; set; }

        /// <summary>
        /// The per-frame subscription that calls Play. While it is non-null the playback loop is
        /// running. ClearChache and the string overload of PlayScenario dispose it.
        /// </summary>
        private IDisposable stream;
        private bool isSkipPlay;
        private bool isAutoPlay;
        private bool _isAutoPlayVoice;

        /// <summary>
        /// A single source shared by every SE slot, so any new PlaySE or StopSE call ends the fade
        /// waits of earlier calls, whichever slot they used.
        /// </summary>
        private CancellationTokenSource seToken;

        public string AgeMode { get; set; }

        /// <summary>
        /// Reading this getter has a side effect: it cancels and disposes the previous source and
        /// creates a new one. Read it only once per operation, because a second read would cancel
        /// the token returned by the first.
        /// </summary>
        private CancellationToken nextSeToken
        {
            get
            {
                seToken?.Cancel();
                seToken?.Dispose();
                seToken = new CancellationTokenSource();
                return seToken.Token;
            }
        }

        /// <summary>
        /// Crossfades the SE on a slot. If something is playing and fadeTime is positive, it fades
        /// out while the new clip loads, waits for the fade, swaps the clip, then fades the volume
        /// from 0 up to 1. Each wait also ends when a newer SE call cancels the token.
        /// </summary>
        public async Task PlaySE(int slot, string seName, bool loop, float fadeTime)
        {
            // Taken first so that any earlier SE call still waiting on a fade stops waiting before
            // this call touches a controller.
            var token = nextSeToken;

            if (!seChannels.TryGetValue(slot, out var currentSe))
            {
                currentSe = AudioManager.Instance.MakeSeController();
                seChannels.Add(slot, currentSe);
            }
            else if (currentSe.IsCompleted)
            {
                seChannels.Remove(slot);
                currentSe = AudioManager.Instance.MakeSeController();
                seChannels.Add(slot, currentSe);
            }

            // The volume callbacks keep this true while their second argument is below 1. The
            // WaitWhile loops below poll it.
            bool wait = true;

            bool isFade = false;
            if (currentSe.IsPlaying && fadeTime > 0f)
            {
                currentSe.ChangeVolume(0, fadeTime, (t, v) => wait = v < 1);
                isFade = true;
            }

            // Names containing "system" in any letter case go through ChangeAtoB with the system
            // folder prefixes and ".mp3", and are loaded with LoadSystemSe without awaiting. Any
            // other name is awaited from LoadSe.
            AudioClip clip;
            if (seName.ToLower().Contains("system"))
            {
                var sename = seName.ChangeAtoB(string.Empty, "system/", "System/", ".mp3");
                clip = AudioManager.Instance.LoadSystemSe(sename);
            }
            else
                clip = await AudioManager.Instance.LoadSe(seName);

            // The clip only replaces the old one once the fade-out has finished or a newer call
            // has cancelled the token.
            if (isFade)
            {
                await new WaitWhile(() => wait && !token.IsCancellationRequested);
            }

            currentSe.Initialize(clip);
            currentSe.Loop = loop;
            currentSe.Play();

            wait = true;
            // With a positive fade the SE starts silent and rises to volume 1. With fadeTime 0 or
            // less it plays at the controller's current volume and the method returns at once.
            if (fadeTime > 0)
            {
                currentSe.Volume = 0.0f;
                currentSe.ChangeVolume(1, fadeTime, (t, v) => wait = v < 1);
                await new WaitWhile(() => wait && !token.IsCancellationRequested);
            }
        }

        /// <summary>
        /// Removes the slot before any fade, so a PlaySE on the same slot during the fade-out gets
        /// a new controller. Stop is skipped when a newer SE call cancelled the token during the
        /// fade.
        /// </summary>
        public async Task StopSE(int slot, float fadeTime)
        {
            if (seChannels.TryGetValue(slot, out var currentSe))
            {
                seChannels.Remove(slot);
                var token = nextSeToken;
                if (currentSe.IsPlaying && fadeTime > 0f)
                {
                    var wait = true;
                    currentSe.ChangeVolume(0, fadeTime, (t, v) => wait = v < 1);
                    await new WaitWhile(() => wait && !token.IsCancellationRequested);
                }

                if (!token.IsCancellationRequested)
                    currentSe.Stop();
            }
        }

        /// <summary>
        /// Stops any jingle and reapplies the option volumes before anything else. A null or empty
        /// name stops the BGM with the given fade.
        /// </summary>
        public void PlayBGM(string bgmName, float bgmFadeTime, bool isLoop = true)
        {
            AudioManager.Instance.StopJingle();

            PlayerOption option = OptionService.Instance.OptionData;
            if (option != null)
            {
                AudioManager.Instance.SetVolume(option);
            }

            if (string.IsNullOrEmpty(bgmName))
            {
                AudioManager.Instance.StopBgm(bgmFadeTime);
                return;
            }

            // When BGM is already playing, the fade time is split in half for both fade arguments,
            // so 2.0 passes 1.0 and 1.0. Otherwise it passes a fixed 0.5 and the full fade time.
            if (AudioManager.Instance.IsPlayingBgm)
            {
                AudioManager.Instance.PlayBgm(bgmName, bgmFadeTime / 2.0f, isLoop, false, bgmFadeTime / 2.0f);
            }
            else
            {
                AudioManager.Instance.PlayBgm(bgmName, 0.5f, isLoop, false, bgmFadeTime);
            }
        }

        /// <summary>
        /// Only acts on a skippable command while the message window is visible. A running ScTalk
        /// gets EndScenario. Outside auto mode, a finished ScTalk is moved to its next state, and
        /// that check reads the state after any EndScenario call.
        /// </summary>
        public void Click()
        {
            if (this.Command?.skippable == true)
            {
                if (this.ScenarioMainMessageWindowPanel.IsVisibleMessageWindow())
                {
                    var isScTalk = this.Command is ScTalk;
                    if (isScTalk && this.Command.state == ScenarioCommand.State.Running)
                    {
                        this.ScenarioMainMessageWindowPanel.EndScenario();
                    }

                    if (!this.IsAutoPlay)
                    {
                        if (isScTalk && this.Command.state == ScenarioCommand.State.Finished)
                        {
                            this.Command.ToNextState();
                        }
                    }
                }
            }
        }

        public Action<SceneFlag?> OnSceneFlag { get; set; }

        public Action<ScenarioYesNoDialog.ShowParameterType> OnShowYesNoDialog { get; set; }
        public Action<ScenarioYesNoDialog.ShowParameterType> OnShowSkipDialog { get; set; }

        /// <summary>
        /// Compares sceneName exactly, with letter case, against each SceneFlag name. If none
        /// match, the handler gets null. Since enum member names cannot be empty, Play's call with
        /// string.Empty always sends null.
        /// </summary>
        public void SetSceneFlag(string sceneName)
        {
            SceneFlag? flag = null;
            foreach (SceneFlag val in Enum.GetValues(typeof(SceneFlag)))
            {
                if (Enum.GetName(typeof(SceneFlag), val) == sceneName)
                {
                    flag = val;
                    break;
                }
            }

            OnSceneFlag?.Invoke(flag);
        }

        public void InitProgress()
        {
        }

        public void AddScenarioCnt()
        {
        }

        /// <summary>
        /// Synchronous load from a TextAsset that reuses any existing loader and does not start the
        /// playback stream. The placeholder ScenarioCommand keeps Command non-null until the
        /// loader's callback replaces it.
        /// </summary>
        public void _LoadScenarioData(TextAsset asset)
        {
            if (_commandLoader == null)
            {
                _commandLoader = new CommandLoader(this);
            }

            if (Command == null)
            {
                Command = new ScenarioCommand();
            }

            _commandLoader.TextData = asset;
            _commandLoader.Load((command) =>
            {
                Command = command;
            });
        }

        /// <summary>
        /// Hides the blocker and disables the scenario UI camera until Play re-enables it after
        /// preload. It always builds a new loader. In JSON mode it downloads the debug scenario,
        /// decodes it as UTF-8 and parses it into a command list. Otherwise it loads the scenario
        /// asset. Any exception logs, hides both blockers, disables the scenario UI canvas, and
        /// shows an error dialog whose action runs OnHide and loads the Title scene.
        /// </summary>
        private async Task LoadScenarioData(string scenarioIdName)
        {
            try
            {
                ScenarioPlayerManager.Instance.VisibleBlocker(false);
                this.SceneModel.Camera.ScenarioUiCamera.enabled = false;
                if (_commandLoader == null)
                {
                    _commandLoader = new CommandLoader(this);
                }
                else
                {
                    _commandLoader = null;
                    _commandLoader = new CommandLoader(this);
                }

                if (EnvironmentConfig.UseScenarioJson)
                {
                    var url = ScenarioJsonConfig.GetDebugScenario(scenarioIdName);
                    ScenarioPlayerManager.Instance.VisibleBlocker(true);
                    using (var memoryStream = await GeDownloader.DownloadToMemory(url))
                    {
                        if (this == null)
                        {
                            ScenarioPlayerManager.Instance.HideBlocker();
                            return;
                        }

                        memoryStream.Position = 0;
                        var encoding = Encoding.UTF8.GetString(memoryStream.ToArray());
                        if (Command == null)
                        {
                            Command = new ScenarioCommand();
                        }
                        else
                        {
                            // Command is replaced by a fresh placeholder, so Play does not keep
                            // updating a command from a previous scenario while the new one loads.
                            Command = null;
                            Command = new ScenarioCommand();
                        }

                        if (_commandLoader == null)
                        {
                            ScenarioPlayerManager.Instance.HideBlocker();
                            return;
                        }

                        _commandLoader.EncodingUtf8Str = encoding;
                        _commandLoader.ScenarioCommandList = ScenarioJsonFileHelper.CreateCommandListFromText(encoding);
                        _commandLoader.Load(command =>
                        {
                            if (this == null)
                            {
                                ScenarioPlayerManager.Instance.HideBlocker();
                                return;
                            }

                            if (_commandLoader == null)
                            {
                                ScenarioPlayerManager.Instance.HideBlocker();
                                return;
                            }

                            ScenarioPlayerManager.Instance.HideBlocker();
                            ScenarioPlayerManager.Instance.HideBlocker();

                            Command = command;
                            ScenarioPlayerManager.Instance.HideBlocker(true);
                        });
                    }
                }
                else
                {
                    var asset = await ScenarioJsonSetting.CreateInstance(scenarioIdName).LoadTo();
                    if (this == null)
                    {
                        ScenarioPlayerManager.Instance.HideBlocker();
                        return;
                    }

                    if (Command == null)
                    {
                        Command = new ScenarioCommand();
                    }

                    if (_commandLoader == null)
                    {
                        ScenarioPlayerManager.Instance.HideBlocker();
                        return;
                    }

                    _commandLoader.TextData = asset;
                    _commandLoader.Load(command =>
                    {
                        // If the loader yields null, the blocker is hidden here. Command then
                        // becomes null, and Play only clears the wait-click icon until another
                        // load.
                        if (command == null)
                        {
                            ScenarioPlayerManager.Instance.HideBlocker();
                        }

                        Command = command;
                    });
                }
            }
            catch (Exception e)
            {
                GeLogger.Error("Error : ScenarioResourceLoad ResourceId => " + scenarioIdName);
                GeLogger.Error(e);
                ScenarioPlayerManager.Instance.HideBlocker();
                ScenarioPlayerManager.Instance.HideBlocker(true);
                this.SceneModel.Camera.ScenarioUiCamera.enabled = false;
                // Scnエラー発生時のUI
                var cv = GameObject.Find("3_5-ScenarioUICanvas")?.GetComponent<Canvas>();
                if (cv != null)
                {
                    cv.enabled = false;
                }

                var text = "シナリオファイルの読み込みに失敗しました。";
                text += "\nタイトル画面へ戻ります。";

                this.SceneModel.View.ShowExceptionDialog("シナリオファイル読み込みエラー", text, async () =>
                {
                    OnHide?.Invoke();
                    await this.SceneModel.Loader.Load(SceneFlag.Title);
                });
                
            }
        }

        /// <summary>
        /// Only downloads or loads and parses. Command and the loader are left untouched, and the
        /// parsed list goes to the callback. On failure it only logs, and the callback is not
        /// invoked.
        /// </summary>
        public async Task LoadMemoryStream(string scenarioIdName, Action<List<ScenarioCommand>> callBackScenarioCommandList)
        {
            var url = ScenarioJsonConfig.GetDebugScenario(scenarioIdName);
            try
            {
                if (EnvironmentConfig.UseScenarioJson)
                {
                    using (var memoryStream = await GeDownloader.DownloadToMemory(url))
                    {
                        memoryStream.Position = 0;
                        var encoding = Encoding.UTF8.GetString(memoryStream.ToArray());
                        callBackScenarioCommandList?.Invoke(ScenarioJsonFileHelper.CreateCommandListFromText(encoding));
                    }
                }
                else
                {
                    var asset = await ScenarioJsonSetting.CreateInstance(scenarioIdName).LoadTo();
                    callBackScenarioCommandList?.Invoke(ScenarioJsonFileHelper.CreateCommandListFromText(asset.text));
                }
            }
            catch (Exception)
            {
                GeLogger.Error("Error : ScenarioResourceLoad ResourceId => " + scenarioIdName);
            }
        }

        /// <summary>
        /// Loads an already parsed list into the loader. The per-frame loop starts only if none is
        /// running, and a running one simply picks up the new Command. isHide is reset so that Play
        /// repeats its one-time canvas and camera setup.
        /// </summary>
        public void PlayScenario(List<ScenarioCommand> commandList)
        {
            if (_commandLoader == null)
            {
                _commandLoader = new CommandLoader(this);
            }

            if (Command == null)
            {
                Command = new ScenarioCommand();
            }

            _commandLoader.ScenarioCommandList = commandList;
            _commandLoader.Load(command =>
            {
                if (this == null)
                {
                    ScenarioPlayerManager.Instance.HideBlocker();
                    return;
                }

                if (_commandLoader == null)
                {
                    ScenarioPlayerManager.Instance.HideBlocker();
                    return;
                }

                Command = command;
            });

            if (this.stream == null)
            {
                isHide = false;
                var commandName = new StringBuilder();
                stream = Observable.IntervalFrame(1, FrameCountType.Update).Subscribe((_) =>
                {
                    try
                    {
                        Play();
                    }
                    catch (Exception e) // NOTE : ここでデータの参照元で破棄されてることが気づけなかった
                    {
                        GeLogger.Error($"[ScenarioCommand] {commandName} : error => {e}");
                    }
                });
            }
        }

        /// <summary>
        /// Runs the load and stream setup as an async lambda whose Task is discarded, so callers
        /// cannot await loading. An exception rethrown inside stays on that discarded task.
        /// </summary>
        public void PlayScenario(string scenarioIdName)
        {
            new Func<Task>(async () =>
            {
                try
                {
                    await LoadScenarioData(scenarioIdName);
                    if (this == null)
                    {
                        return;
                    }


                    if (this.stream == null)
                    {
                        var commandName = new StringBuilder();
                        isHide = false;
                        stream = Observable.IntervalFrame(1, FrameCountType.Update).Subscribe((_) =>
                        {
                            try
                            {
                                Play();
                            }
                            catch (Exception e) // NOTE : ここでデータの参照元で破棄されてることが気づけなかった
                            {
                                GeLogger.Error($"[ScenarioCommand] {commandName} : error => {e}");
                            }
                        });
                    }
                    else
                    {
                        // Any running stream is disposed before a new one is subscribed, so
                        // exactly one subscription calls Play after a reload.
                        this.stream?.Dispose();
                        this.stream = null;
                        var commandName = new StringBuilder();
                        isHide = false;
                        stream = Observable.IntervalFrame(1, FrameCountType.Update).Subscribe((_) =>
                        {
                            try
                            {
                                Play();
                            }
                            catch (Exception e) // NOTE : ここでデータの参照元で破棄されてることが気づけなかった
                            {
                                GeLogger.Error($"[ScenarioCommand] {commandName} : error => {e}");
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    GeLogger.Error(e);
                    throw;
                }
            })();
        }

        private BattleModel battleModel;

        public BattleModelLogicState BattleState { get; set; }

        /// <summary>
        /// Pushes to the message window only when the value changes, so the per-frame call from
        /// Play does not call ShowWaitClick on every frame.
        /// </summary>
        private void SetWaitClickFlag(bool waitClick)
        {
            if (WaitClick != waitClick)
            {
                WaitClick = waitClick; 
                this.ScenarioMainMessageWindowPanel?.ShowWaitClick(waitClick);
            }
        }

        public void SetMessageWindowImageOpacity(float alpha)
        {
            this.ScenarioMainMessageWindowPanel?.SetMessageWindowImageOpacity(alpha);
        }
        
        /// <summary>
        /// Walks the nextCommand chain past commands whose runtime type is exactly FilterCmd
        /// (subclasses are not skipped) and returns the first other command. The end of the chain
        /// yields a new ScEmpty. For example, with FilterCmd ScTalk, the chain Talk, Talk, then a
        /// background command returns the background command. Recursion depth equals the length of
        /// the run.
        /// </summary>
        public ScenarioCommand GetNextCommand<FilterCmd>(ScenarioCommand cmd) where FilterCmd : ScenarioCommand
        {
            if (cmd == null)
            {
                return new ScEmpty();
            }
            
            if (cmd.GetType() != typeof(FilterCmd))
            {
                return cmd;
            }

            return GetNextCommand<FilterCmd>(cmd.nextCommand);
        }

        private Canvas pageCanvas;
        /// <summary>
        /// False until the first Play frame after preload, which does the one-time camera and
        /// canvas switch and then sets it.
        /// </summary>
        private bool isHide;
        /// <summary>
        /// Adds up scenario delta time while auto-play holds a finished ScTalk. It is reset when
        /// the command advances or when the finished command is not a talk.
        /// </summary>
        private float waitTalkTimer;

        /// <summary>
        /// The first call only finds and caches the PageDialogViewLayer canvas. Later calls
        /// re-enable it and reset its CanvasGroup alpha to 1 if it was disabled. Every call also
        /// enables each non-null dialog canvas. Play calls this every frame for any command except
        /// ScEmpty.
        /// </summary>
        private void OnCanvasEnable()
        {
            if (pageCanvas == null)
            {
                pageCanvas = GameObject.Find("PageDialogViewLayer")?.GetComponent<Canvas>();
            }
            else if (pageCanvas != null && !pageCanvas.enabled)
            {
                pageCanvas.enabled = true;
                var canvasGroup = pageCanvas.GetComponent<CanvasGroup>();

                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1f;
                }
            }

            foreach (var cv in ScenarioDialogCanvases)
            {
                if (cv == null)
                {
                    continue;
                }

                if (cv.enabled != true)
                {
                    cv.enabled = true;
                }
            }
        }

        /// <summary>
        /// Alternates so that the background graphic is marked dirty every other frame. Values run
        /// 0 (dirty, reset to 0, then 1), 1 (skipped, then 2), 2 (dirty, reset, then 1), and so on.
        /// </summary>
        private int frame = 0;

        // NOTE : 通常ここ
        private void Play()
        {
            if (Command != null)
            {
                // Nothing runs until the loader reports its preload complete. This also holds back
                // the one-time setup below.
                if (!_commandLoader.IsCompletedPreload)
                {
                    return;
                }

                // One-time switch per playback: enables the scenario UI camera, moves the
                // 4-DialogCanvas canvas to the UIScenario layer, and points it and the
                // Screen(Clone) canvas at the scenario UI camera. ClearChache reverses this.
                if (!isHide)
                {
                    isHide = true;
                    this.SceneModel.Camera.ScenarioUiCamera.enabled = true;
                    var subMenuCanvas = GameObject.Find("4-DialogCanvas")?.GetComponent<Canvas>();
                    if (subMenuCanvas != null)
                    {
                        subMenuCanvas.gameObject.layer = LayerNameType.UIScenario.GetLayer();
                        subMenuCanvas.worldCamera = this.SceneModel.Camera.ScenarioUiCamera;
                    }

                    var screenCanvas = GameObject.Find("Screen(Clone)")?.GetComponent<Canvas>();
                    if (screenCanvas != null)
                    {
                        screenCanvas.worldCamera = this.SceneModel.Camera.ScenarioUiCamera;
                    }

                    ScenarioPlayerManager.Instance.HideBlocker();
                }

                if (frame % 2 == 0)
                {
                    if (ScenarioMainBackGroundPanel != null && ScenarioMainBackGroundPanel.BackgroundImage != null)
                    {
                        ScenarioMainBackGroundPanel?.BackgroundImage?.SetAllDirty();
                    }

                    frame = 0;
                }

                frame++;
                // Re-enabled every frame because other paths, such as LoadScenarioData, switch
                // this camera off.
                if (!this.SceneModel.Camera.ScenarioUiCamera.enabled)
                {
                    this.SceneModel.Camera.ScenarioUiCamera.enabled = true;
                }

                // An exact ScEmpty marks the end of the chain. Each frame it stays current,
                // SetSceneFlag sends a null flag.
                if (Command.GetType() == typeof(ScEmpty))
                {
                    SetSceneFlag(string.Empty);
                    return;
                }
                else
                {
                    OnCanvasEnable();
                    // NOTE : Talk コマンドを先飛ばしで実行するように変更
                    if (!(this is null))
                    {
                        var canProceedMessage = this.ScenarioMainMessageWindowPanel?.CanProceedMessage;
                        if (canProceedMessage == true)
                        {
                            // When the message can proceed and the current command is in the Next
                            // state with an ScTalk after it, its nextCommand is relinked past the
                            // whole run of consecutive ScTalk commands. The run goes to the first
                            // command of another type, or to an ScEmpty if the chain ends.
                            if (this.Command?.nextCommand?.GetType() != typeof(ScSystem))
                            {
                                if (this.Command?.nextCommand?.GetType() == typeof(ScTalk))
                                {
                                    if (this.Command?.state == ScenarioCommand.State.Next)
                                    {
                                        var nextCommand = GetNextCommand<ScTalk>(Command.nextCommand);
                                        this.Command.nextCommand = nextCommand;
                                    }
                                }
                            }
                        }
                    }


                    var dt = TimeNode.Scenario.Delta;
                    Command.Update(this, dt);

                    // NOTE : 追加にした理由は、待ち時間の間に他のボタンが押されたときに
                    // なぜかシナリオが止まってしまうため
                    if (Command?.state == ScenarioCommand.State.Finished)
                    {
                        if (this.IsSkip || this.IsAutoPlay)
                        {
                            if (
                                this?.ScenarioMainMessageWindowPanel?.IsVisibleMessageWindow() == true ||
                                this?.ScenarioMainMessageWindowPanel?.CanProceedMessage == true
                            )
                            {
                                if (Command?.GetType() == typeof(ScTalk) && this.IsAutoPlay)
                                {
                                    if (1.5f <= waitTalkTimer)
                                    {
                                        Command?.ToNextState();
                                        waitTalkTimer = 0;
                                    }

                                    waitTalkTimer += dt;
                                }
                                else
                                {
                                    waitTalkTimer = 0;
                                    if (this.IsSkip)
                                    {
                                        Command?.ToNextState();
                                    }
                                }
                            }
                        }
                    }
                }

                // Update or a loader callback can leave Command null, and the wait-click check
                // below dereferences it.
                if (Command == null)
                {
                    return;
                }

                // NOTE : 待ちアイコン表示
                SetWaitClickFlag(
                    Command.state == ScenarioCommand.State.Finished &&
                    Command.skippable &&
                    !this.IsSkip &&
                    !this.IsAutoPlay
                );
            }
            else
            {
                SetWaitClickFlag(false);
            }
        }

        /// <summary>
        /// Teardown that needs SceneModel and a non-null loader. It points the dialog and screen
        /// canvases back at the normal UI camera and layer, and disables the scenario UI camera and
        /// the PostEffect on the UI camera. The stream is disposed before panels are nulled, so
        /// Play stops first. Afterwards panels and a loader have to be set up again before the next
        /// PlayScenario.
        /// </summary>
        public void ClearChache()
        {
            {
                var subMenuCanvas = GameObject.Find("4-DialogCanvas")?.GetComponent<Canvas>();
                if (subMenuCanvas != null)
                {
                    subMenuCanvas.gameObject.layer = LayerNameType.UI.GetLayer();
                    subMenuCanvas.worldCamera = this.SceneModel.Camera.Ui;
                }
            }

            {
                var screenCanvas = GameObject.Find("Screen(Clone)")?.GetComponent<Canvas>();
                if (screenCanvas != null)
                {
                    screenCanvas.worldCamera = this.SceneModel.Camera.Ui;
                }
            }

            this.SceneModel.Camera.ScenarioUiCamera.enabled = false;
            this.SceneModel.Camera.Ui.GetComponent<PostEffect>().enabled = false;
            stream?.Dispose();
            stream = null;
            ScenarioMainBackGroundPanel = null;
            this.ScenarioMainButtonPanel = null;
            this.ScenarioMainCharacterStandPanel = null;
            this.ScenarioMainChoicesPanel = null;
            this.ScenarioMainCutinPanel = null;
            this.ScenarioMainEmotePlayer = null;
            this.ScenarioMainFadePanel = null;
            this.ScenarioMainLogPanel = null;
            this.ScenarioMainMessageWindowPanel = null;
            ScenarioCanvas = null;
            Command = null;
            _scenarioBgvManager?.Clear();
            _scenarioBgvManager = null;
            // Loader-owned disposables, preload data and tutorial data are released before the
            // loader reference is dropped.
            foreach (var disposable in _commandLoader.DisposeList)
            {
                disposable?.Dispose();
            }

            _commandLoader.DisposePreloadList();
            _commandLoader.ClearTutorialData();
            _commandLoader = null;
            OnSceneFlag = null;
            OnShowSkipDialog = null;
            OnShowYesNoDialog = null;
            uiCamera = null;
        }

        /// <summary>
        /// Maskのアルファを設定する
        /// </summary>
        public void SetMaskAlpha(float alpha)
        {
            // The mask is black with the given alpha, so 0.5 gives (0, 0, 0, 0.5). It goes on the
            // cross-fade material with no front texture, and the background image is refit with
            // Fit.
            var color = Color.black;
            color.a = alpha;
            ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(null);
            ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(color);
            new BackgroundImageResizer().SetImage(ScenarioMainBackGroundPanel.BackgroundImage)
                .SetResizeType(BackgroundImageResizeType.Fit)
                .Resize();
            
            // NOTE : チュートリアル時にヒアリングに被らず、演者に被らないように
            // ステップ４はブラックマスクを上記しない
            if (TutorialInfo.Instance.IsTutorialActive() && TutorialInfo.Instance.GetNextTutorial().StepNumber == 4)
            {
                // UIBlock takes the same black only during tutorial step 4. In every other case it
                // is set to clear.
                UIBlock.color = color;
                return;
            }
            UIBlock.color = Color.clear;
        }
    }
}
