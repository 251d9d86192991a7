/*
 * Registers a callback with the command loader that advances this command. It also advances
 * immediately, so the step moves forward once now and again whenever the loader invokes the
 * callback.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Tutorial", DisplayName = "Battle Waiting Next Turn Setting", SimpleDescription = "次のターン開始まで待機する")]
    public class ScWaitingNextTurnForBattle : ScenarioCommand
    {
        public ScWaitingNextTurnForBattle() { }

        public override void OnStart(ScenarioMainModel model)
        {
            commandLoader.SetWaitingNextTurnForBattle(() => { ToNextState(); return; });
            ToNextState();
        }
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
        }
    }
}
