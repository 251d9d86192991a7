/*
 * Scenario command that fades the background material's colour from its current value to a named
 * colour, over a time given in milliseconds. OnExecute starts the animation only once, after first
 * switching the cross-fade material into its fade mode and sub parameters. The curve is given
 * ToNextState to call on completion, and OnFinish disposes the stream and advances.
 */
using System;
using SCommand = Gemini.ScenarioEditor.ScenarioCommandAttribute;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using Gemini.ScenarioEditor;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    /// <summary>
    /// 背景をフェードで演出する設定
    /// </summary>
    [SCommand(Category = "Background", DisplayName = "Background Fade Setting", SimpleDescription = "背景のフェードアニメーション設定")]
    public class ScBGFade : ScenarioCommand
    {
        [SerializeField, ListAsEnum(typeof(ScenarioBackgroundColorType)), Tooltip("背景のフェード色(略:可)")]
        private string colorName;
        [SerializeField, Tooltip("フェードタイム:ミリ秒(略:可)")]
        private float fadeTime;

        private IDisposable stream;

        public ScBGFade() { }
        public ScBGFade(string inColorName, float inFadeTime)
        {
            this.colorName = inColorName;
            this.fadeTime = inFadeTime;
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            if (stream == null)
            {
                var crossMat = model.ScenarioMainBackGroundPanel.CrossFadeMaterial;
                crossMat.BGFadeMode = true;
                // Materialをサブで使用するように切替える
                crossMat.SetSubParam();
                var fromColor = crossMat.GetColor();
                var toColor = this.colorName.GetColor();
                // Converts milliseconds to seconds: 500 becomes 0.5.
                var fadeSeconds = fadeTime / 1000;

                stream = Observable.FromCoroutine((_) => ScenarioUtil.CurveAnimation(col => {
                    // The second argument is true only when the target colour is pure_white.
                    crossMat.SetColor(col, colorName == ScenarioBackgroundColorType.pure_white.ToString());
                }, (val) => {
                    // Each step also writes the raw curve value as the overwrite value before
                    // returning the blended colour.
                    crossMat.SetOverWriteValue(val);
                    return Color.Lerp(fromColor, toColor, val);
                }, fadeSeconds, ToNextState, model)).Subscribe(_ => { });
            }
        }
        public override void OnFinish(ScenarioMainModel model)
        {
            if (this.stream != null)
            {
                stream.Dispose();
                stream = null;
            }

            ToNextState();
        }
    }
}
