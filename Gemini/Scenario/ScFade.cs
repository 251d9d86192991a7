/*
 * Runs a full-screen colour fade on the shared fade panel, moving the alpha from opaque to clear
 * for a fade-in or from clear to opaque for a fade-out. OnStart records the direction on the
 * panel, resolves the colour and calls ToNextState. OnExecute then starts the FadeAnimation
 * coroutine once, through UniRx, and keeps the subscription in stream. The coroutine gives way if
 * another fade later changes the panel's IsFadeIn flag, and it ends early on skip. OnFinish and
 * Dispose release the subscription.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Window Fade Setting", SimpleDescription = "画面フェードアニメーション設定")]
    public class ScFade : ScenarioCommand, IDisposable
    {
        [SerializeField, ListAsEnum(typeof(ScenarioFadeType)), Tooltip("フェードの種類")] private string fadeName;
        [SerializeField, ListAsEnum(typeof(ScenarioColorType)), Tooltip("フェード色(略 : 可)")] private string colorName;
        [SerializeField, Tooltip("フェード時間:ミリ秒(略 : 可)")] private float fadeTime;

        private bool isFadeIn;
        private Color color;

        private IDisposable stream;

        public ScFade()
        {
        }

        /// <summary>
        /// フェードをコードから追加する
        /// </summary>
        public ScFade(string inFadeName, string inColorName, float inMilliSecond)
        {
            this.fadeName = inFadeName;
            this.colorName = inColorName;
            this.fadeTime = inMilliSecond;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // Only the exact string "fadeIn" counts as a fade-in; any other value, null included,
            // fades out. Writing the flag to the shared panel lets a later fade command overwrite
            // it, and the coroutine watches for that.
            this.isFadeIn = this.fadeName == "fadeIn";
            model.ScenarioMainFadePanel.IsFadeIn = isFadeIn;
            this.color = ScenarioColorName.GetColor(colorName);
            this.ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            if (this.stream == null)
            {
                // OnExecute runs repeatedly, so the null check starts the coroutine only once. The
                // empty subscriber exists just to start the stream and keep a handle to it.
                this.stream = Observable.FromCoroutine(_ => this.FadeAnimation(model)).Subscribe(_ => { });
            }
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (this.stream != null)
            {
                // Disposing the subscription stops the coroutine if it is still running. Clearing
                // the field lets Dispose and later calls skip this step.
                this.stream.Dispose();
                this.stream = null;
            }

            this.ToNextState();
        }

        // 状態を毎フレームチェックすると同時に開始されたフェードにおいて先に開始された方の表示ができなくなり
        // 表示がうまく行われなくなるので、FadePanelにて状態更新処理を行うように改修
        private IEnumerator FadeAnimation(ScenarioMainModel model)
        {
            // Converts milliseconds to seconds, e.g. 1500 becomes 1.5.
            var fadeSeconds = this.fadeTime / 1000f;

            var startAlpha = this.isFadeIn ? 1.0f : 0.0f;
            Color fromCol = new Color(this.color.r, this.color.g, this.color.b, startAlpha);
            Color toCol = new Color(this.color.r, this.color.g, this.color.b, 1.0f - startAlpha);

            // Starts as true if another fade changed the panel's flag after this command's
            // OnStart; that suppresses the final colour below.
            var isFadeChanged = !(model.ScenarioMainFadePanel.IsFadeIn == this.isFadeIn);

            if (fadeSeconds > 0)
            {
                // A fadeTime of zero or less skips the loop and jumps straight to the final
                // colour. Otherwise t advances by the scenario delta each frame.
                for (float t = 0; t < fadeSeconds; t += TimeNode.Scenario.Delta)
                {
                    // CM側がCloseするなりした際，MonoBehaviourが消失してNULLになる
                    // yieldのあとなのでNULLチェックを行う
                    if (this == null || model == null || model.ScenarioMainFadePanel == null)
                    {
                        yield break;
                    }

                    // If a newer ScFade has flipped IsFadeIn, this one stops without touching the
                    // colour, so the newer fade keeps control of the panel.
                    if (model.ScenarioMainFadePanel.IsFadeIn == this.isFadeIn)
                    {
                        // The blend factor stays below 1 here: with t = 0.75 and fadeSeconds = 1.5
                        // it is 0.5, so the alpha is halfway between the start and end values.
                        model.ScenarioMainFadePanel.SetColor(ColorCurve(fromCol, toCol, t / fadeSeconds));
                    }
                    else
                    {
                        isFadeChanged = true;
                        break; // 中断
                    }

                    yield return null;

                    // Skip is checked after the yield, so at least one frame is drawn. Breaking on
                    // skip leaves isFadeChanged false, so the final colour is still applied.
                    var isSkip = model.IsSkip;

                    // スキップしていたら再生が終わっていなくても終了
                    if (isSkip)
                    {
                        break;
                    }
                }
            }

            // 演出が中断されてなければ色は最終色に指定しておく
            if (!isFadeChanged)
            {
                if (model != null && model.ScenarioMainFadePanel != null)
                {
                    model.ScenarioMainFadePanel.SetColor(ColorCurve(fromCol, toCol, 1));
                }
            }

            // Signals completion once the coroutine ends, whether the fade ran fully, gave way or
            // was skipped.
            this.ToNextState();
        }

        private Color ColorCurve(Color fromCol, Color toCol, float t)
        {
            // A linear blend; Color.Lerp clamps t to the 0–1 range.
            return Color.Lerp(fromCol, toCol, t);
        }

        /// <summary>
        /// ストリーム終了
        /// </summary>
        public void Dispose()
        {
            // Same cleanup as OnFinish, but without calling ToNextState.
            this.stream?.Dispose();
            this.stream = null;
        }
    }
}
