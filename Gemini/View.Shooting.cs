/*
 * Runs the shooting page's view layer: it reports the shooting scene, layer, page and UI scene
 * flags to the base class and connects the shooting manager to the options panel. ViewLayerBind
 * hands the scene model to the manager and keeps it here, and OnEnterViewLayer and the option
 * methods read its shooting camera, so binding has to happen before them. On entry the manager is
 * set up first, then the option panel is prepared and hidden. The option methods then switch
 * between the panel and the game by changing the panel's scale and the camera depth.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Gemini
{
    public class ShootingViewLayer : PageViewLayerBase<ShootingModel>
    {
        private SceneModel _model;

        [SerializeField]
        private GameObject canvas;
        public OptionSoundPanel option;
        [SerializeField]
        private GameObject debugPanel;

        [SerializeField]
        private ShootingManager _shootingManager;

        public override SceneFlag MySceneFlag 
        {
            get
            {
                return SceneFlag.Shooting;
            }
        }
        public override ViewLayerFlagName MyLayerFlagName
        {
            get
            {
                return ViewLayerFlagName.Shooting;
            }
        }

        protected override DestinationPageType MyPageType
        {
            get
            {
                return DestinationPageType.SHOOTING;
            }
        }
        protected override UiSceneType? MySceneType
        {
            get
            {
                return UiSceneType.SHOOTING_MAIN;
            }
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // The manager's setup coroutine finishes before the manager receives this layer and
            // before any panel or camera state is touched.
            await StartCoroutine(_shootingManager.Init());
            _shootingManager.SetViewLayer(this);

            // The serialized value is replaced by this layer's parent object, and the option panel
            // is moved under that object.
            canvas = gameObject.transform.parent.gameObject;

            await option.SetInit();
            option.gameObject.transform.SetParent(canvas.transform);
            // Zero scale hides the panel while it stays active, and OpenOption shows it again by
            // setting the scale back to 1.
            option.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            // Depth 2 is the in-game value, which AgreeOption and CloseOption restore after
            // OpenOption lowers it to -1.
            _model.Camera.Shooting.depth = 2;

            debugPanel.gameObject.SetActive(false);
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        protected override Task OnLeaveViewLayer()
        {
            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
            _shootingManager.SetModel(model);
            _model = model;
        }

        public void OpenOption()
        {
            _model.Camera.Shooting.depth = -1;
            option.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        public void AgreeOption()
        {
            _model.Camera.Shooting.depth = 2;
            // pauseWait is cleared before the manager's pause is cancelled, in the same order as
            // in CloseOption.
            _shootingManager.inputManager.pauseWait = 0f;
            option.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            _shootingManager.CancelPause();
        }

        /// <summary>
        /// Does the same steps as AgreeOption.
        /// </summary>
        public void CloseOption()
        {
            _model.Camera.Shooting.depth = 2;
            _shootingManager.inputManager.pauseWait = 0f;
            option.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            _shootingManager.CancelPause();
        }

        public void RemoveOption()
        {
            // The panel is destroyed outright, so OpenOption, AgreeOption and CloseOption must not
            // be called afterwards.
            Destroy(option.gameObject);
        }

        public void OnClickHPMax()
        {

        }

        public void OnClickBombStockDebug()
        {

        }

        public void OnClickDebugWin()
        {

        }
        public void OnClickDebugStage()
        {

        }
        public IEnumerator SetDebugStage(long stageId)
        {
            yield return null;
        }

        public void OnClickLoseDebug()
        {

        }

        public void OnClickCloseDebug()
        {

        }

        public void OnClickStageDebug(int stageId)
        {

        }
    }
}
