/*
 * Builds PlayerIcon rows from the prefab for scenarios or voices, refreshing each row before
 * adding it to the list body under its entity Id as a string. Callers look icons up later by that
 * same key, as PictureBookUnitVoicePanel does when it selects a voice.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.Scenario;
using UnityEngine;

namespace Gemini
{
	public class PlayerList : ListBase
	{
		[SerializeField] private PlayerIcon playerIcon;

		public override string DefaultEmptyText => "ボイスがありません";

		/// <summary>
		///     アイコンを追加する
		/// </summary>
		public PlayerIcon AddIcon(UnitScenarioEntity scenario)
		{
			PlayerIcon icon = Instantiate(playerIcon);

			icon.Refresh(scenario);
			_listBody.Add(scenario.Id.ToString(), icon);

			return icon;
		}
		/// <summary>
		///     アイコンを追加する
		/// </summary>
		public PlayerIcon AddIcon(UnitVoiceEntity voice,UnitEntity unit)
		{
			PlayerIcon icon = Instantiate(playerIcon);

			icon.Refresh(voice,unit);
			_listBody.Add(voice.Id.ToString(), icon);

			return icon;
		}
	}
}
