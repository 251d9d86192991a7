/*
 * Story battle animations; tutorial1 is the only member.
 */
namespace Gemini.Scenario
{
    public enum ScenarioStoryBattleAnimationType
    {
        tutorial1,
    }
}
