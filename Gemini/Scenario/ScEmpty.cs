/*
 * Closes the scenario display. On start it hides the button and log panels, calls SetScenarioText
 * on the message window, then advances at once.
 */
using Gemini.ScenarioEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	[ScenarioCommand(Category = "Other", DisplayName = "Empty Command", SimpleDescription = "シナリオ終了確認", HideInSelectionWindow = true)]
	public class ScEmpty : ScenarioCommand
	{
		public ScEmpty()
		{
		}

		public override void OnStart(ScenarioMainModel model)
		{
			model.ScenarioMainButtonPanel.gameObject.SetActive(value: false);
			model.ScenarioMainLogPanel.gameObject.SetActive(value: false);
			model.ScenarioMainMessageWindowPanel.SetScenarioText();
			ToNextState();
		}
	}
}
