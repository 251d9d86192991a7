/*
 * Temporarily lifts a medal board canvas into the scenario focus layer and later puts it back.
 * FocusMedalBoard saves the original parent, reparents the board under the focus root, moves it to
 * the UIScenario layer and sorts it at order 10 on the ScenarioCanvas sorting layer.
 * RestoreMedalBoard reverses each of these changes, so it needs an earlier FocusMedalBoard call to
 * have set the saved canvas and parent.
 */
namespace Gemini.Scenario {
	using UnityEngine; 

	public class ScenarioFocusMedalBoard {
		RectTransform _focusImageRoot;
		Transform _canvasParent;
		Canvas _medalBoard;
		Vector2 _anchoedPos;

		public ScenarioFocusMedalBoard(RectTransform focusImageRoot) {
			_focusImageRoot = focusImageRoot;
		}

		public void FocusMedalBoard(Canvas medalBoard) {
			_medalBoard = medalBoard;
			_canvasParent = medalBoard.transform.parent;
			// SetParent keeps the world position here, and only y is changed afterward.
			medalBoard.transform.SetParent(_focusImageRoot);
			medalBoard.gameObject.layer = LayerNameType.UIScenario.GetLayer();
			var rt = medalBoard.transform as RectTransform;
			_anchoedPos = rt.anchoredPosition;
			// The saved position already has y set to 0, so RestoreMedalBoard writes back this
			// zeroed position rather than the original y.
			_anchoedPos.y = 0;
			rt.anchoredPosition = _anchoedPos;

			medalBoard.overrideSorting = true;
			medalBoard.sortingLayerName = SortingLayerNameType.ScenarioCanvas.GetSortingLayerName();
			medalBoard.sortingOrder = 10;
		}

		public void RestoreMedalBoard() {
			_medalBoard.gameObject.transform.SetParent(_canvasParent);
			_medalBoard.sortingLayerName = SortingLayerNameType.MainCanvas.GetSortingLayerName();
			_medalBoard.sortingOrder = 0;
			_medalBoard.overrideSorting = false;
			_medalBoard.gameObject.layer = LayerNameType.UI.GetLayer();

			var rt = _medalBoard.transform as RectTransform;
			rt.anchoredPosition = _anchoedPos;
		}
	}
}
