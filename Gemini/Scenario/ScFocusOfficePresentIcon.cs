/*
 * Scenario command that, on its state's start, dims the mask to 0.6 and asks the office page's
 * present binder for the first gift icon. It then puts the focus arrow on that icon, under the
 * focus root. A tap on the gift removes the arrow and clears the mask.
 */
using System;
using Gemini.Office;
using Gemini.ScenarioEditor;
using Gemini.Tutorial;

namespace Gemini.Scenario
{
	/// <summary>
	/// 執務室のプレゼントアイコンをフォーカスする設定
	/// </summary>
	[ScenarioCommand(Category = ScenarioCommandCategoryType.System, DisplayName = "Focus Office PresentIcon Setting", SimpleDescription = "執務室のプレゼントアイコンをフォーカスする設定")]
	public class ScFocusOfficePresentIcon : ScFocusObjectBase, IDisposable
	{
		private FocusArrowAnimation _focusArrowAnim;

		/// <summary>
		/// Points the arrow at the first gift; it stays until a tap on the gift or Dispose.
		/// </summary>
		protected override void OnStartState(ScenarioMainModel model)
		{
			var officePage = FindModel<OfficePageModel>();
			if (officePage == null) return;

			// The arrow is made once and reused; MakeFocusArrow disposes any earlier arrow before
			// showing a new one.
			if (_focusArrowAnim == null) _focusArrowAnim = new FocusArrowAnimation(model);

			SetMaskAlpha(0.6f);
			officePage.Tutorial.PresentBinder.InvokePresentIcon(new DearEventPresentIconSelectInfo
			{
				ListNumber = 0,
				SendPresentIcon = icon => _focusArrowAnim
						.SetFocusTargetType(_arrowRotation)
						.MakeFocusArrow(icon.transform, icon.IconButton, () => SetMaskAlpha(0f), true, true, true),
			});
		}

		public void Dispose()
		{
			_focusArrowAnim?.Dispose();
			_focusArrowAnim = null;
		}
	}
}
