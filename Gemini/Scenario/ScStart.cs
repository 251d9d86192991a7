/*
 * Opens a scenario. It loads the background sprite, then runs one coroutine that resets the
 * background, swaps in the new texture, applies the filter, starts the BGM and fades the screen
 * in. OnStart moves to Running at once. The empty OnExecute waits until the coroutine's final
 * callback advances the state. OnFinish or Dispose ends the coroutine's subscription. The
 * serialized times are in milliseconds.
 */
using Gemini.ScenarioEditor;
using System;
using System.Collections;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Start Command Setting",
        SimpleDescription = "シナリオ開始時のアニメーション設定")]
    public class ScStart : ScenarioCommand, IPreloadable, IDisposable
    {
        [SerializeField, Tooltip("初期背景色設定"), ListAsEnum(typeof(ScenarioColorType))]
        string colorName;
        [SerializeField, Tooltip("背景のpath設定")]
        string bgName;
        /// <summary>
        /// Milliseconds, divided by 1000 before use; for example, 1500 gives a 1.5 second fade. A
        /// value of zero or less skips the fade loop entirely.
        /// </summary>
        [SerializeField, Tooltip("画面のfade時間(ミリ秒)")]
        float fadeTime;
        [SerializeField, Tooltip("再生するBgmの設定")]
        string bgmName;
        [SerializeField, Tooltip("スタート開始時にセットしたいフィルター名(略 : 可)"), ListAsEnum(typeof(ScenarioFilterEffectType))]
        string filterName;
        /// <summary>
        /// Milliseconds. Any negative value, including the default -1, means 0.5 seconds.
        /// </summary>
        [SerializeField, Tooltip("Bgmのfadein時間(ミリ秒)")]
        float fadeinBgmTime = -1;
        string ageMode;

        /// <summary>
        /// Subscription to the fade coroutine. A non-null value means the sequence has already been
        /// started, so it is not built a second time.
        /// </summary>
        IDisposable stream = null;

        /// <summary>
        /// Filled by the async background load and read by the image step.
        /// </summary>
        Sprite _sprite = null;

        public ScStart() { }

        public ScStart(string inColName, string inBGName, string inBgmName = "",
            float inFadeInTime = 1000f,
            string inAgeMode = "all")
        {
            colorName = inColName;
            bgmName = inBgmName;
            fadeTime = inFadeInTime;
            bgName = inBGName;
        }

        public async Task Preload()
        {
            await BackgroundImageSetting.CreateInstance(bgName).Preload();
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // The loader receives the button panel's raycast-target switch. Both the sprite load
            // and the setup action are handed to it.
            var loader = new ScenarioResourceLoader(model.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
            loader.Load(async () =>
            {
                _sprite = await BackgroundImageSetting.CreateInstance(bgName).Load(true);
            },
            new Action(() =>
            {
                if (stream == null)
                {
                    // Resets the background image transform to unit scale, centred pivot and
                    // origin.
                    var rect = model.ScenarioMainBackGroundPanel.BackgroundImage.rectTransform;
                    rect.localScale = Vector3.one;
                    rect.pivot = Vector2.one * 0.5f;
                    rect.localPosition = Vector3.zero;

                    // The material color fades from the configured color to white. The fade panel
                    // keeps the configured color, and only its alpha goes to 0.
                    var fromColor = ScenarioColorName.GetColor(colorName);
                    var toColor = ScenarioColorName.GetColor("white");
                    var fadeSeconds = fadeTime / 1000.0f;
                    var fadeInFromColor = fromColor;
                    var fadeInToColor = fromColor;
                    fadeInToColor.a = 0.0f;
                    stream = Observable.FromCoroutine(cancellationToken =>
                    CommandCoroutine(fadeSeconds,
                        timer =>
                        {
                            var color = Color.Lerp(fromColor, toColor, timer);
                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(color, false);
                        },
                        () => { },
                        () =>
                        {
                            // Moves the current front texture to the back slot before the new
                            // sprite's texture goes in front.
                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetBackTexture(model.ScenarioMainBackGroundPanel.CrossFadeMaterial.GetFrontTexture());
                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(this._sprite.texture);

                            var image = model.ScenarioMainBackGroundPanel.BackgroundImage;
                            image.sprite = this._sprite;
                            new BackgroundImageResizer()
                                .SetImage(image)
                                .SetResizeType(BackgroundImageResizeType.FitWidthOrHeight)
                                .Resize();

                            image.rectTransform.localPosition = Vector3.zero;
                            image.rectTransform.anchoredPosition = new Vector2(0, 0);

                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetCrossValue(1.0f);
                            model.ScenarioMainBackGroundPanel.SetBackgroundMaskAlpha(0);
                        },
                        () =>
                        {
                            var bgmFadeInSec = (fadeinBgmTime < 0) ? 0.5f : fadeinBgmTime / 1000.0f;
                            model.PlayBGM(bgmName, bgmFadeInSec, true);
                        },
                        timer =>
                        {
                            // At progress t, the fade panel follows ColorCurve toward transparent,
                            // the material color lerps from the configured color to white, and the
                            // cross value is 1 - t. For example, at t = 0.25 the cross value is
                            // 0.75.
                            model.ScenarioMainFadePanel.SetColor(ScenarioUtil.ColorCurve(fadeInFromColor, fadeInToColor, timer));
                            var color = Color.Lerp(fromColor, toColor, timer);
                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(color, false);
                            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetCrossValue(1 - timer);
                        },
                        () => ToNextState()
                        , model), false)
                        .Subscribe(_ => { });
                }
            }));

            // Advances to Running right away. The coroutine's callback later moves the state to
            // Finished.
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta) { }

        public override void OnFinish(ScenarioMainModel model)
        {
            // Disposing stops the coroutine if it is still running. The command then advances to
            // Next.
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            ToNextState();
        }

        /// <summary>
        /// Here fadeTime is the fade length in seconds, shadowing the millisecond field.
        /// </summary>
        IEnumerator CommandCoroutine(float fadeTime,
            Action<float> bgFadeAct,
            Action showWindowAct,
            Action imageAct,
            Action bgmAct,
            Action<float> fadeInAct,
            Action callBack,
            ScenarioMainModel model)
        {
            // Setup order: progress 0 is set, the material is set to white, the empty window step
            // runs, then the texture swap, filter and BGM. The loop's first pass sets progress 0
            // again.
            fadeInAct?.Invoke(0);
            bgFadeAct?.Invoke(1);
            showWindowAct?.Invoke();
            imageAct?.Invoke();
            new FilterEffectMode(model).SwitchFilter(filterName);
            bgmAct?.Invoke();

            // Advances by scenario delta. Skip breaks out so that the final state is applied at
            // once.
            for (float timer = 0; timer < fadeTime; timer += TimeNode.Scenario.Delta)
            {
                if (this == null)
                {
                    yield break;
                }

                if (model.IsSkip)
                {
                    break;
                }

                fadeInAct?.Invoke(timer / fadeTime);
                yield return null;
            }
            // Reached after a full loop, a skip break or a zero-length fade. It applies progress 1
            // and then calls the callback that advances the state.
            fadeInAct?.Invoke(1.0f);
            callBack?.Invoke();
        }

        public void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }
}
