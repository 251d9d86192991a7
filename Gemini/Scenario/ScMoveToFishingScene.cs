/*
 * Moves the tutorial to the fishing scene. It registers a one-shot callback on the shared tutorial
 * parameters, starts the scene load through a resource loader, and advances right away without
 * waiting for the load.
 */
using Gemini.Resource;
using Gemini.ScenarioEditor;
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生： 魚釣り画面に直接移動してください
	/// </summary>
	[ScenarioCommand(Category = "System", DisplayName = "Move To FishingScene Setting", SimpleDescription = "魚釣り画面に直接移動する機能")]
	public class ScMoveToFishingScene : ScenarioCommand
	{
		protected override bool NonTutorialSkipCommand => true;

		public override void OnStart(ScenarioMainModel model)
		{
			//魚釣りシーンに遷移完了時のcallback
			TutorialInfo.Instance.Param.CallBack = () =>
			{
				//登録を解除する
				TutorialInfo.Instance.Param.CallBack = null;
				//次へ
				ToNextState();
			};

			// The callback above clears the shared slot before it advances, so that slot no longer
			// triggers this command afterwards.
			var loader = new ScenarioResourceLoader(model.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
			loader.Load(async () =>
			{
				//魚釣りシーンに遷移する
				await model.SceneModel.Loader.LoadAsync(model.SceneModel, DestinationPageType.Tutorial_Fishing);
			}, () =>
			{
			});

			//次へ
			ToNextState();
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			//なにもしない
		}
	}
}
