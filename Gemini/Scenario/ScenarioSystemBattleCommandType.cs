/*
 * Battle system commands valued in order: retire, showDamage, then nextMedal.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSystemBattleCommandType
    {
        // 戦闘中断
        retire,
        // ダメージ値の処理
        showDamage,
        // 次のメダルの処理
        nextMedal
    }
}
