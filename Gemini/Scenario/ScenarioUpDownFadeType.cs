/*
 * Fade directions: down is zero, up is one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioUpDownFadeType
    {
        down,
        up
    }
}
