/*
 * Battle map system commands: retire zero, result one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSystemBattleMapCommandType
    {
        // 戦闘中断
        retire,
        // 結果の処理
        result
    }
}
