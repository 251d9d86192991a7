/*
 * Builds Image overlays that stretch across a target RectTransform, using settings from chained
 * setters, and records each overlay so that DestroyAllBlocker can remove them together. Each
 * MakeUIBlock call creates a new blocker with the current target, type, color and alpha, so the
 * setters should run first.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using UnityEngine.UI; 
	using System.Collections.Generic; 

	public class ScenarioMakeUIBlocker {
		RectTransform _targetTransform;
		Color _color;
		/// <summary>
		/// Name and layer come from this type and default to the main canvas blocker.
		/// </summary>
		ScenarioUIBlockerNameType _uiBlockNameType = ScenarioUIBlockerNameType.MainCanvasBlocker;
		List<Image> _blockerList = new List<Image>();
		public ScenarioMakeUIBlocker() {
		}

		public ScenarioMakeUIBlocker SetTargetRectTransform(RectTransform target) {
			_targetTransform = target;
			return this;
		}

		public ScenarioMakeUIBlocker SetUIBlockType(ScenarioUIBlockerNameType blockType) {
			_uiBlockNameType = blockType;
			return this;
		}

		public ScenarioMakeUIBlocker SetUIBlockColor(ScenarioColorType colorType) {
			_color = colorType.GetColor();
			return this;
		}

		public ScenarioMakeUIBlocker SetUIBlockAlpha(float alpha) {
			// Only alpha changes, so a later SetUIBlockColor replaces it with the alpha of that
			// color type; set the color before the alpha.
			_color.a = alpha;
			return this;
		}

		public Image MakeUIBlock(bool addCanvasRenderer = true) {
			var blockerObj = new GameObject(_uiBlockNameType.GetBlockerName());
			blockerObj.layer = _uiBlockNameType.GetLayer();
			if (addCanvasRenderer) {
				blockerObj.AddComponent<CanvasRenderer>();
			}
			var rt = blockerObj.AddComponent<RectTransform>();
			// A null target leaves the blocker at the scene root.
			rt.SetParent(_targetTransform, false);
			// Anchors from 0 to 1 with zero offsets make the blocker fill its parent exactly at
			// any size.
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
			Image blocker = blockerObj.AddComponent<Image>();
			blocker.color = _color;
			_blockerList.Add(blocker);
			return blocker;
		}

		public void DestroyAllBlocker() {
			for (int i = 0; i < _blockerList.Count; ++i) {
				var blocker = _blockerList[i];
				// Blockers already destroyed elsewhere are skipped, and the list is cleared at the
				// end either way.
				if (blocker == null || blocker.gameObject == null) {
					continue;
				}
				_blockerList[i] = null;
				GameObject.Destroy(blocker.gameObject);
			}
			_blockerList.Clear();
		}
	}
}
