/*
 * Defines a scenario command that adds nothing to ScenarioCommand beyond an empty public
 * constructor.
 */
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.ScenarioEditor;
using Gemini.UI;

namespace Gemini.Scenario
{
    public class ScSortingCharacter : ScenarioCommand
    {
        public ScSortingCharacter()
        {

        }
    }
}
