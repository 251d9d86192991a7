/*
 * Horizontal positions: center zero, left one, right two.
 */
namespace Gemini.Scenario
{
    public enum ScenarioPositionWidthType
    {
        center,
        left,
        right
    }
}
