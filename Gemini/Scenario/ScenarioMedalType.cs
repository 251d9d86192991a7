/*
 * Medal kinds: burst, power, technic and bless, valued zero to three.
 */
namespace Gemini.Scenario
{
    public enum ScenarioMedalType
    {
        burst,
        power,
        technic,
        bless
    }
}
