/*
 * Places a focus arrow that points down at a battle medal button and uses vertical-move animation.
 * VisibleBattleMedalButton builds the arrow through MakeFocusImage, halves its scale and passes
 * the image to the callback.
 */
namespace Gemini.Scenario {
	using System; 
	using UnityEngine; 
	using UnityEngine.UI; 

	public class ScenarioFocusBattleMedal : ScenarioFocusMessageBase {
		public int FocusTarget { get { return _focusTarget; } }
		/// <summary>
		/// Defaults to -1 and serves as the index in the arrow object's name.
		/// </summary>
		int _focusTarget = -1;

		public ScenarioFocusBattleMedal(ScenarioMainModel model, int focusTarget) : base(model, TargetPositionType.Down, ScenarioFocusAnimationType.VerticalMove) {
			_focusTarget = focusTarget;
		}

		public void VisibleBattleMedalButton(BattleMedalButton medal, Action<Image> callBack) {
			var medalRt = medal.Button.transform as RectTransform;
			// With the Down rotation of 0 degrees, the up axis is (0, 1), so this offset stays (0,
			// 100) above the button.
			var offset = new Vector2(0, 100);
			var image = MakeFocusImage(medalRt, _focusTarget, offset);
			var scale = Vector3.one * 0.5f;
			image.transform.localScale = scale;
			callBack?.Invoke(image);
		}
	}
}
