/*
 * Scenario command that sets the background material's colour and opacity in one step, and can
 * also remove both background textures. The opacity is given as a percentage and turned into a 0
 * to 1 value by the constructor or by InitializeConstructor. OnStart applies the colour and
 * advances at once.
 */
using SCommand = Gemini.ScenarioEditor.ScenarioCommandAttribute;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Scenario;
using Gemini.ScenarioEditor;
using Gemini.Config;

namespace Gemini.Scenario
{
    /// <summary>
    /// BG画像の透明度と色の演出
    /// </summary>
    [SCommand(Category = "Background", DisplayName = "Background Transparent Setting", SimpleDescription = "背景の透明度と色の切り替え設定")]
    public class ScBGTransparent : ScenarioCommand
    {
        [SerializeField, ListAsEnum(typeof(ScenarioColorType)), Tooltip("背景色(略：可)")]
        private string colorName = "";
        [SerializeField, Tooltip("背景透明度(略：可)")]
        private float alpha = 100;
        private float mainAlpha;
        [SerializeField, Tooltip("背景を削除するか(略：可)")]
        private bool isClear = false;

        public ScBGTransparent() { }
        public ScBGTransparent(string colorName, float alpha, string clear)
        {
            // An empty colour name falls back to white, and clearing is on only for the exact text
            // on.
            this.colorName = string.IsNullOrEmpty(colorName) ? "white" : colorName;
            this.alpha = alpha;
            // Example: 50 becomes 0.5, and the serialized default of 100 gives full opacity.
            this.mainAlpha = alpha / 100;
            this.isClear = "on" == clear;
        }

        public override void InitializeConstructor()
        {
            this.mainAlpha = this.alpha / 100;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            var col = colorName.GetColor();
            // The colour's own alpha is replaced by the converted percentage.
            col.a = mainAlpha;
            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(col, false);

            if (isClear)
            {
                // クリアが指定されている場合は、背景のテクスチャを消す
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(null);
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetBackTexture(null);
            }
            ToNextState();
        }
    }
}
