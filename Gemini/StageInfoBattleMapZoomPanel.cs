/*
 * Zooms and pans a map panel. The slider value from 0 to 1 maps linearly onto a scale between 0.7
 * and 2. The plus and minus buttons, two-finger pinch deltas and the mouse wheel all change the
 * slider. Its change handler rescales the map, recomputes the drag bounds and re-clamps the
 * position, so every zoom path shares one clamp.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using GeServerAgent.Model.Service;

namespace Gemini
{
	public class StageInfoBattleMapZoomPanel : MonoBehaviour
	{
		[SerializeField] private RectTransform chipParent;
		[SerializeField] private Slider zoomSlider;
		[SerializeField] private Button plusButton;
		[SerializeField] private Button minusButton;
		[SerializeField] private ObservablePointerMoveTrigger pointerMoveTrigger;
		[SerializeField] private ScrollRect mapAndRootSlider;

		/// <summary>
		/// A rect centered on the origin that bounds anchoredPosition; it is rebuilt whenever the
		/// scale changes.
		/// </summary>
		Rect dragableRect;

		private float SliderValue => zoomSlider.value;

		/// <summary>
		/// Bounds cover 80% of the scaled size. For example, sizeDelta 1000x600 at scale 1 gives
		/// 800x480, so x is kept within ±400 and y within ±240.
		/// </summary>
		const float DraggableAreaRestrictionCoef = 0.8f;

		private static readonly Vector3 MAX_SIZE = new Vector3(2, 2, 2);
		private static readonly Vector3 MIN_SIZE = new Vector3(0.7f, 0.7f, 0.7f);

		private static readonly float SLIDER_DEFAULT = 0.23f;
		private static readonly float SLIDER_POW = 0.1f;

		void Start()
		{
			chipParent.pivot = new Vector2(0.5f, 0.5f);
			dragableRect = new Rect(chipParent.rect);

			plusButton.OnClick(_ => { zoomSlider.value += SLIDER_POW; });
			minusButton.OnClick(_ => { zoomSlider.value -= SLIDER_POW; });

			TwoFingersZoomControl.Instance.ObserveDeltaFromLastFrame
				.Subscribe(delta => zoomSlider.value += delta)
				.AddTo(this);

			zoomSlider.OnValueChangedAsObservable().Subscribe(value =>
			{
				chipParent.localScale = Vector3.Lerp(MIN_SIZE, MAX_SIZE, value);
				UpdateDraggableRect();
				chipParent.anchoredPosition = RestrictImageInRect(chipParent.anchoredPosition);
			}).AddTo(this);

			Observable.EveryUpdate()
				.Subscribe(_ => UpdateScrollWheel())
				.AddTo(this);

			pointerMoveTrigger.action = isEntered =>
			{
				// While the pointer is over the panel, the outer ScrollRect is disabled so drags
				// pan the map instead of scrolling the page.
				mapAndRootSlider.enabled = !isEntered;
				zoomSlider.enabled = isEntered;
			};

			pointerMoveTrigger.OnPointerMoveAsObservable()
				.Where(_ => !TwoFingersZoomControl.Instance.IsInTwoFingerMode)
				.Subscribe(moveData =>
				{
					// The drag delta is multiplied by the current scale, so panning moves faster
					// when zoomed in.
					var pos = chipParent.anchoredPosition + moveData.DraggingDelta * chipParent.localScale.x;
					chipParent.anchoredPosition = RestrictImageInRect(pos);
				})
				.AddTo(this);

			// Assigned after the subscriptions exist so the change handler can apply it; 0.23
			// gives a scale of 0.7 + 0.23 × 1.3 ≈ 1.
			zoomSlider.value = SLIDER_DEFAULT;
		}

		Vector2 RestrictImageInRect(Vector2 position)
		{
			return dragableRect.Clamp(position);
		}

		void UpdateDraggableRect()
		{
			var newScale = chipParent.localScale;
			var sizeDelta = chipParent.sizeDelta;

			var scaled = new Vector2(sizeDelta.x * newScale.x * DraggableAreaRestrictionCoef,
				sizeDelta.y * newScale.y * DraggableAreaRestrictionCoef);

			// min must be set before size. Setting min alone keeps the old max, and the size
			// assignment that follows then moves max to min plus scaled.
			dragableRect.min = scaled / -2;

			dragableRect.size = scaled;
		}

		private void UpdateScrollWheel()
		{
			if (!pointerMoveTrigger.IsEntered)
			{
				return;
			}

			var delta = Input.mouseScrollDelta;
			if (Mathf.Abs(delta.y) > float.Epsilon)
			{
				// Only the sign of the wheel delta matters, so each frame with scroll input moves
				// the value by exactly 0.1, clamped to 0–1.
				var value = SliderValue + (delta.y < 0 ? -SLIDER_POW : +SLIDER_POW);
				zoomSlider.value = Mathf.Clamp(value, 0.0f, 1.0f);
			}
		}
	}
}
