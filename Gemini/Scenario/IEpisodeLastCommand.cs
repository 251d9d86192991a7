/*
 * Supplies a ScenarioCommand through a single GetCommand method.
 */
namespace Gemini.Scenario
{
    public interface IEpisodeLastCommand
    {
        ScenarioCommand GetCommand();
    }
}
