/*
 * Filter effects: none at zero, then monochrome and sepia.
 */
namespace Gemini.Scenario
{
    public enum ScenarioFilterEffectType
    {
        none,
        monochrome,
        sepia
    }
}
