/*
 * Connects the animation-viewer controls to a PictureBookAnimationModel found in the scene.
 * Showing the layer hides and locks the controls, reapplies the selected background, and shows
 * only the motion dropdown that matches the animation type. The model's load-finished signal
 * unlocks the controls and fades them in over half a second. Dropdown and button input goes back
 * to the model as background, play, stop and hide requests.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using Gemini.Config;
using Gemini.Resource;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class PictureBookAnimationLayer : DefaultBinder
	{
		[SerializeField] private Button playButton;
		[SerializeField] private Button closeButton;
		[SerializeField] private CommonDropdown backgroundDropdown;
		[SerializeField] private CommonDropdown motionDropdown;
		[SerializeField] private CommonDropdown emoteMotionDropdown;

		[SerializeField] private CanvasGroup controlGroup;

		public override void Bind(SceneModel model)
		{
			var pic = model.FindModel<PictureBookAnimationModel>();

			pic
				.OnShowAnimationLayer
				.Subscribe(_ =>
				{
					controlGroup.alpha = 0;
					controlGroup.interactable = false;

					pic.SetBackground(backgroundDropdown.SelectedIndex);
					motionDropdown.gameObject.SetActive(pic.IsSpineAnimation);
					emoteMotionDropdown.gameObject.SetActive(pic.IsEmoteAnimation);
				})
				.AddTo(Disposables);

			pic
				.OnLoadUnit
				.Subscribe(_ =>
				{
					controlGroup.interactable = true;
					Observable
						.FromCoroutine(() => controlGroup.FadeTo(1, 0.5f, TimeNode.UI))
						.Subscribe();
				})
				.AddTo(Disposables);

			backgroundDropdown
				.OnValueChangedAsObservable
				.Subscribe(i => pic.SetBackground(i))
				.AddTo(Disposables);

			playButton
				.OnClick(_ =>
				{
					var dropdown = pic.IsSpineAnimation ? motionDropdown : emoteMotionDropdown;

					var i = dropdown.SelectedIndex;
					// Entry 0 of either motion dropdown means stop. Every other entry maps to
					// action i - 1, so entry 1 plays action 0.
					if (i == 0)
					{
						pic.StopAction();
						return;
					}

					pic.PlayAction(i - 1);
				});

			closeButton
				.OnClick(_ => pic.HideAnimationLayer());
		}
	}
}
