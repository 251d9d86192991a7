/*
 * Scenario command that turns the skip button on or off from a string flag and then advances at
 * once.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// シナリオ再生中表示ボタンの設定を行うコマンド。
    /// </summary>
    public class ScSkip : ScenarioCommand
    {
        /// <summary>ボタンの表示を行うか。</summary>
        [SerializeField, Tooltip("スキップボタン表示フラグ")]
        private string value;
        /// <summary>ボタンを表示するか。</summary>
        private bool showButton;

        public ScSkip() { }
        public ScSkip(string flag)
        {
            value = flag;
            showButton = (value == "on");
        }

        public override void InitializeConstructor()
        {
            // Derives the flag again from the serialized value so instances built with the
            // parameterless constructor get it too; only the exact, case-sensitive string "on"
            // shows the button.
            showButton = (value == "on");
        }

        /// <summary>
        /// 最初に呼ばれる処理。<br /> 
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        public override void OnStart(ScenarioMainModel model)
        {
            model.ScenarioMainButtonPanel.ShowSkipButton(showButton);

            ToNextState();
        }
    }
}
