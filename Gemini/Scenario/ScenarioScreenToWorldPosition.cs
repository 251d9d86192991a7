/*
 * Turns the screen point from ScenarioScreenPosition.CalcPosition into a world point through the
 * model's UI camera, then sets z to 0.
 */
namespace Gemini.Scenario {
	using UnityEngine; 

	public class ScenarioScreenToWorldPosition {
		ScenarioMainModel _scenarioMainModel;
		public ScenarioScreenToWorldPosition(ScenarioMainModel scenarioMainModel) {
			_scenarioMainModel = scenarioMainModel;
		}

		public Vector3 CalcPosition(string positionType, RectTransform canvasRect, Vector2 offset) {
			Vector3 screenPos = new ScenarioScreenPosition().CalcPosition(positionType, canvasRect, offset);
			screenPos = _scenarioMainModel.UICamera.ScreenToWorldPoint(screenPos);
			screenPos.z = 0;
			return screenPos;
		}
	}

}
