/*
 * Jumps to a named label. OnStart asks the command loader to reload at labelName, then moves to
 * Running. The empty OnExecute waits there until the reload callback advances the state, and the
 * default OnFinish then moves it to Next.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Goto Label Setting",
        SimpleDescription = "指定したラベルに移動する")]
    public class ScGotoLabel : ScenarioCommand
    {
        [SerializeField, Tooltip("指定ラベルに移動する")]
        string labelName;

        public ScGotoLabel() { }

        public ScGotoLabel(string inLabelName)
        {
            labelName = inLabelName;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            commandLoader.Reload(this, labelName, command =>
            {
                // A null result leaves nextCommand as it was.
                if(command != null)
                {
                    nextCommand = command;
                }
                ToNextState();
            });

            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta) { }
    }
}
