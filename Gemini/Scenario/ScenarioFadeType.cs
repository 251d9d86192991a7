/*
 * Fade directions: fadeIn is zero, fadeOut is one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioFadeType
    {
        fadeIn,
        fadeOut
    }
}
