/*
 * Animates the scenario background image from its current pivot and scale toward a target pivot
 * offset and uniform zoom over a set number of milliseconds. OnStart reads the starting values and
 * wraps MoveCoroutine in a UniRx micro-coroutine, passing three callbacks: one lerps the pivot,
 * one lerps the scale and one runs on completion. The command advances its state right away, so
 * the animation keeps running after OnStart returns. Skipping snaps both values to their targets.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Background", DisplayName = "Background Move and Zoom Setting", SimpleDescription = "背景画像の移動と拡縮の設定")]
    public class ScBgZoom : ScenarioCommand
    {
        [SerializeField, Tooltip("背景のX座標(略：可)")] private float posX;
        [SerializeField, Tooltip("背景のY座標(略：可)")] private float posY;
        [SerializeField, Tooltip("背景の拡大率(略：可)")] private float zoom = 1.0f;
        /// <summary>
        /// Duration in milliseconds; mainTime holds it in seconds, so 1500 becomes 1.5.
        /// </summary>
        [SerializeField, Tooltip("背景の拡縮時間:ミリ秒(略：可)")] private float moveTime;

        private float mainTime;
        /// <summary>
        /// Elapsed seconds, added to by MoveCoroutine each frame; the loop ends once this passes
        /// mainTime.
        /// </summary>
        private float timer = 0.0f;
        private IDisposable stream;

        public ScBgZoom() { }
        public ScBgZoom(float posX, float posY, float zoom, float moveTime)
        {
            this.posX = posX;
            this.posY = posY;
            this.zoom = zoom;
            this.moveTime = moveTime;
            mainTime = moveTime / 1000;
        }

        public override void InitializeConstructor()
        {
            mainTime = moveTime / 1000;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // A non-null stream means an animation is already running, so a second OnStart starts
            // no new one.
            if (stream == null)
            {
                var bgRect = model.ScenarioMainBackGroundPanel.BackgroundImage.rectTransform;
                var startPivot = bgRect.pivot;
                var size = bgRect.rect.size;
                // Pixel offsets become pivot fractions: posX 100 on an image 1000 wide gives a
                // pivot x of 0.1.
                var posPerX = posX / size.x;
                var posPerY = posY / size.y;
                var movePivot = new Vector2(posPerX, posPerY);
                var startSize = bgRect.localScale;
                var moveSize = Vector3.one * zoom;
                var posZero = Vector3.zero;
                // キャンセルできないのでスキップ可否と、正常終了したかを判定
                stream = Observable.FromMicroCoroutine(_ => MoveCoroutine(model,
                val =>
                {
                    bgRect.SetPivot(Vector2.Lerp(startPivot, movePivot, val));
                    // Local position is reset to zero on every step, so the pivot change alone
                    // shifts where the image sits.
                    bgRect.localPosition = posZero;
                },
                val =>
                {
                    bgRect.localScale = Vector3.Lerp(startSize, moveSize, val);
                },
                () =>
                {
                    ToNextState();
                    stream?.Dispose();
                    stream = null;
                })).Subscribe(_ =>
                {
                    // 何かしらの処理があれば
                });
            }
            // The state advances without waiting for the animation; the completion callback
            // advances it again once the coroutine ends.
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // 何もしない
        }

        private IEnumerator MoveCoroutine(ScenarioMainModel model, Action<float> lerpPos, Action<float> lerpZoom, Action onCompleted)
        {
            // With mainTime 0.5 and a frame delta of 0.02, about 25 frames pass before timer
            // exceeds 0.5.
            while (timer <= mainTime)
            {
                if (this == null || model == null) yield break;
                // Skipping leaves the loop and falls through to the final calls with 1, so the end
                // state is reached at once.
                if (model.IsSkip) break;
                timer += TimeNode.Scenario.Delta;
                float time = 0;
                try
                {
                    time = timer / mainTime;
                }
                catch (DivideByZeroException)
                {
                    time = 1.0f;
                }
                lerpPos?.Invoke(time);
                lerpZoom?.Invoke(time);
                yield return null;
            }
            lerpPos?.Invoke(1);
            lerpZoom?.Invoke(1);
            onCompleted?.Invoke();
        }
    }
}
