/*
 * Resets the conversation display by hiding every cut-in panel and clearing the message window
 * text. OnStart, OnExecute and OnFinish each call ToNextState. OnDead does nothing.
 */
using Gemini.ScenarioEditor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    [Serializable]
    [ScenarioCommand(Category = "", DisplayName = "Window Reset", SimpleDescription = "会話ウィンドのリセット")]
    public class ScWindowReset : ScenarioCommand
    {
        public ScWindowReset() { }

        public override void InitializeConstructor()
        {
        }

        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            commandLoader = command;
            return this as CommandType;
        }

        public async override void OnStart(ScenarioMainModel model)
        {
            model.ScenarioMainCutinPanel.HideAllCutinPanel();
            model.ScenarioMainMessageWindowPanel.ClearText();
            ToNextState();
        }

        /// <summary>
        /// Runs tryAct and skips it if null. Any exception it throws is swallowed, and catchAct
        /// runs instead if it is non-null. An exception thrown by catchAct itself propagates.
        /// </summary>
        private void SetTryCatch(Action tryAct, Action catchAct)
        {
            try
            {
                if (tryAct != null)
                {
                    tryAct();
                }
            }
            catch (Exception)
            {
                if (catchAct != null)
                {
                    catchAct();
                }
            }
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            ToNextState();
        }

        /// <summary>
        /// Advancing here as well keeps the command from stalling at the finish stage.
        /// </summary>
        public override void OnFinish(ScenarioMainModel model)
        {
            ToNextState();
        }

        public override void OnDead(ScenarioMainModel model)
        {

        }
    }
}
