/*
 * Expand directions: up is zero, down is one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioExpandRangeType
    {
        up,
        down
    }
}
