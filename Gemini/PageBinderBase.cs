/*
 * Base binder for a page scene. Bind looks up the page model and then reacts to the scene loader.
 * When its own scene becomes current, it enters the page, sets the preloaded background and starts
 * the BGM. When its own scene is left, it runs the leave hook, undeploys everything it deployed
 * and raises the model's leave event. Entering runs the subclass hook and then
 * PageModel.InvokeEnterPage, which drives the OnEnterPage handlers that PageViewLayerBase
 * registers. PageBind runs last so that subclasses can add their own bindings.
 */
namespace Gemini
{

    using FlagNameType = SceneFlag;
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using GeServerAgent.Utility;
    using GeServerAgent.Model.Entity.Define;
    using Gemini.Resource;
    using UniRx;
    using UnityEngine;

    /// <summary>Pageの基本クラス Binderは1シーンに存在する小管理者。</summary>
    public abstract class PageBinderBase<PageModelType, PagePreloaderType> : DefaultBinder, IDeployerComponent
        where PageModelType : PageModelBase
        where PagePreloaderType : PagePreloaderBase<PageModelType>
    {
        /// <summary>
        /// 自身のシーンフラグ
        /// </summary>
        public abstract FlagNameType MySceneFlag { get; }
        protected abstract UiSceneType? MySceneType { get; }
        protected abstract DestinationPageType MyPageType { get; }

        [SerializeField] private PagePreloaderType preloader;
        public PagePreloaderType Preloader => preloader;
        public PageModelType PageModel { get; private set; }
        public SceneModel SceneModel { get; private set; }
        /// <summary>
        /// Components deployed under this binder; the list is emptied each time the page is left.
        /// </summary>
        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();
        public Transform GetTransform() => transform;
        /// <summary>
        /// Stays true until the first OnEnterPage call completes. If that call throws, the flag is
        /// still true, so the next entry is again treated as the first.
        /// </summary>
        protected bool _isFirstEnter = true;

        public override void Bind(SceneModel model)
        {
            SceneModel = model;            
            PageModel = model.FindModel<PageModelType>();

            // マイシーンの時呼び出される。
            model.Loader.OnCurrnetScene
                .Subscribe(async scene =>
                {
                    try
                    {
                        if (scene == MySceneFlag)
                        {
                            // The preloader's page model is replaced with the binder's before
                            // anything else, so both refer to the same instance while the page is
                            // active.
                            preloader.PageModel = PageModel;

                            // Questだけ、bgmを出力したいため先にEnter。
                            if (scene == FlagNameType.Quest)
                            {
                                await EnterPageAsync();
                            }
                            
                            // 背景を最初から持っているなら背景を変更する
                            if (preloader.BackgroundImageSetting != null)
                            {
                                // 画面も変更
                                await SceneModel.World.ChangeBackground(preloader.BackgroundImageSetting.imagePath);
                                SceneModel.World.DisplayedBackground(true);

                            }
                            // bgmはつねに鳴らす
                            PlayBgm();

                            // Every scene except Quest enters the page only after the background
                            // change and the BGM start, which is the opposite order from Quest.
                            if (scene != FlagNameType.Quest)
                            {
                                // Pageの入場
                                await EnterPageAsync();
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // The loader does not await this async subscriber, so errors are handed to
                        // ExceptionHandler instead of propagating.
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                }).AddTo(this);

            model.Loader.OnLastScene.Subscribe(async scene =>
            {
                try
                {
                    // The context back action is cleared on every last-scene notification,
                    // including those for other scenes, because this happens before the scene
                    // check.
                    this.SceneModel.View.ContextBackAction = null;
                    if (scene == MySceneFlag)
                    {
                        // Leaving runs in this order: the subclass hook, then undeploying every
                        // deployed component, then the model's leave event for listeners such as
                        // PageViewLayerBase.
                        await OnLeavePage();

                        if (DeployedComponents != null)
                        {
                            foreach (var item in DeployedComponents)
                                item.Undeploy(false);
                            DeployedComponents.Clear();
                        }

                        PageModel?.InvokeLeavePage();
                    }
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            }).AddTo(this);

            PageBind(model);
        }

        private async Task EnterPageAsync()
        {
            await OnEnterPage(_isFirstEnter);

            if (_isFirstEnter)
            {
                _isFirstEnter = false;
            }

            // Pageに乗っているUIの、OnEnterPageが動いてからPageのOnEnterを動かして欲しい。
            PageModel?.InvokeEnterPage();
        }

        ///<summary>
        ///このBinderを持っているシーンに来た時ならすBgm。
        ///</summary>
        public void PlayBgm()
        {
            preloader.BgmSetting?.Play();
        }

        public BgmSetting GetBgmSetting() => preloader.BgmSetting;

        public bool HasBgmSetting() => preloader.BgmSetting != null;

        /// <summary>
        /// uiチュートリアルの開始
        /// </summary>
        protected async Task PlayTutorialUiScene()
        {
            // Returns without playing when CanPlayingUITutorial is false or MySceneType is null.
            // Unlike ViewLayerBase, it passes no completion callback and does not set
            // IsUiTutorialPlaying.
            if (!CanPlayingUITutorial())
                return;

            if (MySceneType != null)
            {
                await ScenarioPlayerManager.Instance.PlayUiTutorial(MySceneType, null);
            }
        }
        protected virtual bool CanPlayingUITutorial() => true;

        protected abstract void PageBind(SceneModel model);
        protected abstract Task OnEnterPage(bool isFirstEnter);
        protected abstract Task OnLeavePage();
        protected ViewLayer GetMyViewLayer() => GetComponent<ViewLayer>();
    }
}
