/*
 * Shows a unit or guardian stand image that can be zoomed and dragged. The slider value is the one
 * source of zoom: the plus and minus buttons, two-finger pinch and the mouse wheel all change it.
 * Each slider change sets the parent's scale between 0.7 and 2.0, recomputes the drag rect and
 * clamps the position. Show loads the image, sets its pivot, resets the slider and position,
 * recomputes the rect and activates the panel. Close only deactivates the panel.
 */
using System.Threading.Tasks;

using Gemini;
using Gemini.Config;

using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using static GeServerAgent.ServerProvider;

using UniRx;

using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// モデル・神姫の通常画像を見るための画面
	/// </summary>
	public class UnitZoomPanel : DeployableComponentBase {
		// ---Editor Assigns------------------------------------------------

		[SerializeField] Image standImage;
		/// <summary>
		/// This parent is scaled and moved; standImage sits inside it and is only repositioned by
		/// Show.
		/// </summary>
		[SerializeField] RectTransform standImageParent;

		[SerializeField] Slider zoomSlider;

		[SerializeField] Button plusButton;
		[SerializeField] Button minusButton;

		[SerializeField] Button closeButton;

		[SerializeField]
		ObservablePointerMoveTrigger pointerMoveTrigger;

		// ---Properties------------------------------------------------

		float SliderValue { get { return zoomSlider.value; } }

		// ---Locals -------------------------------------------
		static readonly Vector3 MAX_SIZE = new Vector3( 2.0f, 2.0f, 2.0f );
		static readonly Vector3 MIN_SIZE = new Vector3( 0.7f, 0.7f, 0.7f );
		/// <summary>
		/// The default 0.23 lerps to a scale of 0.7 + 0.23 × 1.3 ≈ 1.0, the image's native size.
		/// </summary>
		static readonly float SLIDER_DEFAULT = 0.23f;
		/// <summary>
		/// One button press or wheel notch moves the slider by 0.1, which is 0.13 of scale.
		/// </summary>
		static readonly float SLIDER_POW = 0.1f;

		Rect dragableRect;

		/// <summary>
		/// Keeps the drag area at 80% of the scaled texture size.
		/// </summary>
		const float DraggableAreaRestrictionCoef = 0.8f;

		// ---------------------------------------

		override public Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
			// 拡大縮小の基準点を中心点にする
			standImageParent.pivot = new Vector2( 0.5f, 0.5f );
			// A starting copy of the parent's rect; UpdateDraggableRect replaces its min and size
			// before it is used for clamping.
			dragableRect = new Rect( standImageParent.rect );

			plusButton.OnClick( _ => {
				// The slider keeps its value inside its own range, so repeated presses stop at the
				// ends.
				zoomSlider.value += SLIDER_POW;
			} );
			minusButton.OnClick( _ => {
				zoomSlider.value -= SLIDER_POW;
			} );
			// The pinch delta is added straight to the slider value, not to the scale.
			TwoFingersZoomControl.Instance.ObserveDeltaFromLastFrame.Subscribe( delta =>{
				zoomSlider.value += delta;
			} ).AddTo( this );

			zoomSlider.OnValueChangedAsObservable().Subscribe( value => {
				// Vector3.Lerp clamps its factor to [0,1], so the scale stays within MIN_SIZE and
				// MAX_SIZE.
				standImageParent.transform.localScale = Vector3.Lerp( MIN_SIZE, MAX_SIZE, value );
				UpdateDraggableRect();
				standImageParent.anchoredPosition = RestrictImageInRect( standImageParent.anchoredPosition );
			} ).AddTo( this );

			// マウスホイールで画像の拡大縮小に対応
			Observable.EveryUpdate().Subscribe( _ => {
				UpdateScrollWheel();
			} ).AddTo( this );

			// 画像のドラッグを可能にする
			pointerMoveTrigger.OnPointerMoveAsObservable().Where( _ => !TwoFingersZoomControl.Instance.IsInTwoFingerMode ).Subscribe( moveData => {
				// 移動後の座標は適用後の大きさと画像の矩形領域内である必要がある
				Vector2 pos = standImageParent.anchoredPosition + moveData.DraggingDelta * standImageParent.transform.localScale.x;
				standImageParent.anchoredPosition = RestrictImageInRect( pos );
			} ).AddTo( this );

			// Setting the value fires the change subscription above whenever it differs from the
			// slider's current value, which applies the default scale.
			zoomSlider.value = SLIDER_DEFAULT;
			closeButton.OnClick( _ => {
				// 都度作成してるのでこれでいけるでしょ
				gameObject.SetActive( false );
			} );

			return Task.CompletedTask;
		}

		public async Task Show(ZoomEntity zoom) {
			// 表示倍率をリセット
			standImageParent.transform.localPosition = Vector3.zero;
			zoomSlider.value = SLIDER_DEFAULT;

			// 切り替わりの瞬間で前の画像が一瞬見えるので表示を消す
			standImage.gameObject.SetActive( false );

            // Entity to entity params
            ResourceViewSettingEntity viewSetting;
            if (zoom.Entity is UnitEntity unit)
            {
                standImage.sprite = await UnitStandImageSetting.CreateInstance( unit.UnitId.Value, zoom.VariationNumber).Load();
                // base image pivot
                viewSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(unit.UnitId.Value, zoom.VariationNumber);
                standImage.rectTransform.pivot = ImageUtilityConfig.GetImagePivot(viewSetting, standImage.sprite);
            }
            else if (zoom.Entity is GuardianEntity guardian)
            {
                standImage.sprite = await GuardianStandImageSetting.CreateInstance(guardian.IconResourceId).Load();
                // base image pivot
                viewSetting = GeServerAgent.ServerProvider.Model.Resource.GetGuardianResourceViewSetting(guardian.GuardianId.Value);
                var pivot = ImageUtilityConfig.GetImagePivot(viewSetting, standImage.sprite);
                // For guardians, the x pivot is fixed at the centre and only the y pivot comes
                // from the view setting.
                standImage.rectTransform.pivot = new Vector2(0.5f, pivot.y);
            }

            // 表示位置リセット
            standImage.rectTransform.anchoredPosition = Vector2.zero;
            // The rect is sized to the sprite's pixels, so mainTexture dimensions match what
            // UpdateDraggableRect scales.
            standImage.SetNativeSize();
            standImage.preserveAspect = true;

            standImage.gameObject.SetActive( true );

			// 表示順は最前面にもってくる
			this.transform.SetAsLastSibling();

			// Recomputes the drag rect for the new texture at the current scale.
			UpdateDraggableRect();
			this.gameObject.SetActive( true );
		}

		/// <summary>
		/// 配置座標のうち、ドラッグ可能な矩形領域内に制限して帰す
		/// </summary>
		Vector2 RestrictImageInRect(Vector2 position) {
			return dragableRect.Clamp( position );
		}

		/// <summary>
		/// いま現在の画像の大きさから、ドラッグ可能な矩形領域を計算して更新する
		/// </summary>
		void UpdateDraggableRect() {
			// 適用済みの倍率を得る
			var pivot = standImageParent.transform.localScale;

			// 中心客領域を1として、描画領域が2のサイズになると上か下が見切れるので半分にありで矩形にする
			var size = new Vector2(
				standImage.mainTexture.width * pivot.x * DraggableAreaRestrictionCoef,
				standImage.mainTexture.height * pivot.y * DraggableAreaRestrictionCoef );

			// The rect is centred on the origin. A 1000×2000 texture at scale 1 gives a size of
			// 800×1600 and a min of (-400, -800), so positions are kept within ±400 and ±800.
			dragableRect.min = size / -2;
			dragableRect.size = size;
		}

		/// <summary>
		/// マウホイールによる表示変更に対応する
		/// </summary>
		void UpdateScrollWheel() {
			float wheelValue = Input.mouseScrollDelta.y;
			// Only the sign of the wheel delta is used: each frame with any scroll moves one 0.1
			// step. The result is clamped to 0–1.
			if( Mathf.Abs( wheelValue ) > float.Epsilon ) {
				float value = SliderValue + (wheelValue < 0.0f ? -SLIDER_POW : SLIDER_POW);
				zoomSlider.value = Mathf.Clamp( value, 0.0f, 1.0f );
			}
		}

		// 非アクティブ化時のみOnUndeployは呼び出される
		public override void OnUndeploy() {
		}
	}
}
