/*
 * Cut-in sides: left is zero, right is one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioCutinPositionType
    {
        left,
        right
    }
}
