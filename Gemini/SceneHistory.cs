/*
 * Records one back-navigation entry: the scene flag it returns to and an optional replaceable task
 * run in place of reloading that scene.
 */
using System;
using System.Threading.Tasks;

namespace Gemini
{
	public partial class SceneLoaderModel
	{
		private class SceneHistory
		{
			private Func<Task> backAction;

			public SceneFlag BackSceneFlag { get; }

			public Func<Task> BackAction => backAction;

			public SceneHistory(SceneFlag sceneFlag, Func<Task> action)
			{
				BackSceneFlag = sceneFlag;
				backAction = action;
			}

			public void SetBackAction(Func<Task> action)
			{
				backAction = action;
			}
		}

	}
}
