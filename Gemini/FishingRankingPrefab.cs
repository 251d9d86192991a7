/*
 * Renders one row of a fishing ranking: player name, fishing experience, fish name, score with its
 * unit, and a rank marker.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;

namespace Gemini {
  public class FishingRankingPrefab : MonoBehaviour {
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Text fishingLevel;
    [SerializeField]
    private Text fishName;
    [SerializeField]
    private Text fishScore;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private GameObject[] rankIcons;  // 1, 2, 3位


    public void SetFishingScore(FishingRankingEntity ranking, FishingUnit unit) {
      this.playerName.text = ranking.PlayerName;
      this.fishingLevel.text = ranking.FishingExp.ToString();
      this.fishName.text = ranking.SeafoodName;
      string unitString = FishService.FishingUtil.GetFishingUnit(unit);
      this.fishScore.text = string.Format("{0}{1}", ranking.Score, unitString);

      // Element i is shown only when Rank equals i, so Rank 2 shows element 2 alone. For Rank 4 or
      // more, element 0 is then turned on and its Text set to the rank, such as 7位.
      for (int i = 0; i < this.rankIcons.Length; i++) {
        this.rankIcons[i].SetActive(i == ranking.Rank);
      }

      if (ranking.Rank >= 4) {
        // 4位以下は数値で表示
        this.rankIcons[0].SetActive(true);
        this.rankIcons[0].GetComponent<Text>().text = string.Format("{0}位", ranking.Rank);
      }
    }
  }
}
