/*
 * Zooms the UI background camera in on a fixed point of the background image when the expedition
 * model asks, and puts it back on leave. Bind stores two delegates on ExpeditionModel.
 * MoveBackground runs PlayBackEnterMove, which records the camera's position and orthographic
 * size, places targetPos, switches the background canvas to world space, and runs the
 * MoveBackground coroutine before calling the given callback. LeavePage restores the recorded size
 * and position and returns the canvas to screen-space-camera mode, so it relies on a move having
 * recorded them first.
 */
using GeServerAgent.Model.Service;
using GeServerAgent.Model;
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Gemini.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using GeServerAgent.Model.Entity.Define;
using UniRx;

namespace Gemini
{
    public class ExpeditionBackgroundLayer : DefaultBinder
    {

        private SceneModel model;
        private ExpeditionModel expeditionModel;
        private Canvas uiBackgroundCanvas;
        private float defaultSize;
        private Vector3 cameraPos;
        private RectTransform backGroundImageRect;
        private Vector2 tp;

        /// <summary>
        /// firstMoveTime and secondMoveTime are only used as a sum, so the whole zoom lasts 2
        /// seconds along one ease curve.
        /// </summary>
        private readonly float firstMoveTime = 1.5f;
        private readonly float secondMoveTime = 0.5f;
        private readonly float targetSize = 2.5f;
        /// <summary>
        /// Fraction of the background image's width and height that the camera heads for.
        /// </summary>
        private readonly Vector2 targetRatio = new Vector2(0.65f, 0.55f);
        [SerializeField]
        private Image backGroundImage;
        [SerializeField]
        private RectTransform targetPos;

        private string backgroundBlurParam = "_Strength";
        float waitTime = 0.05f;

        public override void Bind(SceneModel model)
        {
            this.model = model;
            this.uiBackgroundCanvas = GameObject.Find("0-BackgroundCanvas").GetComponent<Canvas>();

            expeditionModel = model.FindModel<ExpeditionModel>();

            expeditionModel.MoveBackground = task => PlayBackEnterMove(task);

            expeditionModel.LeavePage = () =>
            {
                model.Camera.UiBackground.orthographicSize = defaultSize;
                model.Camera.transform.position = cameraPos;
                uiBackgroundCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            };
            return;
        }

        private async Task PlayBackEnterMove(System.Func<Task> function)
        {
            // Recorded before anything changes so that LeavePage can restore them.
            this.cameraPos = model.Camera.transform.position;
            this.defaultSize = model.Camera.UiBackground.orthographicSize;
            this.backGroundImageRect = backGroundImage.transform as RectTransform;
            // Turns the ratio into an offset from the image's middle. For a 1000 by 800 rect this
            // gives (650 - 500, 440 - 400) = (150, 40).
            this.targetPos.localPosition = new Vector2(
                backGroundImageRect.rect.width * this.targetRatio.x - backGroundImageRect.rect.width / 2,
                backGroundImageRect.rect.height * this.targetRatio.y - backGroundImageRect.rect.height / 2
                );
            this.uiBackgroundCanvas.renderMode = RenderMode.WorldSpace;
            // The previous NonAnimationBlock value is kept and restored after the coroutine, so
            // forcing it on during the move does not change it for later code.
            bool nonAnimation = model.View.NonAnimationBlock;
            model.View.NonAnimationBlock = true;

            await StartCoroutine(MoveBackground());

            model.View.NonAnimationBlock = nonAnimation;

            await function?.Invoke();
            return;
        }
        private IEnumerator MoveBackground()
        {
            yield return new WaitForSeconds(waitTime);
            float totalTime = this.firstMoveTime + this.secondMoveTime;
            for (float currentTime = 0; currentTime < totalTime; currentTime += Time.deltaTime)
            {
                model.Camera.UiBackground.orthographicSize = QuartInOut(currentTime, totalTime, defaultSize, this.targetSize);
                // Only x and y are eased; z is taken from cameraPos so the camera keeps its depth.
                Vector2 easedPos = QuartInOut(currentTime, totalTime, cameraPos, targetPos.position);
                model.Camera.transform.position = new Vector3(easedPos.x, easedPos.y, cameraPos.z);
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// Quartic ease-in-out from min to max: the first half of totaltime speeds up and the
        /// second half slows down. With min 5, max 2.5 and totaltime 2, it returns 5 - 1.25 ×
        /// 0.0625 = 4.921875 at 0.5, 3.75 at 1, and 2.578125 at 1.5.
        /// </summary>
        private float QuartInOut(float currentTime, float totaltime, float min, float max)
        {
            max -= min;
            currentTime /= totaltime / 2.0f;
            if (currentTime < 1.0f)
            {
                return (max / 2.0f) * (currentTime) * currentTime * currentTime * currentTime + min;
            }
            currentTime -= 2.0f;
            return -1 * max / 2.0f * ((currentTime) * currentTime * currentTime * currentTime - 2.0f) + min;
        }

        /// <summary>
        /// Same curve, applied to both components of a vector.
        /// </summary>
        private Vector2 QuartInOut(float currentTime, float totaltime, Vector2 min, Vector2 max)
        {
            max -= min;
            currentTime /= totaltime / 2.0f;
            if (currentTime < 1.0f)
            {
                return (max / 2.0f) * (currentTime) * currentTime * currentTime * currentTime + min;
            }
            currentTime -= 2.0f;
            return -1 * max / 2.0f * ((currentTime) * currentTime * currentTime * currentTime - 2.0f) + min;
        }
    }
}
