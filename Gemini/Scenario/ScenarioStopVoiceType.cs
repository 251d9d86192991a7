namespace Gemini.Scenario
{
    /// <summary>
    /// 音声停止制御モード
    /// </summary>
    public enum ScenarioStopVoiceType
    {
        /// <summary>
        /// 全ての音声を停止
        /// </summary>
        AllStopVoice,
        /// <summary>
        /// 指定したユニットIDの音声を停止
        /// </summary>
        UseUnitId,
        /// <summary>
        /// 指定した部隊番号の音声を停止
        /// </summary>
        UseSlotNumber            
    }
}
