/*
 * Base for tutorial focus arrows. MakeFocusImage builds an arrow Image under a target transform,
 * rotates it by the TargetPositionType and shifts it by an offset scaled along its rotated up
 * axis. When a subclass sets _isParentImageRoot, the arrow moves under the message window's focus
 * root and keeps its world placement.
 */
namespace Gemini.Scenario {
	using UnityEngine; 
	using UnityEngine.UI; 

	public class ScenarioFocusMessageBase : ScenarioTutorialMessageBase {

		/// <summary>
		/// Each value is a rotation in degrees about z, applied in MakeFocusImage.
		/// </summary>
		public enum TargetPositionType {
			Down = 0,
			RightDown = 45,
			Right = 90,
			RightUp = 135,
			Up = 180,
			LeftUp = 225,
			Left = 270,
			LeftDown = 315,
		}

		protected bool _isParentImageRoot;

		TargetPositionType _targetType;
		ScenarioFocusAnimationType _animationType;
		public ScenarioFocusAnimationType AnimationType { get { return _animationType; } }
		public ScenarioFocusMessageBase(ScenarioMainModel model, TargetPositionType targetType, ScenarioFocusAnimationType animationType) : base(model) {
			_targetType = targetType;
			_animationType = animationType;
		}

		protected Image MakeFocusImage(Transform targetTransform, int index, Vector2 currentPos) {
			GameObject cloneObj = new GameObject();
			cloneObj.name = string.Format("CloneFocusImage_{0}", index);
			cloneObj.layer = LayerNameType.UIOption.GetLayer();
			RectTransform cloneParentRT = cloneObj.AddComponent<RectTransform>();
			// Passing false places the object at the target's local origin; the optional second
			// SetParent with true keeps that world spot under the focus root.
			cloneParentRT.SetParent(targetTransform, false);
			if (_isParentImageRoot) {
				cloneParentRT.SetParent(_model.ScenarioMainMessageWindowPanel.FocusImageRoot, true);
			}

			cloneObj.AddComponent<CanvasRenderer>();//UIに表示させる場合は必要
			Image image = MakeImage(cloneObj, _model.TutorialFocusArrow);
			image.SetNativeSize();
			image.raycastTarget = false;

			// After the rotation, up is a world-space axis; with no parent rotation, Up (180)
			// turns up into (0, -1).
			cloneParentRT.localRotation = Quaternion.Euler(0, 0, (float)_targetType);

			var itemPos = cloneParentRT.anchoredPosition;
			// The offset is scaled per component, not rotated: with up (0, -1), an offset of (0,
			// 100) becomes (0, -100).
			currentPos.x *= cloneParentRT.up.x;
			currentPos.y *= cloneParentRT.up.y;
			itemPos += currentPos;
			cloneParentRT.anchoredPosition = itemPos;
			return image;
		}

		Image MakeImage(GameObject obj, Sprite sp) {
			var image = obj.AddComponent<Image>();
			// When the model has no arrow sprite, an empty sprite on a zero-size texture is used
			// so that the Image still gets one.
			image.sprite = sp ?? Sprite.Create(new Texture2D(0, 0), new Rect(), new Vector2(0, 0));
			// A bottom-centre pivot makes the arrow rotate around its base and extend away from
			// the anchor point.
			image.rectTransform.pivot = new Vector2(0.5f, 0f);

			return image;
		}
	}
}
