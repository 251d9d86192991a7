/*
 * Slide fade sides: right is zero, left is one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSlideFadeType
    {
        right,
        left
    }
}
