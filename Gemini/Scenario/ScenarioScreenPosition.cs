/*
 * Computes screen-pixel and canvas positions for "left", "center" and "right". CalcPosition uses
 * quarters of the screen width at the vertical centre plus an offset, and treats any other string
 * as "center". CalcCanvasPosition uses thirds measured from the centre, with y half the screen
 * height below it, and also maps unknown strings to the centre.
 */
namespace Gemini.Scenario {
	using UnityEngine; 

	public class ScenarioScreenPosition {
		public ScenarioScreenPosition() { }

		public Vector3 CalcPosition(string positionType, RectTransform canvasRect, Vector2 offset) {
			int w = Screen.width;
			int h = Screen.height;
			float separateWidth = w / 4f;
			float centerY = h / 2f;
			// For example, at width 1920, "left" gives 480 + offset.x and "right" gives 1440 +
			// offset.x.
			float x = separateWidth * GetTypeValue(positionType) + offset.x;
			float y = centerY + offset.y;
			return new Vector3(x, y, 0);
		}

		public Vector3 CalcCanvasPosition(string positionType) {
			int w = Screen.width;
			int h = Screen.height;
			float separateWidth = w / 3f;
			float centerY = -(h * 0.5f);
			// For example, at 1920 by 1080, "left" gives (-640, -540) and "center" gives (0,
			// -540).
			float x = separateWidth * GetTypeValueForCanvas(positionType);
			float y = centerY;
			return new Vector3(x, y, 0);
		}

		float GetTypeValueForCanvas(string positionType) {
			switch (positionType) {
			case "left":
				return -1;
			case "center":
				return 0;
			case "right":
				return 1;
			}
			return 0;
		}
		float GetTypeValue(string positionType) {
			switch (positionType) {
			case "left":
				return 1;
			case "center":
				return 2;
			case "right":
				return 3;
			}
			return 2;
		}
	}
}
