/*
 * Controls full-screen fades for scenarios: a plain colour overlay, a sprite-and-material fade
 * animation, and a two-layer map-transition effect. The transition uses black and white images
 * whose shader materials expose an expand amount, a reverse flag and a main colour. OnDeploy must
 * run first, because it gives each image its own material copy. MoveMapFadeCoroutine then plays
 * black expansion, white expansion and a reversed white fade in sequence, calling back between the
 * phases.
 */
namespace Gemini.Scenario
{
	using System;
    using System.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.UI;
	using UniRx;
    using System.Collections;

    public class ScenarioMainFadePanel : DeployableComponentBase
    {
        [SerializeField] private Image fadeImage = default;
        [SerializeField] private Image moveMapWhiteFadeImage = default;
        [SerializeField] private Image moveMapBlackFadeImage = default;
        [SerializeField] private Material AddAlphaMaterial = default;
        [SerializeField] private Image fadeAnimationImage = default;

        public bool IsFadeIn { get; set; }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Both copies come from the white image's material, so changing one image's colour or
            // expand value affects neither the other image nor the shared asset.
            var baseMat = moveMapWhiteFadeImage.material;
            var whiteMat = Instantiate(baseMat);
            moveMapWhiteFadeImage.material = whiteMat;
            SetMoveMapFadeColor(whiteMat, Color.white);
            // Puts the white layer after its siblings, so it draws over the black one.
            moveMapWhiteFadeImage.transform.SetAsLastSibling();

            var blackMat = Instantiate(baseMat);
            moveMapBlackFadeImage.material = blackMat;
            SetMoveMapFadeColor(blackMat, Color.black);

            ShowWhiteFade(false);
            ShowBlackFade(false);

            return Task.CompletedTask;
        }

        public void OnRefresh()
        {
            SetColor(Color.clear);
        }

        public override void OnUndeploy()
        {
            
        }

        /// <summary>
        /// Splits fadeTime into phases of 15, 25 and 60 percent; for fadeTime 2 that is 0.3, 0.5
        /// and 1.2. While model.IsSkip stays set, the current phase breaks and each later phase
        /// breaks on its first frame, so every callback still fires in order. A destroyed component
        /// or a null model ends the coroutine with no further callbacks.
        /// </summary>
        public IEnumerator MoveMapFadeCoroutine(ScenarioMainModel model, float fadeTime, Action onCompBlackFadein, Action onCompWhiteFadein, Action onCompletedFade)
        {
            //暗転フェード
            Color blackColor = Color.black;
            // The white layer's colour starts with zero alpha.
            Color whiteColor = Color.white;
            whiteColor.a = 0;
            SetMoveMapFadeColor(moveMapWhiteFadeImage.material, whiteColor);
            SetMoveMapFadeColor(moveMapBlackFadeImage.material, blackColor);

            ShowWhiteFade(true);
            ShowBlackFade(true);

            SetWhiteFadeExpandRange(0);
            SetBlackFadeExpandRange(0);

            SetWhiteFadeExpandReverse(false);
            SetBlackFadeExpandReverse(false);

            var blackFadeinTime = fadeTime * 0.5f * 0.3f;
            var t = 0f;
            while (t <= blackFadeinTime)
            {
                if (this == null || this.gameObject == null || model == null)
                {
                    yield break;
                }
                if (model.IsSkip)
                {
                    break;
                }
                var val = (t / blackFadeinTime);
                var valLerpLinear = Mathf.Lerp(0, 1, val);
                // Lerp(0, val, val) equals val squared, an ease-in: halfway through the phase the
                // expand value is 0.25.
                var valLerped = Mathf.Lerp(0, valLerpLinear, val);
                SetBlackFadeExpandRange(valLerped);
                yield return null;
                // Time advances after the yield, so the first frame uses val 0.
                t += TimeNode.Scenario.Delta;
            }
            onCompBlackFadein?.Invoke();
            // Forces the full value in case the loop ended early or stopped short of 1.
            SetBlackFadeExpandRange(1);

            //白抜けフェード
            var whiteFadeinTime = fadeTime * 0.5f * 0.5f;
            t = 0f;
            while (t <= whiteFadeinTime)
            {
                if (this == null || this.gameObject == null || model == null)
                {
                    yield break;
                }
                if (model.IsSkip)
                {
                    break;
                }
                var val = (t / whiteFadeinTime);
                SetWhiteFadeExpandRange(val);
                yield return null;
                t += TimeNode.Scenario.Delta;
            }
            SetWhiteFadeExpandRange(1);
            onCompWhiteFadein?.Invoke();
            // After reaching full coverage, the white layer restarts from 0 in reverse mode, and
            // the black layer is hidden for the last phase.
            SetWhiteFadeExpandRange(0);

            SetWhiteFadeExpandReverse(true);
            ShowBlackFade(false);

            var whiteFadeoutTime = fadeTime - blackFadeinTime - whiteFadeinTime;
            t = 0f;
            while (t <= whiteFadeoutTime)
            {
                if (this == null || this.gameObject == null || model == null)
                {
                    yield break;
                }
                if (model.IsSkip)
                {
                    break;
                }
                var val = (t / whiteFadeoutTime);
                // The result equals sine squared, which eases in and out: at val 0.5, sin(pi/4) is
                // about 0.707, giving an expand value of about 0.5.
                var valLerpLinear = Mathf.Sin((Mathf.PI * 0.5f) * val);
                var valLerped = Mathf.Lerp(0, valLerpLinear, valLerpLinear);
                SetWhiteFadeExpandRange(valLerped);
                yield return null;
                t += TimeNode.Scenario.Delta;
            }
            ShowWhiteFade(false);
            // Leaves the hidden white layer at full expand.
            SetWhiteFadeExpandRange(1);

            onCompletedFade?.Invoke();
        }

