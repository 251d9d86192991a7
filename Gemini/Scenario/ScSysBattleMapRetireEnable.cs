/*
 * Sets whether retreat is allowed on the battle map during a tutorial scenario, and sets it back
 * to allowed on Dispose. The reset action is stored only when a BattleMapModel is found, so
 * otherwise Dispose changes nothing.
 */
using Gemini.Tutorial;
using System;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System BattleMap撤退可否許可設定
	/// </summary>
	public class ScSysBattleMapRetireEnable : ScenarioCommand, IDisposable
	{
		/// <summary>
		/// 撤退許可の設定 on/off
		/// </summary>
		[SerializeField]
		string permission;

		Action onReset;

		public ScSysBattleMapRetireEnable()
		{

		}

		public ScSysBattleMapRetireEnable(string permission)
		{
			this.permission = permission;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			var battleMapModel = model.SceneModel.FindModel<BattleMapModel>();
			// Only the exact, case-sensitive "on" allows retreat; "off", "On", empty or null all
			// forbid it.
			if (battleMapModel != null)
			{
				// 設定
				battleMapModel.IsPermissionRetire = permission == "on";

				onReset = () =>
				{
					if (battleMapModel != null)
					{
						// 全て許可
						battleMapModel.IsPermissionRetire = true;
					}
				};
			}

			//次へ
			ToNextState();
		}

		public void Dispose()
		{
			// The reset is cleared after it runs, so a second Dispose does not set the flag again.
			onReset?.Invoke();
			onReset = null;
		}
	}
}
