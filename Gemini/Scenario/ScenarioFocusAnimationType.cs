/*
 * Focus animation kinds: Default at zero, VerticalMove at one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioFocusAnimationType
    {
        Default,
        VerticalMove,
    }
}
