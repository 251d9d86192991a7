/*
 * Plays a vertical wipe fade using the up/down material held by ScenarioFadeMaterialManager.
 * OnStart turns on the panel's animation layer, assigns the material, sets its colour, fade type
 * and direction, and starts playback. ToNextState is called both at once and from the completion
 * callback. On skip, OnExecute completes the material early. setParameter lets the preset
 * subclasses fix every setting from code.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade UpDown Animation Setting", SimpleDescription = "上下にフェードアニメーションを行う設定")]
    public class ScFadeUpDown : ScenarioCommand, IDisposable
    {
        [SerializeField, ListAsEnum(typeof(ScenarioFadeType)), Tooltip("フェードタイプ(略 : 可)")] private string fadeType;
        [SerializeField, ListAsEnum(typeof(ScenarioUpDownFadeType)), Tooltip("上下フェードタイプ(略 : 可)")] private string upDownFadeType;
        [SerializeField, ListAsEnum(typeof(ScenarioColorType)), Tooltip("フェード色(略 : 可)")] private string colorName;
        private ScenarioFadeMaterial UpDownFadeMaterial { get; set; }

        [SerializeField, Tooltip("フェード時間:ミリ秒(略 : 可)")] private float fadeTime = -1;

        public ScFadeUpDown()
        {
        }

        public override void OnStart(ScenarioMainModel model)
        {
            this.UpDownFadeMaterial = ScenarioFadeMaterialManager.Instance.UpDownFadeMaterial;
            model.ScenarioMainFadePanel.SetFaceAnimationActive(true);
            model.ScenarioMainFadePanel.SetFadeAnimationMaterial(null, UpDownFadeMaterial);
            Color col = ScenarioColorName.GetColor(this.colorName);
            // A negative fadeTime (the default of -1) means 0.5 s; otherwise milliseconds are
            // converted, e.g. 1000 gives 1.0. Zero gives a zero-length animation.
            float duration = (this.fadeTime < 0) ? 0.5f : this.fadeTime / 1000.0f;
            // Fades in only when fadeType equals "fadeIn"; anything else, empty included, fades
            // out. Only "down" reverses the direction, so "up" and an empty value use the same
            // direction.
            this.UpDownFadeMaterial.SetColor(col)
                                   .SetFadeType(this.fadeType == ScenarioFadeType.fadeIn.ToString())
                                   .SetReverse(this.upDownFadeType == ScenarioUpDownFadeType.down.ToString())
                                   .PlayFadeAnimation(duration, () =>
                                   {
                                       this.ToNextState();
                                   });
            // This immediate call is separate from the ToNextState call in the completion
            // callback, so the state is advanced once now and once when the animation ends.
            this.ToNextState();
        }


        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            if (model.IsSkip)
            {
                // OnCompleted ends the material animation early. Clearing the reference keeps
                // later skip frames and Dispose from completing it again.
                this.UpDownFadeMaterial?.OnCompleted();
                this.UpDownFadeMaterial = null;

                // Only a fade-in hides the animation layer after a skip; a fade-out leaves it
                // covering the screen.
                if (fadeType == ScenarioFadeType.fadeIn.ToString())
                {
                    // フェードインなら表線を消す
                    model.ScenarioMainFadePanel.SetFaceAnimationActive(false);
                }
            }
        }

        public void Dispose()
        {
            this.UpDownFadeMaterial?.OnCompleted();
            this.UpDownFadeMaterial = null;
        }

        /// <summary>
        /// Stores enum names as strings so they compare the same way as values entered in the
        /// editor.
        /// </summary>
        public void setParameter(ScenarioFadeType type, ScenarioUpDownFadeType upDown, ScenarioColorType color, float time)
        {
            this.fadeType = type.ToString();
            this.upDownFadeType = upDown.ToString();
            this.colorName = color.ToString();
            this.fadeTime = time;
        }
    }
}
