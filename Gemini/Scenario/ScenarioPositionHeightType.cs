/*
 * Vertical positions: center zero, top one, bottom two.
 */
namespace Gemini.Scenario
{
    public enum ScenarioPositionHeightType
    {
        center,
        top,
        bottom
    }
}
