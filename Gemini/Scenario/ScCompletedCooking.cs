/*
 * Finishes the cooking tutorial step at once when the current scene has a CreationPageModel. It
 * sends the tutorial creations panel a timer display set to fully complete, then a completed
 * notice; without that model it only advances the state. NonTutorialSkipCommand is overridden to
 * true.
 */
using System;
using Gemini.ScenarioEditor;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ再生： 料理画面、即時完了コマンド(チュートリアルのみ)
	/// </summary>
	[ScenarioCommand(Category = "System", DisplayName = "CompletedCooking Setting", SimpleDescription = "料理画面、即時完了コマンド(チュートリアルのみ)")]
	public class ScCompletedCooking : ScenarioCommand, IDisposable
	{
		IDisposable _dialogStream;

		protected override bool NonTutorialSkipCommand => true;

		public override void OnStart(ScenarioMainModel model)
		{
			CreationPageModel creationPageModel = model.SceneModel.FindModel<CreationPageModel>();
			// With no creation page found, only the state advances; the final ToNextState below
			// runs in either branch.
			if (creationPageModel != null)
			{
				//完成処理コール
				OnCompleteRecipe(model, creationPageModel);
			}
			else
			{
				//次へ
				ToNextState();
			}

			//次へ
			ToNextState();
		}

		/// <summary>
		/// 完成処理
		/// </summary>
		/// <param name="model"></param>
		/// <param name="creationModel"></param>
		void OnCompleteRecipe(ScenarioMainModel model, CreationPageModel creationModel)
		{
			// The callback receives the panel's timer text and progress slider and forces the
			// finished look: zero time and a full bar at 1.0.
			creationModel.Tutorial.CreationsPanel.InvokeCreationsPanelCookingTimerInfo(new Tutorial.CreationsPanelCookingTimerInfo()
			{
				SendCookingTimerInfo = (timerText, progressSlider) => 
				{
					timerText.text = "00:00:00";
					progressSlider.value = 1.0f;
				}
			});

			creationModel.Tutorial.CreationsPanel.InvokeCreationsPanelCookingCompletedInfo(new Tutorial.CreationsPanelCookingCompletedInfo());
		}

		#region IDisposable
		public void Dispose()
		{
			_dialogStream?.Dispose();
			_dialogStream = null;
		}
		#endregion

	}
}
