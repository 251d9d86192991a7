/*
 * Lists every unit voice for one unit and plays the chosen one. OnDeploy creates the PlayerList
 * only once and keeps it across redeploys. CreateUnitVoices rebuilds the list with one icon per
 * voice, and both the row and its voice button call PlayVoice. Disabling the panel stops any voice
 * that is playing.
 */
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	///     ユニットボイスパネル
	/// </summary>
	public class PictureBookUnitVoicePanel : DeployableComponentBase
	{
		private PlayerList _playerList;
		public override bool UseFrameWindow => false;

		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			if (_playerList == null)
			{
				ListLayoutOption listLayoutOption = new ListLayoutOption
				{
					Width = 757,
					StretchHeight = true,
				};
				_playerList = await ListPrefabCache.Instance.DeployPlayerList(this, listLayoutOption);
			}
			// On screens with a wider aspect than the default, the panel is moved by fixed
			// offsets.
			if(ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
				ScreenUtil.SetPosition(gameObject,null, new Vector2(40f,40f), new Vector2(0f,-160f));
			}
			
		}

		public override void OnUndeploy()
		{
		}

		public void CreateUnitVoices(UnitEntity unit)
		{
			_playerList.Clear();
			_playerList.ScrollToTop();

			var voices = UnitService.Instance.GetAllUnitVoices();

			foreach (var voice in voices)
			{
				var icon = _playerList.AddIcon(voice, unit);
				icon.UseWideFrameOnSelect = true;

				icon.IconButton.OnClick(_ =>
				{
					PlayVoice(unit.UnitId.Value, voice);
				});

				icon.VoiceButton.OnClick(_ =>
				{
					PlayVoice(unit.UnitId.Value, voice);
				});
			}
		}

		/// <summary>
		///     ボイスを再生
		/// </summary>
		private void PlayVoice(long unitId, UnitVoiceEntity voiceEntity)
		{
			// Stops the current voice first so two voices never overlap when the player taps rows
			// quickly.
			VoiceManager.Instance.StopVoice();

			VoiceSetting.CreateInstance(unitId.ToString(), voiceEntity.VoiceType).PlayVoice();

			// Selects by the voice Id as a string, the same key PlayerList.AddIcon used when
			// adding the icon.
			_playerList.Select(voiceEntity.Id.ToString());
		}


		private void OnDisable()
		{
			VoiceManager.Instance.StopVoice();
		}
	}

	public class PlayDummyEntity
	{
		public long Id;
		public int releaseLevel;
		public string headerName;
		public bool isReleased;
	}
}
