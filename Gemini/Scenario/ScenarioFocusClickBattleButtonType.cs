/*
 * Battle buttons a focus click can target; medals is the only member.
 */
namespace Gemini.Scenario
{
    public enum ScenarioFocusClickBattleButtonType
    {
        /// <summary>
        /// メダル
        /// </summary>
        medals
    }
}
