/*
 * Fills one reward row with the required score, the item count and the item name. The achievement
 * icon is shown once the total score reaches the requirement.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shooting;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ShootingRewardInformation : MonoBehaviour
    {
        [SerializeField]
        private Text requireScoreText;
        [SerializeField]
        private Text countText;
        [SerializeField]
        private Text itemNameText;
        [SerializeField]
        private Image achievementIcon;

        public void Initialize(ShootingRewardEntity reward, BaseItemEntity rewardItem, long totalScore)
        {
            // The format adds group separators under the current culture, so 1234567 becomes
            // "1,234,567".
            requireScoreText.text = string.Format("{0:#,0}", reward.requireScore);
            countText.text = $"x{rewardItem.Quantity}";
            itemNameText.text = rewardItem.Name;

            // Equality counts as achieved: a requirement of 500 with a total of 500 shows the
            // icon.
            achievementIcon.gameObject.SetActive(reward.requireScore <= totalScore);
        }
    }
}
