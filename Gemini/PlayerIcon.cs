/*
 * A list row that works in two modes. As a voice entry it has a white frame and a voice button. As
 * a scenario entry it has a playback button and a pink frame when the scenario's HasR18 is set.
 * Both modes lock their buttons through buttonGroup and pass the locked appearance to
 * EpisodePanel.ShowButtonGuard.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.Scenario;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class PlayerIcon : IconBase
	{
		[SerializeField] private Text episodeName;
		[SerializeField] private Text releaseText;
		[SerializeField] private GameObject R18Lock;
		[SerializeField] private GameObject inactiveObj;
		[SerializeField] private Image newIcon;
		[SerializeField] private Button playbackButton;
		[SerializeField] private Button voiceButton;
		[SerializeField] private CanvasGroup buttonGroup;

		[SerializeField] private Image frameImage;
		[SerializeField] private Sprite whiteFrameSprite;
		[SerializeField] private Sprite pinkFrameSprite;
		[SerializeField] private Color whiteFrameTextColor;
		[SerializeField] private Color pinkFrameTextColor;

		private enum FrameColor
		{ 
			White,
			Pink,
		}

		public Button PlaybackButton => playbackButton;

		public Button VoiceButton => voiceButton;


		public void Refresh(UnitScenarioEntity scenario)
		{
			Initialize(scenario);
		}
		
		public void Refresh(UnitVoiceEntity voice, UnitEntity unit)
		{
			Initialize(voice, unit);
		}

		private void RefreshFrame(FrameColor frameColor)
		{
			// The frame sprite and the title text color are always switched together, so they
			// never mismatch.
			frameImage.sprite = frameColor == FrameColor.White ? whiteFrameSprite : pinkFrameSprite;
			episodeName.color = frameColor == FrameColor.White ? whiteFrameTextColor : pinkFrameTextColor;
		}

		private void Initialize(UnitVoiceEntity voice, UnitEntity unit)
		{
			RefreshFrame(FrameColor.White);
			
			playbackButton.gameObject.SetActive(false);
			voiceButton.gameObject.SetActive(true);
			episodeName.text = voice.VoiceType.GetLabel();
			// A voice unlocks once the unit's friendship reaches the voice's required points. A
			// voice that needs 100 unlocks at friendship 120 and stays locked at 99.
			bool isReleased = voice.FriendshipPoint <= unit.Friendship;
			// Setting interactable on the group disables every button under it at once.
			buttonGroup.interactable = isReleased;

			EpisodePanel.ShowButtonGuard(inactiveObj, releaseText, R18Lock, voice.FriendshipPoint, isReleased);
		}

		private void Initialize(UnitScenarioEntity scenario)
		{
			RefreshFrame(scenario.HasR18 ? FrameColor.Pink : FrameColor.White);

			playbackButton.gameObject.SetActive(true);
			voiceButton.gameObject.SetActive(false);

			episodeName.text = scenario.Title;

			// Unlike voices, the scenario entity supplies its release state ready-made.
			buttonGroup.interactable = scenario.IsReleased;
			EpisodePanel.ShowButtonGuard(inactiveObj, releaseText, R18Lock, scenario.Friendship, scenario.IsReleased, scenario.IsProhibited);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void OnSelect()
		{
		}

		protected override void OnUnselect()
		{
		}

		public void ShowNewIcon(bool isShow)
		{
			newIcon.gameObject.SetActive(isShow);
		}
	

	}
}
