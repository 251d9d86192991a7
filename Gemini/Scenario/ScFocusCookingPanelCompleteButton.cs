using System;
using Gemini.ScenarioEditor;
using Gemini.Tutorial;

namespace Gemini.Scenario
{
	/// <summary>
	/// 料理画面の完成ボタンをフォーカスする設定(チュートリアルのみ)
	/// </summary>
	[ScenarioCommand(Category = ScenarioCommandCategoryType.System, DisplayName = "Focus CookingPanel CompleteButton Setting", SimpleDescription = "料理画面の完成ボタンをフォーカスする設定(チュートリアルのみ)")]
	public class ScFocusCookingPanelCompleteButton : ScFocusObjectBase, IDisposable
	{
		private FocusArrowAnimation _focusArrowAnim;

		/// <summary>
		/// Points the arrow at the cooking panel's complete button; it stays until the button is
		/// pressed or ScCancelCookingPanelCompleteButton disposes it.
		/// </summary>
		protected override void OnStartState(ScenarioMainModel model)
		{
			var creationPage = FindModel<CreationPageModel>();
			if (creationPage == null) return;

			if (_focusArrowAnim == null) _focusArrowAnim = new FocusArrowAnimation(model);

			creationPage.Tutorial.CreationsPanel.InvokeCreationsPanelCompleteButtonInfo(new CreationsPanelCompleteButtonInfo
			{
				SendCompleteButton = button => _focusArrowAnim
						.SetFocusTargetType(_arrowRotation)
						.MakeFocusArrow(button.transform, button, null, true, true, true),
			});
		}

		public void Dispose()
		{
			_focusArrowAnim?.Dispose();
			_focusArrowAnim = null;
		}
	}
}
