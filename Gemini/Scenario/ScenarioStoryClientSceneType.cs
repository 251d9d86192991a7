/*
 * Client scenes a story command can name; only battle exists.
 */
namespace Gemini.Scenario
{
    public enum ScenarioStoryClientSceneType
    {
        battle
    }
}
