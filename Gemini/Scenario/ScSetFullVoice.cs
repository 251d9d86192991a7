/*
 * Scenario command that builds per-unit voice paths from the scene name and a running count, and
 * otherwise passes straight through its start, execute and finish phases. Callers reach it through
 * GetPathWithSequenceNumber, whose counts are kept in a table for the life of this command
 * instance.
 */
using Gemini.ScenarioEditor;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// Voiceの正の音声パスを設定するコマンド。
    /// </summary>
    [ScenarioCommand(Category = "Other", DisplayName = "Set FullVoice Setting", SimpleDescription = "正の音声パス取得設定")]
    public class ScSetFullVoice : ScenarioCommand, IFullVoice
    {
        /// <summary>シーン名(シナリオエディタで入力する)。</summary>
        [SerializeField, Tooltip("sceneName(10桁)")]
        private string sceneName = "";
        /// <summary>ユニットIDと現在の戦闘に於けるボイス遭遇回数の紐づけ記録。</summary>
        private Dictionary<long, int> unitVoiceCountTable = new Dictionary<long, int>();

        public ScSetFullVoice() { }

        /// <summary>
        /// コンストラクタもどき。
        /// </summary>
        public override void InitializeConstructor()
        {
        }

        /// <summary>
        /// 指定したユニットのボイスパス取得計算を行い、次の遭遇回数を加算し、値を返す。
        /// </summary>
        /// <param name="unitID">ユニットID。</param>
        /// <returns>計算したボイスパス。</returns>
        public string GetPathWithSequenceNumber(long unitID)
        {
            // ユニットIDと遭遇回数の紐づけ記録から遭遇回数を取得
            if (!unitVoiceCountTable.TryGetValue(unitID, out var count))
            {
                // A unit not yet seen starts at 1, so its first path ends in _001.
                count = 1;
            }

            // ボイスパスを計算
            var voicePath = $"{unitID}/{unitID}_{sceneName}_{count.ToString("000")}";
            // The count is bumped after the path is built, so the stored value is the number the
            // next call for this unit will use; e.g. unit 5 with scene name S yields 5/5_S_001,
            // then 5/5_S_002 on the next call.
            count++;

            // 記録を上書き
            unitVoiceCountTable[unitID] = count;

            return voicePath;
        }

        /// <summary>
        /// 最初に呼ばれる処理。
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        public override void OnStart(ScenarioMainModel model)
        {
            ToNextState();
        }

        /// <summary>
        /// シナリオの実行中に呼ばれる処理。
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        /// <param name="delta">前のフレームから経過した秒数。</param>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            ToNextState();
        }

        /// <summary>
        /// 最後に呼ばれる処理。
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        public override void OnFinish(ScenarioMainModel model)
        {
            ToNextState();
        }
    }
}
