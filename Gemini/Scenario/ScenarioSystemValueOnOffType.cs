/*
 * Switch values: on is zero and off is one, so a default value means on.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSystemValueOnOffType
    {
        on,
        off
    }
}
