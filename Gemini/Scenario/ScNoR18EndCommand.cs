/*
 * A scenario command with no settings whose OnStart only advances to the next state; nothing here
 * stops playback by itself.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生：全年齢環境では、このコマンドでシナリオは終了する
	/// </summary>
	[ScenarioCommand(Category = "System", DisplayName = "Scenario No R18 End Setting", SimpleDescription = "全年齢環境では、このコマンドでシナリオは終了する")]
	public class ScNoR18EndCommand : ScenarioCommand
	{
		public override void OnStart(ScenarioMainModel model)
		{
			ToNextState();
		}
	}
}
