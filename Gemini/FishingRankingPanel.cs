/*
 * Fills in the player's own ranking row and the next-border line. The row shows rank, fish and
 * score in the event's unit. The border line shows the nearest better border rank and how much
 * score separates the player from it.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
  public class FishingRankingPanel : MonoBehaviour {
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text rank;
    [SerializeField]
    private Text fishName;
    [SerializeField]
    private Text fishSize;
    [SerializeField]
    private Text nextBroder;
    [SerializeField]
    private Text borderSize;

    public void SetTitle(string title) {
      this.title.text = title;
    }

    public void SetMyScore(FishingRankingEntity ranking, FishingUnit unit) {
      string unitString = FishService.FishingUtil.GetFishingUnit(unit);

      // A null ranking means the player has not taken part, so the rank reads 未参加 and the score is
      // 0 in the unit.
      if (ranking == null) {
        // 未参加
        this.rank.text = "未参加";
        this.fishName.text = string.Empty;
        this.fishSize.text = "0" + unitString;
        return;
      }

      this.rank.text = string.Format("{0}位", ranking.Rank);
      this.fishName.text = ranking.SeafoodName;
      this.fishSize.text = string.Format("{0}{1}", ranking.Score, unitString);
    }

    public void SetBorder(FishingEventRankingEntity eventEntity) {
      int? border = this.GetBorder(eventEntity);
      if (eventEntity.MyRank != null && border.HasValue) {
        // The gap is that border's score minus the player's score; for example, a border score of
        // 500 and an own score of 320 give 180.
        long borderScore = this.GetBorderScore(eventEntity).Value - eventEntity.MyRank.Score;
        this.nextBroder.text = string.Format("{0}位", border.Value);
        string unit = FishService.FishingUtil.GetFishingUnit(eventEntity.Unit);
        this.borderSize.text = string.Format("{0}{1}", borderScore, unit);
      } else {
        this.nextBroder.text = "－位";
        this.borderSize.text = "－";
      }
    }

    public int? GetBorder(FishingEventRankingEntity eventEntity) {
      if (eventEntity.MyRank == null) {
        return null;
      }

      int myRank = eventEntity.MyRank.Rank;
      // Borders are scanned from largest to smallest, returning the first one ranked better
      // (smaller) than the player. With borders 10, 100 and 1000, rank 150 yields 100, while rank
      // 5 or rank 10 yields null.
      foreach (var rank in eventEntity.Borders.OrderByDescending(x => x)) {
        if (rank < myRank) {
          return rank;
        }
      }

      return null;
    }

    public long? GetBorderScore(FishingEventRankingEntity eventEntity) {
      var border = this.GetBorder(eventEntity);
      if (border.HasValue) {
        // BorderScores is read at the border's position in Borders, so the two lists must stay
        // parallel.
        var index = eventEntity.Borders.IndexOf(border.Value);
        return eventEntity.BorderScores[index];
      }
      return null;
    }
  }
}
