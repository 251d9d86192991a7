/*
 * Waits on the office page for the common dialog whose title equals
 * DearEventPresentBinderConfig.GemReceiveAndEpisodeOpenTitle. When it arrives, the handler dims
 * the screen, blocks the dialog's buttons and points a focus arrow at its close button. The dialog
 * subscription is shared by OnStartState and Dispose. It is disposed after the first matching
 * dialog or by Dispose, which also runs the cleanup the handler stored.
 */
using System;
using Gemini;
using Gemini.Config;
using Gemini.Office;
using Gemini.ScenarioEditor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	/// <summary>
	/// 執務室の親愛度エピソード解放ダイアログをフォーカスする設定
	/// </summary>
	[ScenarioCommand(
		Category = ScenarioCommandCategoryType.System,
		DisplayName = "Focus Office DearEventNotice Setting",
		SimpleDescription = "執務室の親愛度エピソード解放ダイアログをフォーカスする設定"
	)]
	public class ScFocusOfficeDearEventNotice : ScFocusObjectBase, IDisposable
	{
		private FocusArrowAnimation _focusArrowAnim;
		private Action _onDispose;

		private Gemini.Tutorial.CommonDialogInfo _commonDialogInfo;
		private IDisposable _dialogStream;

		protected override void OnStartState(ScenarioMainModel model)
		{
			// 執務室以外はスキップ
			var pageModel = FindModel<OfficePageModel>();
			// Without an office page model the command advances at once, so no subscription or
			// arrow is created.
			if (pageModel == null)
			{
				ToNextState();
				return;
			}

			if (_focusArrowAnim == null) _focusArrowAnim = new FocusArrowAnimation(model);

			// CommonDialogが送られる際にダイアログを見つけてフォーカス矢印を表示する
			_dialogStream = model.SceneModel.View.Tutorial.CommonDialogLayer.OnSendCommonDialog
											.Where(dialog => dialog != null && dialog.Title.text == DearEventPresentBinderConfig.GemReceiveAndEpisodeOpenTitle)
											.Subscribe( dialog =>
											{
												SetMaskAlpha(0.6f);
												// Cleanup is stored only once a matching dialog
												// arrives, so Dispose releases the arrow only in
												// that case.
												_onDispose = () =>
												{
													_focusArrowAnim?.Dispose();
													_focusArrowAnim = null;
												};

												// ボタンタップできないようにする
												dialog.OkButton.targetGraphic.raycastTarget = false;
												dialog.CancelButton.targetGraphic.raycastTarget = false;
												dialog.CloseButton.targetGraphic.raycastTarget = false;
												dialog.DimmerButton.targetGraphic.raycastTarget = false;

												// ダイアログのCloseボタンをフォーカスする
												var dialogCloseButton = dialog.CloseButton;
												dialogCloseButton.targetGraphic.raycastTarget = false;

												// Passing SetMaskAlpha(0f) as the callback lets the
												// arrow clear the 0.6 dimming set above.
												_focusArrowAnim
														.SetFocusTargetType(_arrowRotation)
														.SetCurrentPos(new Vector2(50f, 50f))
														.MakeFocusArrow(dialog.transform, dialogCloseButton, () => SetMaskAlpha(0f), true, true, true);

												_commonDialogInfo = null;
												// Disposing the subscription inside its own handler
												// limits the focus to the first matching dialog.
												_dialogStream?.Dispose();
												_dialogStream = null;
											});

			// The mask starts clear and darkens only when the matching dialog is sent.
			SetMaskAlpha(0f);
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			// The subscription made in OnStartState is not tied to this state, so it keeps waiting
			// after advancing until the dialog appears or Dispose runs.
			ToNextState();
		}

		public void Dispose()
		{
			_dialogStream?.Dispose();
			_dialogStream = null;

			_onDispose?.Invoke();
			_onDispose = null;
		}
	}
}
