/*
 * Base for view layers that react to the scene view switching layers. Bind subscribes to changes
 * into and out of this layer's flag, or of a set of flags when more than one is given, and then
 * calls ViewLayerBind. Entering runs OnEnterViewLayer and may then play the UI tutorial for
 * MySceneType. Leaving clears the view's context back action and runs OnLeaveViewLayer. During a
 * tutorial IsUiTutorialPlaying is set on the view; it is reset, and a completion event raised,
 * when the tutorial ends.
 */
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using System.Collections.Generic;
using GeServerAgent.Utility;
using Gemini.Resource;

namespace Gemini
{
    /// <summary>SceneModel.ViewのLayer切り替えを受けて、入場・退場の処理を行う基本クラス</summary>
    public abstract class ViewLayerBase : DefaultBinder, IDeployerComponent
    {
        public abstract ViewLayerFlagName MyLayerFlagName { get; }
        /// <summary>
        /// Defaults to an empty array, which selects the single-flag path in Bind.
        /// </summary>
        public virtual ViewLayerFlagName[] MyLayerFlagNames { get; } = new ViewLayerFlagName[0];
        protected abstract UiSceneType? MySceneType { get; }

        public SceneModel SceneModel { get; protected set; }

        protected bool _isFirstEnter = true;

        public override void Bind(SceneModel model)
        {
            SceneModel = model;

            // Example: when MyLayerFlagNames holds two flags, the layer listens to both and
            // records which one arrived in receivedViewLayerFlag. With zero or one element, only
            // MyLayerFlagName is used and receivedViewLayerFlag is not updated.
            if (MyLayerFlagNames.Length > 1)
            {
                model.View.OnLayerChangeTo(MyLayerFlagNames)
                    .Subscribe(async viewLayerFlagName =>
                    {
                        receivedViewLayerFlag = viewLayerFlagName;
                        await OnSubscribeLayerChangeTo(viewLayerFlagName);
                    }).AddTo(this);

                model.View.OnLayerLeaveFrom(MyLayerFlagNames)
                    .Subscribe(async viewLayerFlagName =>
                    {
                        receivedViewLayerFlag = viewLayerFlagName;
                        await OnSubscribeLayerChangeFrom(viewLayerFlagName);
                }).AddTo(this);
            }
            else
            {
                model.View.OnLayerChangeTo(MyLayerFlagName)
                    .Subscribe(async viewLayerFlagName =>
                    {
                        await OnSubscribeLayerChangeTo(viewLayerFlagName);
                    }).AddTo(this);

                model.View.OnLayerLeaveFrom(MyLayerFlagName)
                    .Subscribe(async viewLayerFlagName =>
                    {
                        await OnSubscribeLayerChangeFrom(viewLayerFlagName);
                }).AddTo(this);
            }
            ViewLayerBind(model);
        }

        /// <summary>
        /// Last flag received on the multi-flag path. It is written before the enter or leave
        /// handler runs, so subclasses can tell which layer fired.
        /// </summary>
        protected ViewLayerFlagName receivedViewLayerFlag;

        private async Task OnSubscribeLayerChangeTo(ViewLayerFlagName viewLayerFlagName)
        {
            try
            {
                await OnEnterViewLayer(_isFirstEnter);

                if (_isFirstEnter)
                {
                    _isFirstEnter = false;
                }

                // The tutorial check runs only after OnEnterViewLayer finishes. If entering
                // throws, the error goes to ExceptionHandler and no tutorial plays.
                if (IsPlayUiTutorials(MySceneType))
                {
                    await PlayTutorialUiScenario();
                }

            }
            catch (System.Exception err)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(err);
            }
        }

        private async Task OnSubscribeLayerChangeFrom(ViewLayerFlagName viewLayerFlagName)
        {
            try
            {
                // Cleared before the leave hook, so any back action set while the layer was shown
                // is gone when OnLeaveViewLayer runs.
                this.SceneModel.View.ContextBackAction = null;
                await OnLeaveViewLayer();
            }
            catch (System.Exception err)
            {
                GeLogger.Error(err);
                throw;
            }
        }

        protected async Task PlayTutorialUiScenario()
        {
            if (!MySceneType.HasValue)
                return;

            this.SceneModel.View.IsUiTutorialPlaying = true;
            // The callback clears IsUiTutorialPlaying and raises the completion event for this
            // scene type.
            await ScenarioPlayerManager.Instance.PlayUiTutorial(MySceneType,
                () =>
                {
                    // UIチュートリアルを再生が完了したらフラグを戻す。
                    this.SceneModel.View.IsUiTutorialPlaying = false;
                    this.SceneModel.View.InvokePlayingUiTutorialComplete((UiSceneType)MySceneType);
                });
        }

        private bool IsPlayUiTutorials(UiSceneType? uiScene)
        {
            if (uiScene == null)
                return false;


            // Example: a MySceneType of MainQuestBox returns false, so no tutorial plays on entry;
            // any other non-null scene type returns true.
            var exclusionList = new List<UiSceneType>()
            {
                UiSceneType.MainQuestBox, //外部で処理しているので除外
            };

            return !exclusionList.Contains((UiSceneType)uiScene);
        }

        protected abstract void ViewLayerBind(SceneModel model);
        protected abstract Task OnEnterViewLayer(bool isFirstEnter);
        protected abstract Task OnLeaveViewLayer();

        #region IDeployerComponentの実装

        /// <summary>
        /// DeployerComponentの管理
        /// </summary>
        public List<IDeployableComponent> DeployedComponents { get; set; }

        public Transform GetTransform() => transform;

        #endregion
    }
}
