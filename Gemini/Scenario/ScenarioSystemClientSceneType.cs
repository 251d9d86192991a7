/*
 * System command scenes: battleMap zero, battle one, scenario two.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSystemClientSceneType
    {
        battleMap,
        battle,
        scenario
    }
}
