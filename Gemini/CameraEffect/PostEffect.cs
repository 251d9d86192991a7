/*
 * Applies a mono/sepia filter to a camera's rendered image in Unity. The serialized material is
 * cloned once through MonoSepiaMat. That one clone is used by the blit in OnRenderImage, by the
 * MonoSepiaMaterial wrapper behind the alpha, mono, strength and color accessors, and by the
 * FilterMaterial wrapper that SetFilter drives. Both wrappers are created lazily:
 * MonoSepiaMaterial in Start or on the first rendered frame, and FilterMaterial on the first
 * SetFilter call.
 */
using UnityEngine;
using Gemini.Scenario;

namespace Gemini.CameraEffect
{
    public class PostEffect : MonoBehaviour
    {
        [SerializeField]
        private Material monoSepiaMat;

        /// <summary>
        /// Runtime clone of monoSepiaMat, so property changes do not alter the shared material
        /// asset.
        /// </summary>
        private Material _monoSepiaMat;

        private FilterMaterial _filterEff = null;

        private ScenarioFilterEffectType _scenarioFilterMode;
        public string FilterName { get; set; }
        private MonoSepiaMaterial _monoSepia = null;
        /// <summary>
        /// Last value passed to SetFilter; it keeps its default until SetFilter is first called.
        /// </summary>
        public ScenarioFilterEffectType ScenarioFilterMode
        {
            get { return _scenarioFilterMode; }
        }

        /// <summary>
        /// モノクロフィルター処理のステートをセットする
        /// </summary>
        /// <param name="filterType">フィルターステートの種類</param>
        public void SetFilter(ScenarioFilterEffectType filterType)
        {
            _scenarioFilterMode = filterType;

            if (_filterEff == null)
            {
                // Built from the same cached material that is used for rendering, so filter
                // changes show in the next blit.
                _filterEff = new FilterMaterial(MonoSepiaMat);
            }

            // The filter is chosen by the enum member's name, not by its numeric value.
            _filterEff.SetFilter(_scenarioFilterMode.ToString());
            _filterEff.UpdateMaterial();
        }

        public Material MonoSepiaMat
        {
            get
            {
                if (_monoSepiaMat == null)
                {
                    // Instantiate copies the assigned material once; every later read returns the
                    // cached copy.
                    _monoSepiaMat = Instantiate(monoSepiaMat);
                    // This starting value is written only when the copy is created, not on each
                    // read.
                    _monoSepiaMat.SetFloat("_FilterValue", 1);
                }
                return _monoSepiaMat;
            }
        }

        private void Initialize()
        {
            // The null check lets both Start and every OnRenderImage call this without creating a
            // second wrapper.
            if (_monoSepia == null)
            {
                _monoSepia = new MonoSepiaMaterial(MonoSepiaMat);
            }
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Covers frames that are rendered before Start has run.
            Initialize();

            // A null destination means output to the screen, so a target is bound only for a real
            // texture, pairing its color buffer with the source's depth buffer.
            if (destination != null)
            {
                Graphics.SetRenderTarget(destination.colorBuffer, source.depthBuffer);
            }
            Graphics.Blit(source, destination, MonoSepiaMat);
        }

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// アルファ値：透明度を変更する
        /// </summary>
        /// <param name="alpha"></param>
        public void SetAlpha(float alpha)
        {
            // These accessors need Initialize to have run, through Start or a rendered frame,
            // because _monoSepia is null before that.
            _monoSepia.SetAlpha(alpha);
        }


        /// <summary>
        /// アルファ値：透明度を返す
        /// </summary>
        /// <returns></returns>
        public float GetAlpha()
        {
            return _monoSepia.GetAlpha();
        }

        /// <summary>
        /// モノクロの濃さ（カラー置き換えの濃さ）を変更する
        /// </summary>
        /// <param name="value"></param>
        public void SetMonoValue(float value)
        {
            _monoSepia.SetMonoValue(value);
        }

        /// <summary>
        /// モノクロの濃さ（カラー置き換えの濃さ）を返す
        /// </summary>
        /// <returns></returns>
        public float GetMonoValue()
        {
            return _monoSepia.GetMonoValue();
        }

        /// <summary>
        /// セピア処理の変更割合を変更する
        /// </summary>
        /// <param name="value"></param>
        public void SetStrengthValue(float value)
        {
            _monoSepia.SetStrengthValue(value);
        }

        /// <summary>
        /// セピア処理の変更割合を初期化する
        /// </summary>
        public void InitializeStrength()
        {
            _monoSepia.InitializeStrength();
        }

        /// <summary>
        /// セピア処理の変更割合を返す
        /// </summary>
        /// <returns></returns>
        public float GetStrengthValue()
        {
            return _monoSepia.GetStrengthValue();
        }

        /// <summary>
        /// カラーの変更を行う
        /// </summary>
        /// <param name="col"></param>
        public void SetColor(Color col)
        {
            _monoSepia.SetColor(col);
        }

        /// <summary>
        /// セピアのカラーを返す
        /// </summary>
        /// <returns></returns>
        public Color GetColor()
        {
            return _monoSepia.GetColor();
        }
    }
}
