/*
 * Shows or hides the battle map result during a tutorial scenario and makes it visible again on
 * Dispose; with no BattleMapModel found, neither step changes anything.
 */
using Gemini.Tutorial;
using System;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System BattleMapリザルト表示制御
	/// </summary>
	public class ScSysBattleMapShowResult : ScenarioCommand , IDisposable
	{
		/// <summary>
		/// リザルト表示の設定 on/off
		/// </summary>
		[SerializeField]
		string showType;

		Action onReset;

		public ScSysBattleMapShowResult()
		{

		}

		public ScSysBattleMapShowResult(string showType)
		{
			this.showType = showType;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			var battleMapModel = model.SceneModel.FindModel<BattleMapModel>();
			// Only the exact string "on" shows the result; any other value, null included, hides
			// it.
			if (battleMapModel != null)
			{
				// 設定
				battleMapModel.IsVisibleResult = showType == "on";

				onReset = () =>
				{
					if (battleMapModel != null)
					{
						// 表示
						battleMapModel.IsVisibleResult = true;
					}
				};
			}

			//次へ
			ToNextState();
		}

		public void Dispose()
		{
			// onReset is kept after it runs, so each further Dispose sets IsVisibleResult to true
			// again.
			onReset?.Invoke();
		}
	}
}
