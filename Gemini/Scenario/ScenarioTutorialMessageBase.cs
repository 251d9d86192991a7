/*
 * Base class storing the given ScenarioMainModel for subclasses to use.
 */
namespace Gemini.Scenario
{
    public class ScenarioTutorialMessageBase
    {
        protected ScenarioMainModel _model;
        public ScenarioTutorialMessageBase(ScenarioMainModel model)
        {
            _model = model;
        }
    }
}
