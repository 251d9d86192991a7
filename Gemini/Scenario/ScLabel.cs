/*
 * Marks a named position in the script and exposes labelName through LabelName. The command itself
 * has no effect and advances one phase on each Update.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Label Setting",
        SimpleDescription = "GotoやChoiceなどで指定したLabelの遷移先")]
    public class ScLabel : ScenarioCommand
    {
        [SerializeField, Tooltip("gotoや選択肢などlabel指定の移動先")]
        string labelName;

        public string LabelName { get { return labelName; } }

        public ScLabel() { }

        public ScLabel(string label)
        {
            labelName = label;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // Flagged skippable here. Initialize clears the flag again when this command is about
            // to become current.
            skippable = true;
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            ToNextState();
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            ToNextState();
        }

        /// <summary>
        /// Overridden empty, so nothing extra happens when the command leaves.
        /// </summary>
        public override void OnDead(ScenarioMainModel model) { }
    }
}
