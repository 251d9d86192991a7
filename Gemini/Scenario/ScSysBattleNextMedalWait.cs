/*
 * Holds the scenario until the battle returns to its command state: OnStart installs a check in
 * onNext, and OnExecute runs that check on each call.
 */
using System;
using Gemini.Tutorial;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System　必殺表示終了待ち
	/// </summary>
	public class ScSysBattleNextMedalWait : ScenarioCommand
	{
		Action onNext;

		public override void OnStart(ScenarioMainModel model)
		{
			var battleModel = model.SceneModel.FindModel<BattleModel>();
			if (battleModel != null)
			{
				// 終了待ち
				onNext = () =>
				{
					if( battleModel == null )
					{
						ToNextState();
						onNext = null;
						return;
					}

					// Advances once the state is Command, then drops the check so later OnExecute
					// calls do nothing.
					if (battleModel.State == BattleLogicState.Command)
					{
						ToNextState();
						onNext = null;
					}
				};
			}
			else
			{
				// Without a BattleModel, this action advances on every OnExecute call and is never
				// cleared.
				onNext = () =>
				{
					ToNextState();
				};
			}

			ToNextState();
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			onNext?.Invoke();
		}
	}
}
