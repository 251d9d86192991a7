/*
 * Flags a scene change. On start it records the target scene, resets progress, clears the next
 * command and advances, so no further command follows.
 */
using Gemini.ScenarioEditor;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	public class ScChangeScene : ScenarioCommand
	{
		[SerializeField]
		[Tooltip("移動先シーン名")]
		private string sceneName;

		public ScChangeScene(string inSceneName)
		{
			sceneName = inSceneName;
		}

		public ScChangeScene()
		{
		}

		public override void OnStart(ScenarioMainModel model)
		{
			model.SetSceneFlag(sceneName);
			model.InitProgress();
			nextCommand = null;
			ToNextState();
		}
	}
}
