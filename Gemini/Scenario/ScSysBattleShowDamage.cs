/*
 * Shows or hides battle damage numbers during a tutorial scenario through the battle model's
 * tutorial settings. The numbers are turned back on at Dispose, but only when a BattleModel was
 * found.
 */
using Gemini.Tutorial;
using System;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System Battle　UI制御
	/// </summary>
	public class ScSysBattleShowDamage : ScenarioCommand , IDisposable
	{
		/// <summary>
		/// ダメージ数値表示の設定 visible
		/// </summary>
		[SerializeField]
		string showType;

		Action onReset;

		public ScSysBattleShowDamage()
		{

		}

		public ScSysBattleShowDamage(string showType)
		{
			this.showType = showType;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			var battleModel = model.SceneModel.FindModel<BattleModel>();
			// The value must be exactly "visible" to show the numbers; anything else, null
			// included, hides them.
			if (battleModel != null)
			{
				// 設定
				battleModel.Tutorial.IsVisibleDmgNum = showType == "visible";

				onReset = () =>
				{
					if (battleModel != null)
					{
						battleModel.Tutorial.IsVisibleDmgNum = true;
					}
				};
			}

			//次へ
			ToNextState();
		}

		public void Dispose()
		{
			onReset?.Invoke();
			onReset = null;
		}
	}
}
