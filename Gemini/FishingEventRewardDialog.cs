/*
 * Shows the ranking rewards of one fishing event: a header panel with the player's rank and a
 * scrolling list with one icon per reward. Deploy creates the panel and the list once each. Show
 * passes the arguments to the panel and fills the list from FishService for the given event id.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Fishing;
	using FishService = GeServerAgent.Model.Service.FishService;
	using System;
    using System.Threading.Tasks;
    using UnityEngine;

	public class FishingEventRewardDialog
		: PageDialogComponentBase<FishingModel, FishingEventRewardDialog.DialogArgs>
	{
		#region Interface
		public class DialogArgs
		{
			/// <summary>
			/// ランキングの報酬を取得するためのイベントID
			/// </summary>
			public long EventId { get; set; }

			/// <summary>
			/// 報酬編成ダイアログ表示用の順位<br />
			/// 未参加のユーザのために用意
			/// </summary>
			public long? Rank { get; set; }

			/// <summary>
			/// 閉じたときの挙動
			/// </summary>
			public Action OnClose { get; set; }
		}
		#endregion // Interface

		#region Serialize Field
		[SerializeField]
		private FishingEventRewardDialogPanel fishingEventRewardDialogPanelPrefab;
		#endregion // Serialize Field

		#region Member
		private FishingEventRewardDialogPanel _fishingEventRewardDialogPanel;
		public FishingEventRewardList FishingEventRewardList => _fishingEventRewardList;
		#endregion // Member

		#region Serialize Field
		[SerializeField]
		private FishingEventRewardList fishingEventRewardListPrefab;
		#endregion // Serialize Field

		#region Member
		private FishingEventRewardList _fishingEventRewardList;
		#endregion // Member

		private static FishingEventRewardDialog _dialogInstance;
		public override bool Animation => true;
		protected override async Task OnDialogDeploy()
		{
			if (_fishingEventRewardDialogPanel == null)
			{
				_fishingEventRewardDialogPanel = await this.fishingEventRewardDialogPanelPrefab.Deploy<FishingEventRewardDialogPanel>(this.fishingEventRewardDialogPanelPrefab, this, new LayoutOption());
			}
			if (_fishingEventRewardList == null)
			{
				var list = await this.fishingEventRewardListPrefab.Deploy<FishingEventRewardList>(this.fishingEventRewardListPrefab, this, new ListLayoutOption()
				{
					Width = 950,
					MarginTop = 195,
					MarginLeft = 167,
					MarginBottom = 150,
					SpacingScrollbarForSide = 12
				});
				_fishingEventRewardList = list;
			}
		}

		protected override void OnDialogUndeploy()
		{
			// Only the panel reference is dropped, so the next deploy creates a new panel while
			// the deployed reward list is kept and reused.
			_fishingEventRewardDialogPanel = null;
		}

		/// <summary>
		/// 表示
		/// </summary>
		/// <param name="param"></param>
		protected override void OnDialogShow(DialogArgs param)
		{
			// The panel takes the close callback and rank text from the arguments before any
			// rewards are listed.
			this._fishingEventRewardDialogPanel.Initialize(param);
			var eventRankingRewards =
				FishService.Instance.GetEventRankingRewards(param.EventId);
			// One icon per reward returned for the event id; an event with no rewards adds none.
			foreach (var reward in eventRankingRewards)
			{
				this._fishingEventRewardList.AddIcon(reward);
			}
		}

		protected override void OnDialogHide()
		{
		}



	}
}
