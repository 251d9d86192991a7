/*
 * Panel that runs the gacha draw animation on a Timeline PlayableDirector. StartPlay stores the
 * parameters and sends a signal on a subject. The subscription made in OnPanelDeploy then runs
 * PlayAnimation and afterwards tells the tutorial the animation started. PlayAnimation loads the
 * timeline asset, preloads the jingles, loads the result icons and hands everything to an
 * EditGachaTimeline, whose coroutine drives playback. Its completion restores the screen canvas
 * and hides the dialog. The skip buttons only act while that timeline is playing. Undeploy either
 * runs the stored undeploy action or, when a new unit was drawn, passes it to the tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gemini.Gacha.Animation;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaAnimationDialogPanel : DialogPanelBase<GachaAnimationDialog, GachaAnimationDialog.ShowParameterType>
    {
        [SerializeField] private PlayableDirector gachaDirector;
        [SerializeField] private GachaAnimationSetting gachaAnimationSetting;
        [SerializeField] private Button skipButton;
        [SerializeField] private Button touchButton;
        [SerializeField] private Button openAnimationSkipButton;
        [SerializeField] private Canvas gachaAnimationCanvas;
        [SerializeField] private General.ImageBlurredController bulurredController;
        private Text bulurredText;

        public override bool UseDialogFrame => false;
        

        private GachaAnimationDialog.ShowParameterType _param;

        private Canvas _canvasCache;
        private GameObject _backgroundCache;

        private EditGachaTimeline editGachaTimeline;

        /// <summary>
        /// 表示前の処理
        /// </summary>
        public void StartPlay(GachaAnimationDialog.ShowParameterType param)
        {
            _param = param;
            // The subject does not replay, so this signal is only heard if OnPanelDeploy has
            // already subscribed.
            _startGachaAnimation.OnNext(UniRx.Unit.Default);
        }

        /// <summary>
        /// アニメーション開始時に押せないようにブロック処理
        /// </summary>
        public async Task PlayAnimation()
        {
            var playableAsset = await gachaAnimationSetting.Load(true);
            // Without an asset nothing plays, and input is unblocked so the screen does not stay
            // locked.
            if (null == playableAsset)
            {
                GeLogger.Warning("playableAsset is empty...");
                SceneModel.View.Block = false;
                return;
            }

            var jingleList = GachaTimelineConfig.GachaJingleList;
            // Each jingle is preloaded in turn before playback.
            foreach (var bgmId in jingleList)
            {
                await BgmSetting.CreateInstance(bgmId).Preload();
            }

            gachaDirector.playableAsset = playableAsset;

            var drawResult = _param.DrawResult;
            var onChangeGachaAnimationMode = _param.OnChangeGachaAnimationMode;
            // Input stays blocked while icons load, and is released once the animation lambda
            // starts.
            SceneModel.View.Block = true;
            var gachaModel = SceneModel.FindModel<GachaPageModel>();
            var iconListInfo = new GachaIconListInfo(drawResult);
            var iconList = await iconListInfo.LoadIconList();
            gachaModel.NewUnitSpriteList = iconListInfo.UnitStandList;
            // True when at least one icon is marked new, otherwise false. This value decides what
            // undeploy does.
            isNew = iconList.Where(l => l.IsNew).Select(l => l.IsNew).FirstOrDefault();
            var screenCanvas = GameObject.Find("Screen(Clone)")?.GetComponent<Canvas>();
            // The canvas's original facing is saved here, so completion can restore it after the
            // timeline has changed it.
            var forward = screenCanvas.transform.forward;
                     
            System.Func<Task> playAnimation = async() =>
            {
                SceneModel.View.SetClickEffectGachaMode(true);
                SceneModel.View.Block = false;
                skipButton.gameObject.SetActive(true);
                // Delegates are immutable, so this only extends the local copy. The combined
                // callback reaches the timeline, and _param keeps the original.
                onChangeGachaAnimationMode += ()=> {
                    skipButton.gameObject.SetActive(false);
                };
                
                editGachaTimeline = new EditGachaTimeline();
                editGachaTimeline.GachaAnimationSetting = gachaAnimationSetting;
                editGachaTimeline.GachaAnimationDirector = gachaDirector;
                editGachaTimeline.GachaPayment = gachaModel.CurrentPaymentForAnimation;
                editGachaTimeline.GachaIconList = iconList;
                editGachaTimeline.GachaAnimationCanvas = gachaAnimationCanvas;
                editGachaTimeline.UICamera = SceneModel.Camera.Ui;
                editGachaTimeline.ScreenCanvas = screenCanvas;
                editGachaTimeline.SendGachaCamera = SceneModel.View.SetGachaCamera;
                editGachaTimeline.OnChangeGachaAnimationMode = onChangeGachaAnimationMode;
                editGachaTimeline.OnHideSkipButton = () => { skipButton.gameObject.SetActive(false); };
                editGachaTimeline.IsTouched = true;
                
                // Waits one step before going on. Unity's null check then catches a panel
                // destroyed in the meantime, and input is unblocked before leaving.
                await TaskUtil.Delay(0);
                if (null == this || null == gameObject)
                {
                    SceneModel.View.Block = false;
                    return;
                }

                IDisposable stream = null;
                // Set before the coroutine starts. The lambda captures stream, so the subscription
                // assigned below is disposed when playback completes.
                editGachaTimeline.OnCompleted = () =>
                {
                    editGachaTimeline?.OnClear();
                    editGachaTimeline = null;
                    stream?.Dispose();
                    stream = null;
                    screenCanvas.worldCamera = SceneModel.Camera.Ui;
                    screenCanvas.transform.forward = forward;
                    SceneModel.View.SetClickEffectGachaMode(false);
                    _parentDialog.Hide();
                };
                editGachaTimeline.OnEditTimeline();

                // The timeline coroutine runs as a UniRx micro coroutine. It is tied to this
                // gameObject, so destroying the panel disposes it.
                stream = Observable.FromMicroCoroutine(_ => editGachaTimeline.ActivateCoroutine()).Subscribe(_ => { })
                    .AddTo(gameObject);
            };

            await playAnimation();
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Detaching to the scene root takes the panel out of the dialog's layout hierarchy.
            transform.SetParent(null);
            bulurredController.gameObject.SetActive(false);
            var gachaModel = SceneModel.FindModel<GachaPageModel>();

            // ボタンに対してのバインド
            Bind(gachaModel);

            /////////// チュートリアルに関わる処理 ________開始 ////////////
            _startGachaAnimation.Subscribe(async _ =>
            {
                // The tutorial is told only after the whole animation task finishes.
                await PlayAnimation();
                gachaModel.Tutorial.StartGachaAnimation();
            });
            /////////// チュートリアルに関わる処理 ________終了 ////////////

            return Task.CompletedTask;
        }

        /// <summary>
        /// 画面演出を省略するボタンを押したときの処理など
        /// </summary>
        private void Bind(GachaPageModel gachaModel)
        {
            skipButton.gameObject.SetActive(false);

            skipButton.OnClick(_ =>
            {
                // Clicks do nothing unless the timeline is playing.
                if (!editGachaTimeline.IsPlaying)
                {
                    return;
                }

                editGachaTimeline.OnSkipClick?.Invoke();
                skipButton.gameObject.SetActive(false);
            });

            _clickStream = openAnimationSkipButton.OnClickAsObservable().Subscribe(_ =>
                {
                    // This skips the opening part only when the main skip button is hidden. The
                    // handler is cleared after use, so it runs at most once.
                    if (editGachaTimeline == null || !editGachaTimeline.IsPlaying || skipButton.gameObject.activeSelf)
                    {
                       return;
                   }

                    editGachaTimeline.OnSkipOpenedAnimation?.Invoke();
                    editGachaTimeline.OnSkipOpenedAnimation = null;
                }

            ).AddTo(this).AddTo(Disposables);

            /////////// チュートリアルに関わる処理 ________開始 ////////////
            gachaModel.Tutorial.OnInvokeMethod.Subscribe(arg =>
            {
                if (arg == null)
                {
                    return;
                }

                // The tutorial calls panel methods by name through reflection. One object argument
                // is passed when ObjectType is set; otherwise no arguments are passed. A name that
                // does not resolve is ignored.
                MethodInfo methodInfo = GetType().GetMethod(arg.MethodName);
                object[] param = arg.ObjectType != null ? new[] {arg.ObjectType} : null;
                methodInfo?.Invoke(this, param);
            }).AddTo(this).AddTo(gachaModel);
            /////////// チュートリアルに関わる処理 ________終了 ////////////
        }

        // ボタンのバインド用
        public void OnSetButtonClickBanList()
        {
        }

        // ボタンのバインド用
        public void OnRemoveButtonClickBanList()
        {
        }

        /// <summary>
        /// Takes an object so that it matches the single-argument reflective call. Only an Action
        /// is stored.
        /// </summary>
        public void SetUndeployedGachaAnimationPanel(object obj)
        {
            if (obj is Action act)
            {
                undeployGachaAnimationPanel = act;
            }
        }

        /// <summary>
        /// ボタン(Image)の演出中のタップを禁止するための
        /// </summary>
        private void SetButtonClickBanList(GachaPageModel gachaModel, Button target, bool isSet = true)
        {
            if (gachaModel.Tutorial.ButtonClickBanList.Contains(target) == !isSet)
            {
                gachaModel.Tutorial.ButtonClickBanList.Add(target);
            }
            else
            {
                gachaModel.Tutorial.ButtonClickBanList.Remove(target);
            }
        }

        protected override void OnPanelUndeploy()
        {
            // With no new unit, the stored undeploy action runs now. Otherwise it is handed to the
            // tutorial model, which keeps it for later.
            if (!isNew)
            {
                undeployGachaAnimationPanel?.Invoke();
                undeployGachaAnimationPanel = null;
            }
            else
            {
                var model = SceneModel?.FindModel<GachaPageModel>();
                if (model != null)
                {
                    model.Tutorial.OnUndeployGachaAnimationAct = undeployGachaAnimationPanel;
                }
            }

            _clickStream?.Dispose();
            _clickStream = null;

            // Input is released even if playback never completed.
            SceneModel.View.Block = false;

            editGachaTimeline?.OnClear();
            editGachaTimeline = null;
        }
        
        /// <summary>
        /// Connects StartPlay to the subscription made in OnPanelDeploy.
        /// </summary>
        private Subject<UniRx.Unit> _startGachaAnimation = new Subject<UniRx.Unit>();
        private Action undeployGachaAnimationPanel { get; set; }
        private bool isNew;
        private float timer;

        private System.IDisposable _clickStream;
    }
}
