/*
 * Lists ranking reward icons for the event reward dialog, each a fresh copy of a cached prefab.
 */
namespace Gemini
{
	using GeServerAgent.Model.Entity.Define;
	using static GeServerAgent.Model.Service.FishService;
	using Gemini.Resource.Cache;
    using UnityEngine;

    public class FishingEventRewardList : ListBase
	{
		#region Member
		public override string DefaultEmptyText => "報酬がありません";
		#endregion // Member

		/// <summary>
		/// 報酬アイコンの追加
		/// </summary>
		/// <param name="rewards">報酬エンティティ</param>
		/// <returns>追加したアイコン</returns>
		public FishingRewardIcon AddIcon(FishingEventRankingRewards rewards)
		{
			FishingRewardIcon icon = Object.Instantiate(FishingPagePrefabCache.Instance.FishingRewardIcon);
            icon.Initialize(rewards);
            // Each icon is stored under the reward's label and returned so callers can adjust it.
            _listBody.Add(rewards.GetLabel(), icon);
			return icon;
		}
	}
}
