/*
 * Waits for a unit episode to finish during the tutorial. It registers a callback on
 * ScenarioPlayerManager that advances the state and then unregisters itself, and it also advances
 * once right away.
 */
using Gemini.Resource;
using GeServerAgent;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生： System ユニットエピソード再生終了待ち
	/// </summary>
	public class ScSysWaitUnitEpisode : ScenarioCommand
	{

		protected override bool NonTutorialSkipCommand => true;

		public override void OnStart(ScenarioMainModel model)
		{
			ScenarioPlayerManager.Instance.EndUnitEpisodeScenarioForTutorial = () =>
			{
				ToNextState();
				ScenarioPlayerManager.Instance.EndUnitEpisodeScenarioForTutorial = null;
			};
			
			ToNextState();
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
		}
	}
}
