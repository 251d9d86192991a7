using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
	/// <summary>
	/// The tutorial's focus arrow: an arrow image at a target, turned to the target type's angle,
	/// bobbing along its own up until the focused button is pressed or the arrow is disposed.
	/// </summary>
	public class FocusArrowAnimation : IDisposable
	{
		private readonly ScenarioMainModel _model;
		private ScenarioTargetPositionType _targetType;
		private Vector2 _currentPos = new Vector2(100, 100);

		private GameObject _arrow;
		private IDisposable _animationStream;
		private IDisposable _clickStream;
		private Action _onFinish;

		public FocusArrowAnimation(ScenarioMainModel model)
		{
			_model = model;
		}

		public FocusArrowAnimation SetFocusTargetType(ScenarioTargetPositionType targetType)
		{
			_targetType = targetType;
			return this;
		}

		/// <summary>
		/// The arrow's offset from the target, scaled per axis by the arrow's up.
		/// </summary>
		public FocusArrowAnimation SetCurrentPos(Vector2 currentPos)
		{
			_currentPos = currentPos;
			return this;
		}

		/// <summary>
		/// Shows the arrow at the target (isFocus); with isClick, pressing the button removes it and
		/// runs act. With isParentImageRoot the arrow is moved under the scenario's focus root, where
		/// it draws above the mask.
		/// </summary>
		public void MakeFocusArrow(Transform target, Button button, Action act, bool isClick = true, bool isFocus = true, bool isParentImageRoot = false)
		{
			Dispose();
			_onFinish = act;
			if (isFocus)
			{
				var image = MakeArrow(target, isParentImageRoot);
				_arrow = image.gameObject;
				_animationStream = Observable.FromMicroCoroutine(_ => Bob(image.rectTransform)).Subscribe(_ => { });
			}
			if (isClick && button != null)
			{
				_clickStream = button.OnClickAsObservable().Subscribe(_ =>
				{
					var onFinish = _onFinish;
					Dispose();
					onFinish?.Invoke();
				});
			}
		}

		public void Dispose()
		{
			_clickStream?.Dispose();
			_clickStream = null;
			_animationStream?.Dispose();
			_animationStream = null;
			if (_arrow != null)
			{
				GameObject.Destroy(_arrow);
			}
			_arrow = null;
			_onFinish = null;
		}

		private Image MakeArrow(Transform target, bool isParentImageRoot)
		{
			var arrowObject = new GameObject { name = "FocusArrow", layer = LayerNameTypeEx.GetLayer(LayerNameType.UIOption) };
			var rect = arrowObject.AddComponent<RectTransform>();
			rect.SetParent(target, false);
			if (isParentImageRoot)
			{
				rect.SetParent(_model.ScenarioMainMessageWindowPanel.FocusImageRoot, true);
			}
			arrowObject.AddComponent<CanvasRenderer>();
			var image = arrowObject.AddComponent<Image>();
			var sprite = _model.TutorialFocusArrow;
			image.sprite = sprite != null ? sprite : Sprite.Create(new Texture2D(0, 0), new Rect(), Vector2.zero);
			// The arrow turns around its bottom centre.
			image.rectTransform.pivot = new Vector2(0.5f, 0);
			image.SetNativeSize();
			image.raycastTarget = false;
			rect.localRotation = Quaternion.Euler(0, 0, (float)_targetType);
			var offset = _currentPos;
			offset.x *= rect.up.x;
			offset.y *= rect.up.y;
			rect.anchoredPosition += offset;
			return image;
		}

		/// <summary>
		/// Moves the arrow 20 units to and fro along its up, about once a second of scenario time.
		/// </summary>
		private IEnumerator Bob(RectTransform rect)
		{
			var basePos = rect.localPosition;
			var timer = 0f;
			while (rect != null)
			{
				var move = 100f * Mathf.Cos(2f * Mathf.PI * timer) * 0.2f;
				rect.SetLocalX(basePos.x + move * rect.up.x);
				rect.SetLocalY(basePos.y + move * rect.up.y);
				timer += TimeNode.Scenario.Delta * 0.9f;
				if (timer >= 1f)
				{
					timer -= 1f;
				}
				yield return null;
			}
		}
	}
}
