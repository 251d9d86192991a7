/*
 * Three battle model states: Show, Action and Wait, valued zero to two.
 */
namespace Gemini.Scenario
{
    public enum BattleModelLogicState
    {
        Show,
        Action,
        Wait,
    }
}
