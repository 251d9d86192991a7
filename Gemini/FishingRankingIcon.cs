/*
 * Renders one ranking row: player and fish names, the score with the unit name for the given
 * FishingUnit, the leader unit's icon and a rank marker. The leader entity is created empty and
 * filled from the entry's ids and burst level. It is marked as owned by the local player when the
 * entry's player id matches.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.Model.Service.FishService;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingRankingIcon : IconBase
    {
        [SerializeField]
        private Text playerName;

        [SerializeField]
        private Text fishName;

        [SerializeField]
        private Text fishScore;

        [SerializeField]
        private GameObject unitIcon;

        [SerializeField]
        private GameObject[] rankIcons;

        public void Refresh(FishingRankingEntity rankingEntity, FishingUnit unit)
        {
            Initialize(rankingEntity, unit);
        }

        private void Initialize(FishingRankingEntity rankingEntity, FishingUnit unit)
        {
            playerName.text = rankingEntity.PlayerName;
            fishName.text = rankingEntity.SeafoodName;
            var fishingUnitName = FishingUtil.GetFishingUnit(unit);
            // Score is stored in hundredths, so 12345 becomes "123.45" followed by the unit name.
            fishScore.text = string.Format("{0:0.00}", rankingEntity.Score / 100f) + fishingUnitName;

            var leaderUnit = UnitService.Instance.CreateEmptyUnitEntity(rankingEntity.LeaderUnitId, 1, rankingEntity.LeaderBurstLevel);
            leaderUnit.PlayerUnitId.Value = rankingEntity.LeaderPlayerUnitId;
            if (PlayerService.Instance.GetId() == rankingEntity.PlayerId)
            {
                // 自分のidと同じなら、ownerを自分にする
                leaderUnit.Owner = GeServerAgent.Model.Config.UnitConfig.UnitOwner.MySelf;
            }

            UnitIcon.GetInstance(leaderUnit, unitIcon.gameObject.transform, 
                                    isBadge: true, 
                                    isJewel: true);

            // Only the entry at the index equal to Rank stays active, so ranks 1 to 3 light their
            // matching entry.
            for (var i = 0; i < rankIcons.Length; i++)
            {
                rankIcons[i].SetActive(i == rankingEntity.Rank);
            }

            // Ranks above 3 reuse entry 0 as a text label; for rank 7 with fewer than eight
            // entries, the loop hides every entry and entry 0 then shows "7位".
            if (rankingEntity.Rank > 3)
            {
                rankIcons[0].SetActive(true);
                rankIcons[0].GetComponent<Text>().text = string.Format("{0}位", rankingEntity.Rank);
            }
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
    }
}
