/*
 * Three character sorting layers, front, center and back, valued zero to two.
 */
namespace Gemini.Scenario
{
    public enum ScenarioCharacterSortingType
    {
        front,
        center,
        back
    }
}
