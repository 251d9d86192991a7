/*
 * Lists ranking rows keyed by player id string; AddIcon clones the prefab and fills it with the
 * entry and display unit, and FindIcon returns the row for a player or null when none was added
 * for that id.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using UnityEngine;

namespace Gemini
{
    public class FishingRankingList : ListBase
    {
        [SerializeField]
        private FishingRankingIcon fishingRankingIcon;

        public override string DefaultEmptyText
        {
            get { return "ランキングデータがありません"; }
        }

        public FishingRankingIcon AddIcon(FishingRankingEntity rankingEntity, FishingUnit unit)
        {
            var fishingRankingIcon = GameObject.Instantiate(this.fishingRankingIcon);
            fishingRankingIcon.Refresh(rankingEntity, unit);

            // Rows are keyed by player id rather than by rank, so FindIcon looks players up
            // directly.
            _listBody.Add(rankingEntity.PlayerId.ToString(), fishingRankingIcon);

            return fishingRankingIcon;
        }

        public FishingRankingIcon FindIcon(long playerId)
        {
            var icon = _listBody.Find(playerId.ToString());

            if (null != icon)
                return (FishingRankingIcon)icon;

            return null;
        }
    }
}
