/*
 * Ends an episode scenario. It clears the IsEpisodeScenario flag. While a tutorial is active at
 * step 6 or later, it also hides the scenario buttons, log and message window and allows messages
 * to proceed. OnStart and GetCommand both run this teardown. OnExecute and OnFinish simply
 * advance.
 */
using Gemini.ScenarioEditor;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	public class ScEpisodeLast : ScenarioCommand, IEpisodeLastCommand
	{
		private bool isEnd;

		public ScEpisodeLast()
		{
		}

		public override void OnStart(ScenarioMainModel model)
		{
			TutorialInfo.Instance.Param.IsEpisodeScenario = false;
			isEnd = true;
			SwitchShowScenarioButtons();
			ToNextState();
		}

		private void SwitchShowScenarioButtons()
		{
			// The extra EndScenario, InvokeSystem and SetScenarioText calls run only while the
			// message window is visible. EndScenario and InvokeSystem are then called again in
			// every case.
			if (TutorialInfo.Instance.IsTutorialActive() && TutorialInfo.Instance.GetNextTutorial().StepNumber >= 6)
			{
				commandLoader.ScenarioMainModel.ScenarioMainButtonPanel.ShowAllButtons(show: false);
				if (commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.IsVisibleMessageWindow())
				{
					commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.EndScenario();
					commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.InvokeSystem();
					commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.SetScenarioText();
				}
				commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.EndScenario();
				commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.InvokeSystem();
				commandLoader.ScenarioMainModel.ScenarioMainLogPanel.gameObject.SetActive(value: false);
				commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.ShowMessageWindow(show: false);
				commandLoader.ScenarioMainModel.ScenarioMainMessageWindowPanel.CanProceedMessage = true;
			}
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
		/// Returns this command until OnStart has set isEnd, and null afterward. The teardown runs
		/// on every call regardless.
		/// </summary>
		public ScenarioCommand GetCommand()
		{
			TutorialInfo.Instance.Param.IsEpisodeScenario = false;
			SwitchShowScenarioButtons();
			if (!isEnd)
			{
				return this;
			}
			return null;
		}
	}
}
