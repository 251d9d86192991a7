/*
 * Scenario command that cancels an earlier focus on the cooking panel's complete button. It finds
 * the first ScFocusCookingPanelCompleteButton in the loader's dispose list, removes it, disposes
 * it and then advances. If there is no such entry, it only advances.
 */
using System;
using UnityEngine;
using System.Linq;

using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "System", DisplayName = "Cancel CookingPanel CompleteButton Setting", SimpleDescription = "料理画面、すぐに完成ボタンフォーカスを解除する設定")]
    public class ScCancelCookingPanelCompleteButton : ScenarioCommand
    {
        protected override bool NonTutorialSkipCommand => true;

        public ScCancelCookingPanelCompleteButton() { }

        public override void OnStart(ScenarioMainModel model)
        {
            IDisposable commandToDispose = commandLoader.DisposeList
                .Where(d => d is ScFocusCookingPanelCompleteButton)
                .FirstOrDefault();

            if (commandToDispose != null)
            {
                // The entry is removed before it is disposed, so it is not left in the shared list
                // where a later pass could dispose it a second time.
                commandLoader.DisposeList.Remove(commandToDispose);
                commandToDispose.Dispose();
                commandToDispose = null;
            }

            ToNextState();
        }
    }
}
