/*
 * Carries the animation type and focus images of one focus animation and tears them down on
 * Dispose. Dispose sets IsDispose, runs the disposal callback at most once, then destroys the
 * GameObject of each image in the list.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using UnityEngine.UI; 
	using System.Collections.Generic; 
	using System; 

	public class ScenarioFocusAnimationMessage {
		ScenarioFocusAnimationType _animationType;
		public ScenarioFocusAnimationType AnimationType { get { return _animationType; } }
		public List<Image> FocusImageList { get { return _focusImageList; } }
		List<Image> _focusImageList = new List<Image>();
		bool _isDispose;
		public bool IsDispose { get { return _isDispose; } }
		Action _onDispose;

		public ScenarioFocusAnimationMessage(
				ScenarioFocusAnimationType animationType,
				List<Image> focusImageList,
				Action onDispose) {
			_animationType = animationType;
			_focusImageList = focusImageList;
			_onDispose = onDispose;
		}

		public void Dispose() {
			// The flag is set before the callback runs, so the callback already sees IsDispose as
			// true.
			_isDispose = true;
			_onDispose?.Invoke();
			_onDispose = null;
			foreach (var image in _focusImageList) {
				// Entries that are null or already destroyed are skipped.
				if (image == null || image.gameObject == null) {
					continue;
				}
				GameObject.Destroy(image.gameObject);
			}
		}
	}
}
