/*
 * Waits in the fishing tutorial by registering a callback on the shared tutorial parameters and
 * advancing once immediately; OnExecute does nothing, so the next step comes from that callback.
 */
using Gemini.ScenarioEditor;
using Gemini.Tutorial;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生： 釣り終わって待機アニメーションになるまで待機させるコマンド
	/// </summary>
	[ScenarioCommand(Category = "System", DisplayName = "End Wait FishingAnimation Setting", SimpleDescription = "魚釣りで釣り終わった後、待機アニメーションになるまでこのコマンドで待機させる")]
	public class ScWaitUntilWaitAnimationEnd : ScenarioCommand
	{
		protected override bool NonTutorialSkipCommand => true;

		public override void OnStart(ScenarioMainModel model)
		{
			//魚釣りシーンの待機アニメーションに遷移完了時のcallback
			TutorialInfo.Instance.Param.CallBack = () =>
			{
				//次へ
				ToNextState();
				//登録を解除する
				TutorialInfo.Instance.Param.CallBack = null;
			};

			// Unlike ScMoveToFishingScene, this callback advances first and clears the shared slot
			// afterwards.
			ToNextState();
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			//なにもしない
		}
	}
}
