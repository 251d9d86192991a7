/*
 * Holds the scenario's main background image and a dark mask over it, and drives the image's
 * colour through a CrossFadeMaterial wrapper built around the image's material. OnDeploy gives the
 * image its own material copy before creating the wrapper, so colour changes stay on this image
 * instead of the shared asset. OnReset reuses that wrapper, or builds one from the image's current
 * material if deploy has not run. Both paths paint the image opaque black, and OnReset also
 * re-centres it.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioMainBackgroundPanel : DeployableComponentBase
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image backgroundMask;

        /// <summary>
        /// Created lazily by OnDeploy or OnReset. The CrossFadeMaterial getter uses it without a
        /// null check, so one of those must run before the property is read.
        /// </summary>
        private CrossFadeMaterial _crossFadeMaterial;
        private RectTransform _rectTransform;

        public Image BackgroundImage => backgroundImage;

        public CrossFadeMaterial CrossFadeMaterial
        {
            get
            {
                // Every read switches background fade mode off before returning the wrapper, so
                // callers always receive it in that mode.
                _crossFadeMaterial.BGFadeMode = false;
                return _crossFadeMaterial;
            }
        }


        /// <summary>
        /// 初期化
        /// </summary>
        public void OnReset()
        {
            Color col = Color.black;
            col.a = 1f;
            if (_crossFadeMaterial == null)
            {
                _crossFadeMaterial = new CrossFadeMaterial(BackgroundImage.material);
            }

            BackgroundImage.rectTransform.pivot = ScenarioBackgroundPivotType.Center.GetPivot();
            BackgroundImage.rectTransform.anchoredPosition = Vector2.zero;
            _crossFadeMaterial.SetColor(col);
        }

        /// <summary>
        /// シナリオの配置情報
        /// </summary>
        /// <param name="pivotType"></param>
        public void SetBackgroundPanelPivot(ScenarioBackgroundPivotType pivotType)
        {
            if (_rectTransform == null)
            {
                // The cast yields null when this object has no RectTransform; the pivot is then
                // left alone, and the lookup is retried on the next call.
                _rectTransform = transform as RectTransform;
            }

            if (_rectTransform != null)
            {
                _rectTransform.pivot = pivotType.GetPivot();
            }
        }

        /// <summary>
        /// 背景パネルを黒くするアルファ設定
        /// </summary>
        /// <param name="alpha"></param>
        public void SetBackgroundMaskAlpha(float alpha)
        {
            var color = backgroundMask.color;
            color.a = alpha;
            backgroundMask.color = color;
        }

        /// <summary>
        /// 子要素を作る
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Color col = Color.black;
            col.a = 1f;
            // Instantiate clones the material, so this panel's colour and fade edits change only
            // this image and not the shared material asset.
            Material mat = Instantiate( BackgroundImage.material );
            BackgroundImage.material = mat;

            if (_crossFadeMaterial == null)
            {
                _crossFadeMaterial = new CrossFadeMaterial(BackgroundImage.material);
            }

            _crossFadeMaterial.SetColor(col);

            return Task.CompletedTask;
        }

        /// <summary>
        /// 子要素が消える
        /// </summary>
        public override void OnUndeploy()
        {
        }
    }
}