        public void SetBlackFadeExpandRange(float val)
        {
            SetMoveMapExpandRange(moveMapBlackFadeImage.material, val);
        }

        public void SetWhiteFadeExpandRange(float val)
        {
            SetMoveMapExpandRange(moveMapWhiteFadeImage.material, val);
        }

        public void SetBlackFadeExpandReverse(bool isReverse)
        {
            SetMoveMapExpandReverse(moveMapBlackFadeImage.material, isReverse);
        }

        public void SetWhiteFadeExpandReverse(bool isReverse)
        {
            SetMoveMapExpandReverse(moveMapWhiteFadeImage.material, isReverse);
        }

        private void SetMoveMapExpandRange(Material mat, float val)
        {
            // Clamping keeps the shader's _Expand value between 0 and 1 even when a caller passes
            // a larger ratio.
            mat.SetFloat("_Expand", Mathf.Clamp01(val));
        }

        private void SetMoveMapFadeColor(Material mat, Color col)
        {
            mat.SetColor("_MainColor", col);
        }

        private void SetMoveMapExpandReverse(Material mat, bool isReverse)
        {
            mat.SetInt("_ExpandReverse", isReverse ? 1 : 0);
        }

        public void ShowWhiteFade(bool show)
        {
            if (moveMapWhiteFadeImage.gameObject.activeSelf != show)
            {
                moveMapWhiteFadeImage.gameObject.SetActive(show);
            }
        }

        public void ShowBlackFade(bool show)
        {
            if (moveMapBlackFadeImage.gameObject.activeSelf != show)
            {
                moveMapBlackFadeImage.gameObject.SetActive(show);
            }
        }

        public void SetColor(Color inCol)
        {
            // Returns silently if the fade image reference is missing or destroyed.
            if (fadeImage == null || fadeImage.gameObject == null)
            {
                return;
            }
            
            // Only pure white, at any alpha, switches to AddAlphaMaterial; every other colour uses
            // the Image's default material. OnRefresh passes Color.clear, which takes the default
            // path.
            if (inCol.r == 1f && inCol.g == 1f && inCol.b == 1f)
            {
                fadeImage.material = AddAlphaMaterial; 
            }
            else
            {
                fadeImage.material = null;
            }
            
		    fadeImage.color = inCol;
        }

        public void SetFaceAnimationActive(bool active)
        {
            fadeAnimationImage.gameObject.SetActive(active);
        }

        public void SetFadeAnimationMaterial(Sprite sp, ScenarioFadeMaterial fadeMat)
        {
            fadeAnimationImage.sprite = sp;
            fadeAnimationImage.material =  fadeMat.Material;
        }
    }
}
