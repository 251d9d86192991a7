/*
 * Scenario command that, in the battle tutorial, waits for the first enemy's Spine animation whose
 * name contains "special", then plays a timed fade of the scenario fade panel and the audio, and
 * afterwards shows the batch download dialog and returns to the home scene. InvokeSceneModel
 * routes by sceneType, command and value to PlayBattleAnimationTutorial1Coroutine, which builds a
 * StoryAnimation and hooks the Spine start event; OnStartAnimationTrackTutorial1 then runs
 * PlaySpineAnimationTimerCoroutine with that animation. The fields stream, isPlaying and
 * isPlaySpecial are shared across these steps, and OnExecute advances the command once isPlaying
 * is set and stream has been cleared.
 */
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.ScenarioEditor;
using GeServerAgent.Model.Service;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// ストーリーアニメーションに関するコマンド
    /// </summary>
    [ScenarioCommand(Category = "Other", DisplayName = "Story Animation Setting", SimpleDescription = "ストーリーアニメーション設定")]
    public class ScStory : ScSystemBase
    {
        protected override bool NonTutorialSkipCommand => true;

        /// <summary>再生コルーチンの購読ストリーム</summary>
        private IDisposable stream;
        /// <summary>ストーリーアニメーション</summary>
        private StoryAnimation animation;
        /// <summary>再生中判定</summary>
        private bool isPlaying;
        /// <summary>スペシャルアニメーション再生判定</summary>
        private bool isPlaySpecial;

        public ScStory() { }
        public ScStory(string sceneType, string command, string value) : base(sceneType, command, value) { }

        /// <summary>
        /// シナリオの実行中に呼ばれる処理
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // Nothing is done until OnStartAnimationTrackTutorial1 sets isPlaying.
            if (isPlaying == false) return;

            // stream becomes null when DisposeStream runs from the story animation's completion
            // callback, marking the end of playback; isPlaying is cleared first so this branch
            // runs only once, nextCommand is cleared before advancing, and the scene flag is reset
            // to an empty string afterwards.
            if (stream == null)
            {
                isPlaying = false;
                nextCommand = null;
                ToNextState();
                model.SetSceneFlag("");
            }
        }

        /// <summary>再生コルーチン開始/returnされたIEnumeratorのMicroCoroutineを自動購読する</summary>
        private void PlayAnimationCoroutine(IEnumerator coroutine)
        {
            // Only one playback stream is kept; a call made while one is live is ignored and its
            // coroutine never runs.
            if (stream != null) return;

            // Subscribing is what starts the coroutine on UniRx's micro-coroutine loop; the empty
            // handler exists only to subscribe, and disposing the returned handle stops it.
            stream = Observable.FromMicroCoroutine(_ => coroutine)
                .Subscribe(_ => { });
        }

        /// <summary>ストリーム破棄</summary>
        private void DisposeStream()
        {
            // Tolerates a missing stream, and setting it to null is what OnExecute reads as
            // playback finished.
            stream?.Dispose();
            stream = null;
        }

        /// <summary>
        /// Runs a two-phase fade: for time seconds it passes a 0 to 1 progress to update while
        /// fading SE and voice, leaving early if update returns false; then for a fixed 3 seconds
        /// it keeps SE and voice silent while fading BGM, and finally calls onCompleted.
        /// </summary>
        private IEnumerator PlaySpineAnimationTimerCoroutine(float time, Func<float, bool> update, Action onCompleted)
        {
            var timer = 0f;
            // Se, Voice, Bgmの今の音量を取得
            var seVal = AudioManager.Instance.SeVolume;
            // Starting volumes are captured once so every frame lerps from the original level
            // instead of compounding on the last frame's value.
            var bgmVal = AudioManager.Instance.BgmVolume;
            var voiceVal = VoiceManager.Instance.VoiceVolume;
            // SE,Voice,Bgmのフェード基準値
            var seFadeBase = 0.6f;
            // Dividing progress by these bases makes each channel reach silence early; e.g. at
            // progress 0.3 SE sits at half its starting level (0.3 / 0.6 = 0.5), and from 0.6 on
            // it is silent because Mathf.Lerp clamps t to 0 to 1.
            var voiceFadeBase = 0.8f;
            var bgmFadeBase = 0.75f;
            // audioLerp is applied on every frame of both phases; in the second phase it is fed 1,
            // holding SE and voice at zero.
            Action<float> audioLerp = (val) =>
            {
                AudioManager.Instance.SeVolume = Mathf.Lerp(seVal, 0f, (val / seFadeBase));
                VoiceManager.Instance.VoiceVolume = Mathf.Lerp(voiceVal, 0f, (val / voiceFadeBase));
                // StopSe is called on every fade frame, so any sound effect started during the
                // fade is cut at once.
                AudioManager.Instance.StopSe();
            };
            Action<float> bgmLerp = (val) =>
            {
                AudioManager.Instance.BgmVolume = Mathf.Lerp(bgmVal, 0f, (val / bgmFadeBase));
            };
            // The >= comparison also runs the frame where timer reaches time; timer advances by
            // the scenario time node's delta, so the fade follows that clock.
            while (time >= timer)
            {
                var norm = 0f;
                try
                {
                    norm = timer / time;
                }
                catch (DivideByZeroException)
                {
                    norm = 1f;
                }
                audioLerp?.Invoke(norm);
                // update is StoryAnimation.OnUpdate, which is called after audioLerp and so leaves
                // its SE and voice values in effect; it returns false once progress reaches 0.9,
                // ending this phase before time runs out.
                if (update(norm) == false) break;
                timer += TimeNode.Scenario.Delta;
                yield return null;
            }
            // The final value 1 is always delivered to update, whether the loop ran out or was
            // broken.
            update(1f);
            // In the second phase only BGM fades; with bgmFadeBase 0.75 it is silent after about
            // 2.25 of the 3 seconds.
            var baseTime = 3.0f;
            timer = 0f;
            while (baseTime >= timer)
            {
                audioLerp?.Invoke(1f);
                var norm = (timer / baseTime);
                bgmLerp?.Invoke(norm);

                timer += TimeNode.Scenario.Delta;
                yield return null;
            }
            // BGM is pinned at zero before onCompleted runs the story animation's completion
            // actions.
            bgmLerp?.Invoke(1f);
            onCompleted?.Invoke();
        }

        /// <summary>
        /// 現在のsceneModelに従ってストーリー再生処理
        /// </summary>
        protected override void InvokeSceneModel()
        {
            // Only the "battle" scene type is handled here.
            switch (sceneType)
            {
                case "battle":
                    InvokeBattle();
                    break;
            }
        }

        /// <summary>
        /// 現在のBattleModelに従ってストーリー再生処理
        /// </summary>
        private void InvokeBattle()
        {
            var battleModel = FindModel<BattleModel>();

            // Outside the battle scene the command advances immediately unless a tutorial is
            // active, in which case it stays on this state.
            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Battle)
            {
                // チュートリアルだったら、そのままにする
                if (!IsTutorialActive()) ToNextState();
                return;
            }

            if (battleModel == null)
            {
                return;
            }

            switch (command)
            {
                case "animation":
                    InvokeBattleAnimation(battleModel);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// 戦闘用ストーリーアニメーション再生処理
        /// </summary>
        /// <param name="battleModel">戦闘中のモデル</param>
        private void InvokeBattleAnimation(BattleModel battleModel)
        {
            // Only "tutorial1" starts playback; DisposeStream is passed as the callback so both
            // finishing and bailing out clear stream, which OnExecute watches.
            switch (value)
            {
                case "tutorial1":
                    PlayAnimationCoroutine(PlayBattleAnimationTutorial1Coroutine(battleModel, DisposeStream));
                    break;
                default:
                    break;
            }
        }

        /// <summary>「Special」を名前に含むAnimation再生開始時にシナリオ再生用のアニメーションを開始するハンドラ</summary>
        private void OnStartAnimationTrackTutorial1(Spine.TrackEntry entry)
        {
            // Ignores tracks whose animation name lacks "special" (case-insensitive);
            // isPlaySpecial lets the sequence start only once even if another special animation
            // starts later.
            if (entry.Animation.Name.ToLower().Contains("special") == false || isPlaySpecial) return;
            isPlaySpecial = true;

            // The background cross-fade is set to transparent, and the tutorial canvas and every
            // non-null scenario dialog canvas are enabled so the scenario UI shows over the
            // battle.
            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(Color.clear, false);

            var tutorialCanvasObject = GameObject.Find("PageDialogViewLayer");
            var tutorialCanvasObjectCanvas = tutorialCanvasObject.GetComponent<Canvas>();
            tutorialCanvasObjectCanvas.enabled = true;

            var tutorialCanvasObjectGroup = tutorialCanvasObjectCanvas.GetComponent<CanvasGroup>();
            if (tutorialCanvasObjectGroup != null)
            {
                tutorialCanvasObjectGroup.alpha = 1;
            }

            foreach (var canvasObject in model.ScenarioDialogCanvases)
            {
                if (canvasObject == null) continue;

                canvasObject.enabled = true;
            }

            // アニメーションをLoopOffにする
            entry.Loop = false;

            // シナリオ再生中の判定を行う。
            isPlaying = true;

            // アニメーションの再生時間を記録
            var exitTime = entry.AnimationEnd;
            // ストーリー用アニメーションの再生時間を設定
            animation.Time = exitTime + 1f;

            // 再生用アニメーションのストリーマ破棄用準備
            var streamTutorial1 = default(IDisposable);
            // Declared before the completion action so that action can dispose the very
            // subscription assigned at the end of this method.
            streamTutorial1 = null;

            // Cameras are collected now, during the battle, so the home-return step can re-enable
            // exactly these.
            var cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
            var enableCameras = new Action<bool>(show =>
            {
                foreach (var camera in cameras)
                {
                    if (camera != null)
                    {
                        camera.enabled = show;
                    }
                }
            });
            // ストーリー再生用アニメーションの終了アクションにストリーマ破棄用のコマンド登録
            var act = new Action(async () =>
            {
                // Restores looping on the Spine entry that was switched off for the special
                // animation, then ends this fade's own subscription.
                entry.Loop = true;
                streamTutorial1?.Dispose();
                streamTutorial1 = null;

                // 音声を停止
                AudioManager.Instance.StopBgm(0.5f);
                AudioManager.Instance.StopSe();
                VoiceManager.Instance.StopVoice();
                AudioManager.Instance.BgmVolume = 0f;
                AudioManager.Instance.SeVolume = 0f;
                VoiceManager.Instance.VoiceVolume = 0f;

                var playerOption = OptionService.Instance.OptionData;
                var battleModel = FindModel<BattleModel>();

                // ホーム画面へ戻る処理
                Func<Task> onLoadHome = async () =>
                {
                    // Shows the loading screen, re-enables the collected cameras and the fade
                    // panel, and sets the battle to Exit before waiting on the loader.
                    model.SceneModel.View.ShowLoadingScreen();
                    enableCameras?.Invoke(true);
                    model.ScenarioMainFadePanel.gameObject.SetActive(true);
                    battleModel.State = BattleLogicState.Exit;

                    IDisposable loadStream = null;
                    // First() takes a single load-completed event; the handler restores the
                    // player's volumes and, if that load did not land on Home, loads Home itself
                    // and resets the camera and background before hiding the loading screen.
                    loadStream = model.SceneModel.Loader.OnLoadCompleted
                        .First()
                        .Subscribe(async _ =>
                        {
                            AudioManager.Instance.SetVolume(playerOption);
                            VoiceManager.Instance.SetVolume(playerOption);
                            loadStream?.Dispose();
                            loadStream = null;
                            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Home)
                            {
                                await model.SceneModel.Loader.Load(SceneFlag.Home, true);
                                model.SceneModel.Camera.Reset();
                                model.SceneModel.World.DisplayedBackground(false);
                            }
                            model.SceneModel.View.HideLoadingScreen();
                        });
                };

                // The common dialog layer's sibling position is saved so the dialog's last
                // callback can put it back.
                var rectTransform = GameObject.Find("CommonDialogLayer").transform as RectTransform;
                var saveIndex = rectTransform.GetSiblingIndex();

                // 一括ダウンロード確認ダイアログを表示
                var dialog = await DialogPrefabCache.Instance.DeployBatchDownloadConfirmDialog(model.RootDeployer);
                var scenarioCanvasObject = GameObject.Find("3_5-ScenarioUICanvas");
                // The download dialog is re-parented under the scenario UI canvas object.
                dialog.transform.SetParent(scenarioCanvasObject.transform);
                // The first callback disables the scenario UI camera, plays the movie animation
                // and restores player volume; the second requests the Android resource download;
                // the third ends both, restores the layer order and goes home.
                dialog.Show(new BatchDownloadConfirmDialog.DialogArgs(
                    () =>
                    {
                        model.SceneModel.Camera.ScenarioUiCamera.enabled = false;
                        model.SceneModel.PlayMovieAnimation();
                        AudioManager.Instance.SetVolume(playerOption);
                    },
                    () =>
                    {
                        model.SceneModel.TryResourceDownloadForAndroid();
                    },
                    async () =>
                    {
                        model.SceneModel.CompletedMovieAnimation();
                        model.SceneModel.EndResourceDownloadForAndroid();
                        rectTransform.SetSiblingIndex(saveIndex);
                        await onLoadHome.Invoke();
                    },
                    model.SceneModel));

                // Moves the common dialog layer to second-to-last among its siblings; e.g. with 6
                // siblings it goes to index 5, then to 4.
                rectTransform.SetAsLastSibling();
                var lastIndex = rectTransform.GetSiblingIndex();
                rectTransform.SetSiblingIndex(lastIndex - 1);
            });
            // Must be combined before the subscription below reads animation.OnCompleted, so the
            // delegate passed in runs the earlier callback (DisposeStream and the Spine unhook)
            // and then this action.
            animation.OnCompleted += act;
            // The fade lasts the special animation's end time plus one second; OnUpdate and
            // OnCompleted are the ones built in PlayBattleAnimationTutorial1Coroutine.
            streamTutorial1 = Observable.FromMicroCoroutine(_ => PlaySpineAnimationTimerCoroutine(animation.Time, animation.OnUpdate, animation.OnCompleted))
                .Subscribe(_ => { });
        }

        /// <summary>
        /// チュートリアル1用のストーリーアニメーション再生コルーチン処理
        /// </summary>
        /// <param name="battleModel">戦闘中のモデル</param>
        /// <param name="callBack">終了時に呼び出すコールバック</param>
        private IEnumerator PlayBattleAnimationTutorial1Coroutine(BattleModel battleModel, Action callBack)
        {
            if (battleModel == null)
            {
                // Every early exit calls the callback so the stream is disposed, and advances the
                // command, as there is nothing to play.
                callBack?.Invoke();
                ToNextState();
                yield break;
            }
            // Only the first enemy's Spine skeleton is watched.
            var targetEnemy = battleModel.Enemies.FirstOrDefault();
            if (targetEnemy == null)
            {
                callBack?.Invoke();
                ToNextState();
                yield break;
            }
            var skeletonAnimation = targetEnemy.Node.GetSkeletonAnimation(0);
            if (skeletonAnimation == null)
            {
                callBack?.Invoke();
                ToNextState();
                yield break;
            }
            // Cleared so the command does not proceed while waiting for the special animation;
            // OnExecute advances it explicitly after playback.
            canProceedNextState = false;

            // イベント開始時の画面の暗さを0.15f - 0.9fにする
            var startVal = 0.15f;
            // OnUpdate maps progress 0.15 to 0.9 onto 0 to 1; e.g. progress 0.525 gives (0.525 -
            // 0.15) / 0.75 = 0.5.
            var baseVal = 0.9f - startVal;
            // ストーリーアニメーションを記録
            animation = new StoryAnimation();
            var fadeFromCol = Color.white;
            var fadeToCol = fadeFromCol;
            // The fade runs from transparent white to opaque white.
            fadeFromCol.a = 0f;
            var fadePanel = model.ScenarioMainFadePanel;

            // 音量を取得
            var seVolume = AudioManager.Instance.SeVolume;
            var voiceVolume = VoiceManager.Instance.VoiceVolume;
            // ストーリー再生用アニメーション処理を記録
            animation.OnUpdate = (val) =>
            {
                val -= startVal;
                var norm = val / baseVal;
                // Lerping twice with the same norm eases the panel in: at norm 0.5 the inner
                // colour has alpha 0.5 and the result alpha 0.25; below progress 0.15 norm is
                // negative and both lerps clamp to transparent.
                var color = Color.Lerp(fadeFromCol, fadeToCol, norm);
                fadePanel.SetColor(Color.Lerp(fadeFromCol, color, norm));
                AudioManager.Instance.SeVolume = Mathf.Lerp(seVolume, 0f, norm);
                VoiceManager.Instance.VoiceVolume = Mathf.Lerp(voiceVolume, 0f, norm);
                return (val < baseVal);
            };

            // ストーリー再生用アニメーション終了時アクションにコールバック処理を記録
            animation.OnCompleted = () =>
            {
                callBack?.Invoke();

                // 開始イベント登録時に登録した再生用アニメーションのリンクを解除
                skeletonAnimation.AnimationState.Start -= OnStartAnimationTrackTutorial1;
            };

            // ストーリー再生用アニメーション再生中に「Special」と名前に含むAnimationが再生され始めた時に
            // ストーリー再生用アニメーションを開始するイベントを登録
            skeletonAnimation.AnimationState.Start += OnStartAnimationTrackTutorial1;

            // Returns at once; playback begins later from the Spine start event, not from this
            // coroutine.
            yield break;
        }

        /// <summary>
        /// スパインアニメーション再生時のストーリー再生用アニメーション
        /// </summary>
        public class StoryAnimation
        {
            /// <summary>再生時間</summary>
            public float Time { get; set; }

            /// <summary>OnUpdate</summary>
            public Func<float, bool> OnUpdate { get; set; }

            /// <summary>OnCompleted</summary>
            public Action OnCompleted { get; set; } = null;
        }
    }
}
