/*
 * Scenario debug command that holds an age mode string and, when started, advances straight to the
 * next state.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// 対象年齢モードを切り替えるコマンド(UnityEditor上でのみ機能する)
    /// </summary>
    [ScenarioCommand(Category = "Debug", DisplayName = "Age Mode Setting", SimpleDescription = "対象年齢切り替え設定(UnityEditor上のみ機能する)")]
    public class ScSetAge : ScenarioCommand
    {
        /// <summary>切り替えた時の年齢モード</summary>
        [SerializeField, ListAsEnum(typeof(ScenarioAgeType)), Tooltip("allかr18か切り替えるデバッグコマンド")]
        private string ageMode;

        public ScSetAge() { }
        public ScSetAge(string inAgeMode = "all")
        {
            // An empty argument falls back to "all", so a blank value and the default parameter
            // give the same mode.
            ageMode = (inAgeMode == "") ? "all" : inAgeMode;
        }

        /// <summary>
        /// 最初に呼ばれる処理
        /// </summary>
        public override void OnStart(ScenarioMainModel model)
        {
            ToNextState();
        }
    }
}
