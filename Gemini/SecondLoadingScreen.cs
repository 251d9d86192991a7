/*
 * Shows a loading screen that pairs two randomly chosen units, each with a speech balloon and an
 * optional banner, above a progress slider. LoadResourceAsync first hides everything and makes the
 * unit graphics transparent. It then loads each unit's Spine data into the left or right
 * SkeletonGraphic slots through SetSpineAnimation and fades all elements in together. A unit
 * flagged as two-for-one fills two slots, and its halves are repositioned from the loaded
 * originals.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Loading;
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using UniRx;
using System.Linq;
using System.Threading.Tasks;

namespace Gemini
{
	public class SecondLoadingScreen : LoadingScreenBase
	{
		enum Position
		{
			Left,
			Right
		}

		[SerializeField] CanvasGroup notificationImageFrame;
		[SerializeField] Image notificationImage;

		[SerializeField] SkeletonGraphic[] leftSkeletonGraphics;
		[SerializeField] CanvasGroup leftBalloon;
		[SerializeField] Text leftUnitText;
		Vector3[] leftSkeletonPosition;

		[SerializeField] SkeletonGraphic[] rightSkeletonGraphics;
		[SerializeField] CanvasGroup rightBalloon;
		[SerializeField] Text rightUnitText;
		Vector3[] rightSkeletonPosition;

		[SerializeField] Slider slider;
		[SerializeField] Text sliderText;
		[SerializeField] GameObject nowLoadingText;

		[SerializeField] private GameObject overrideBackGround;

		/// <summary>
		/// Drives both the slider and its label; the label truncates, so 0.456 shows "45%".
		/// </summary>
		public override float Progress
		{
			get { return slider.value; }
			set
			{
				slider.value = value;
				sliderText.text = $"{(int)(value * 100)}%";
			}
		}

		/// <summary>
		/// Alpha starts at 0 so that the FadeTo calls at the end of loading can raise it to 1.
		/// </summary>
		void InitializeSkeletonColor(SkeletonGraphic[] skeletonGraphics)
		{
			foreach (var skeletonGraphic in skeletonGraphics)
			{
				skeletonGraphic.color = new Color(1f, 1f, 1f, 0f);
			}
		}

		protected override async Task LoadResourceAsync()
		{
			notificationImageFrame.alpha = 0;
			leftBalloon.alpha = 0;
			rightBalloon.alpha = 0;

			InitializeSkeletonColor(leftSkeletonGraphics);
			InitializeSkeletonColor(rightSkeletonGraphics);

			// Positions are captured only on the first load. Two-for-one placement moves the
			// graphics, so later loads reset them to these first positions instead of to wherever
			// the previous unit left them.
			if (leftSkeletonPosition == null)
			{
				leftSkeletonPosition = new Vector3[leftSkeletonGraphics.Length];
				foreach (var item in leftSkeletonGraphics.Select((value, index) => new { value, index }))
				{
					leftSkeletonPosition[item.index] = item.value.transform.position;
				}
			}

			if (rightSkeletonPosition == null)
			{
				rightSkeletonPosition = new Vector3[rightSkeletonGraphics.Length];
				foreach (var item in rightSkeletonGraphics.Select((value, index) => new { value, index }))
				{
					rightSkeletonPosition[item.index] = item.value.transform.position;
				}
			}

			//バトル開始時にはローディング画面が背景付きの見た目になるように制御
			{
				var sceneRoot = UnityEngine.Object.FindObjectOfType<SceneRoot>();
				var isStartBattle = sceneRoot.CurrentScene == SceneFlag.Shooting ||
				                    (sceneRoot.CurrentScene == SceneFlag.Title &&
				                     sceneRoot.BeforeScene == SceneFlag.Shooting);//リトライ時はシーンがタイトルに切り替わる為、変更前のシーンを見る
				overrideBackGround.gameObject.SetActive(isStartBattle);
				nowLoadingText.SetActive(!isStartBattle);
				notificationImage.gameObject.SetActive(!isStartBattle);
			}

			// When no setting comes back, the balloons, frame and units stay at alpha 0 and only
			// the slider and background show.
			var setting = RandomUtil.Pick(GeServerAgent.Model.Service.LoadingScreenService.Instance.GetLoadingScreenSettings());
			if (setting != null)
			{
				leftUnitText.text = setting.LeftUnitWords;
				rightUnitText.text = setting.RightUnitWords;
				var isLeftTwoForOne = GeServerAgent.Model.Service.UnitService.Instance.IsTwoForOneUnit(setting.LeftUnitId);
				var isRightTwoForOne = GeServerAgent.Model.Service.UnitService.Instance.IsTwoForOneUnit(setting.RightUnitId);
				// Left and right are loaded in turn, then the banner; only after all of them
				// finish do the fades start, so nothing appears half-initialized.
				await SetSpineAnimation(Position.Left, setting.LeftUnitId, 0, "stand", isLeftTwoForOne,
					leftSkeletonPosition);
				await SetSpineAnimation(Position.Right, setting.RightUnitId, 0, "stand", isRightTwoForOne,
					rightSkeletonPosition);
				if (!string.IsNullOrEmpty(setting.BannerResourceId))
				{
					await LoadBanner(setting.BannerResourceId);
				}

				// Every fade is started at once and lasts 0.2 seconds; the await ends when the
				// slowest one completes.
				var time = 0.2f;
				await Observable.WhenAll(
					GetUnitFadeActions(leftSkeletonGraphics, time, isLeftTwoForOne),
					GetUnitFadeActions(rightSkeletonGraphics, time, isRightTwoForOne),
					Observable.FromCoroutine(_ => leftBalloon?.FadeTo(1f, time, TimeNode.Root)),
					Observable.FromCoroutine(_ => rightBalloon?.FadeTo(1f, time, TimeNode.Root)),
					Observable.FromCoroutine(_ => notificationImageFrame?.FadeTo(1f, time, TimeNode.Root))
					);
			}
		}

		/// <summary>
		/// Returns the fade for slot 0 alone, or, for a two-for-one unit, the fades for slots 0 and
		/// 1 combined, so the array needs at least two entries in that case.
		/// </summary>
		private IObservable<Unit> GetUnitFadeActions(SkeletonGraphic[] skeletonGraphics, float time, bool isTwoForOne)
		{
			var firstSkeletonGraphicFade = Observable.FromCoroutine(_ =>
				skeletonGraphics[0]?.FadeTo(1f, time, TimeNode.Root));
			if (!isTwoForOne)
			{
				return firstSkeletonGraphicFade;
			}

			var secondSkeletonGraphicFade = Observable.FromCoroutine(_ =>
				skeletonGraphics[1]?.FadeTo(1f, time, TimeNode.Root));
			return Observable.WhenAll(firstSkeletonGraphicFade, secondSkeletonGraphicFade);
		}

		private async Task SetSpineAnimation(Position position, long unitId, long variationNo, string animationName,
			bool isTwoForOne, Vector3[] initPosition)
		{
			// If the load fails or the first original is null, the method returns before touching
			// positions or graphics, leaving that side transparent and unchanged.
			var original = await SingletonMonoBehaviour<SpineAnimationManager>.Instance.LoadUnitAnimationsAsync(unitId);
			if (original == null
			    || original.Length < 1
			    || original[0] == null)
			{
				return;
			}

			var graphics = position == Position.Left ? leftSkeletonGraphics : rightSkeletonGraphics;
			int limit;
			if (isTwoForOne)
			{
				limit = 2;
				// A two-for-one unit needs both originals; with only one, neither slot is set up.
				if (original.Length < 2
				    || original[1] == null)
				{
					return;
				}
				
				// Resetting to the cached positions first gives ReflectOriginalPosition a fixed
				// starting point, so offsets from a previous load do not accumulate.
				for (int i = 0; i < graphics.Length; i++)
				{
					graphics[i].transform.position = initPosition[i];
				}

				var canvasScaler = GetComponentInParent<CanvasScaler>();
				// Falls back to 100 pixels per unit when no CanvasScaler is found among the
				// parents.
				var pixelsPerUnit = canvasScaler == null ? 100 : canvasScaler.referencePixelsPerUnit;
				TwoForOneUnitUtility.ReflectOriginalPosition(original[0].transform,
					original[1].transform,
					graphics[0],
					graphics[1],
					pixelsPerUnit,
					position == Position.Left);
			}
			else
			{
				limit = 1;
				for (int i = 0; i < graphics.Length; i++)
				{
					graphics[i].transform.position = initPosition[i];
				}
			}

			// Only the first limit slots are initialized; any further graphics keep their previous
			// data.
			for (int i = 0; i < limit; i++)
			{
				InitializeSpineAnimation(graphics[i], original[i], animationName);
			}
		}

		void InitializeSpineAnimation(SkeletonGraphic graphic, GameObject original, string animationName)
		{
			var spineData = original.GetComponent<SkeletonAnimation>();
			if (spineData == null)
			{
				return;
			}

			// Swaps in the unit's skeleton data and rebuilds the graphic, then sets the looping
			// animation on track 0. Update(0) and UpdateMesh pose the first frame before
			// activation, so no empty mesh is shown.
			graphic.skeletonDataAsset = spineData.SkeletonDataAsset;
			graphic.Initialize(true);
			graphic.AnimationState.SetAnimation(0, animationName, true);
			graphic.Update(0f);
			graphic.UpdateMesh();

			graphic.gameObject.SetActive(true);
		}

		async Task LoadBanner(string resourceId)
		{
			var sprite = await BannerImageSetting
				.CreateInstance(BannerImageConfig.BannerType.Loading, resourceId, ImageSettingBase.LoadingType.AssetBundle)
				.Load();
			if (null != notificationImage)
			{
				notificationImage.sprite = sprite;
				notificationImage.SetNativeSize();
				// The 0.85 scale is applied after SetNativeSize, so the banner ends up at 85% of
				// the sprite's pixel size.
				notificationImage.rectTransform.localScale = new Vector3(0.85f, 0.85f);
			}
		}
	}
}
