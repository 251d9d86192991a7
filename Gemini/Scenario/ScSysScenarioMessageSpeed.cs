/*
 * Reads a percentage string and uses it to set both the scenario message speed and the message
 * window's wait time.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生 System シナリオ文章表示速度切り替え
	/// </summary>
	public class ScSysScenarioMessageSpeed : ScenarioCommand
	{
		/// <summary>
		/// 文章速度の設定 (100～0%)
		/// </summary>
		[SerializeField]
		string messageSpeed;

		public ScSysScenarioMessageSpeed()
		{

		}

		public ScSysScenarioMessageSpeed(string messageSpeed)
		{
			this.messageSpeed = messageSpeed;
		}

		public override void OnStart(ScenarioMainModel model)
		{
			float speed = 0;
			// Unparsable input keeps full speed 1.0. Otherwise "50" gives speed 0.5 and wait 0.5,
			// and "150" clamps to 1 with wait 0. Parsing follows the current culture's number
			// format.
			if (!float.TryParse(messageSpeed, out speed))
			{
				speed = 1.0f;
			}
			else
			{
				// 0から1に正規化
				speed = speed / 100.0f;
			}

			speed = Mathf.Clamp(speed, 0, 1.0f);

			// wait値は逆転に修正する
			var waitTime = 1 - speed;

			// 速度の適応
			model.MessageSpeed = speed;
			model.ScenarioMainMessageWindowPanel.SetWaitTime(waitTime);

			ToNextState();
		}
	}
}
