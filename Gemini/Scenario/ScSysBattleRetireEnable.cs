/*
 * Sets whether the player may retreat from a battle during a tutorial scenario through the battle
 * model's tutorial settings. Permission is restored on Dispose, but only when a BattleModel was
 * found in OnStart.
 */
using Gemini.Tutorial;
using System;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System Battle撤退可否許可設定
	/// </summary>
	public class ScSysBattleRetireEnable : ScenarioCommand , IDisposable
	{
		/// <summary>
		/// 撤退許可の設定 on/off
		/// </summary>
		[SerializeField]
		string permission;

		Action onReset;

		public ScSysBattleRetireEnable()
		{

		}

		public ScSysBattleRetireEnable(string permission)
		{
			this.permission = permission;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			var battleModel = model.SceneModel.FindModel<BattleModel>();
			// Only the exact string "on" permits retreat; any other value, null included, forbids
			// it.
			if (battleModel != null)
			{
				// 設定
				battleModel.Tutorial.IsPermissionRetire = permission == "on";

				onReset = () =>
				{
					if (battleModel != null)
					{
						battleModel.Tutorial.IsPermissionRetire = true;
					}
				};
			}

			//次へ
			ToNextState();
		}

		public void Dispose()
		{
			// Cleared after running, so the reset applies at most once.
			onReset?.Invoke();
			onReset = null;
		}
	}
}
