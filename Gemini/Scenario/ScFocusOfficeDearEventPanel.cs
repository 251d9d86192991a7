/*
 * On the office page, dims the screen and asks the tutorial episode binder for the panel at list
 * number 0. When the binder sends that panel back, its episode button is made unclickable and a
 * focus arrow is pointed at it. Dispose releases the arrow and restores the button through the
 * stored callback.
 */
using System;
using Gemini;
using Gemini.Config;
using Gemini.Office;
using Gemini.ScenarioEditor;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	/// <summary>
	/// 執務室の絆イベントパネルをフォーカスする設定
	/// </summary>
	[ScenarioCommand(
		Category = ScenarioCommandCategoryType.System,
		DisplayName = "Focus Office DearEventPanel Setting",
		SimpleDescription = "執務室の絆イベントパネルをフォーカスする設定"
	)]
	public class ScFocusOfficeDearEventPanel : ScFocusObjectBase, IDisposable
	{
		private FocusArrowAnimation _focusArrowAnim;
		private Action _onDispose;

		protected override void OnStartState(ScenarioMainModel model)
		{
			// 執務室以外は何もしない
			var pageModel = FindModel<OfficePageModel>();
			// Returns before dimming or creating the arrow when no office page model exists.
			if (pageModel == null) return;

			if (_focusArrowAnim == null) _focusArrowAnim = new FocusArrowAnimation(model);

			SetMaskAlpha(0.6f);

			var selectInfo = new Gemini.Tutorial.DearEventEpisodePanelSelectInfo
			{
					ListNumber = 0,
					SendEpisodePanel = (panel) =>
					{
						var btn = panel.EpisodeButton;
						btn.targetGraphic.raycastTarget = false;

						// ボタンタップ入力をできるようにする
						_onDispose = () =>
						{
							// Undoes the raycast block set above, so the button accepts taps again
							// once Dispose runs.
							btn.targetGraphic.raycastTarget = true;
						};

						_focusArrowAnim
								.SetFocusTargetType(_arrowRotation)
								.MakeFocusArrow(btn.transform, btn, () => SetMaskAlpha(0f), true, true, true);
					}
			};
			pageModel.Tutorial.EpisodeBinder.InvokeEpisodePanel(selectInfo);
		}

		public void Dispose()
		{
			_focusArrowAnim?.Dispose();
			_focusArrowAnim = null;

			_onDispose?.Invoke();
			_onDispose = null;
		}
	}
}
