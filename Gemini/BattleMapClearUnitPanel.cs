/*
 * Fills one unit row on the clear screen with the unit's name, rarity icon, leader mark,
 * friendship gauge and friendship gain. Friendship values are capped at 10000 and divided by 100
 * for display.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace Gemini
{
    public class BattleMapClearUnitPanel : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private UnitRarityIcon icon;
        [SerializeField] private Text percentUp;
        [SerializeField] private Text heartPercent;
        [SerializeField] private Slider heartSlider;
        [SerializeField] private Image leaderImage;
        /// <summary>
        /// For example, an AddFriendship of 250 gives "(+2.50)%".
        /// </summary>
        private static readonly string percentFormat = "(+{0:0.00})%";
        public void SetUnit(StageUnitEntity unit, bool isLeader, UnitRarityIconSet iconSet, UnitFriendship unitFriendShip)
        {
            nameText.text = unit.Name;
            // A null Unit falls back to variation 0.
            iconSet.SetIcon(icon, unit.UnitId, unit.Unit?.VariationNumber ?? 0);
            // Example: 9900 before plus 250 added gives min(10150, 10000) = 10000, then 100, so
            // the slider is 1.0.
            var friendShip = Mathf.Min( unitFriendShip.BeforeFriendShip + unitFriendShip.AddFriendship, 10000)/100f;
            // A unit already at 10000 gets no gain label, and the label's text is left unchanged.
            if(unitFriendShip.BeforeFriendShip != 10000)
            {
                percentUp.text = string.Format(percentFormat, (unitFriendShip.AddFriendship / 100f));
            }
            percentUp.gameObject.SetActive(!(unitFriendShip.BeforeFriendShip == 10000));
            heartPercent.text = friendShip.ToString();
            heartSlider.value = friendShip / 100f;
            leaderImage.gameObject.SetActive(isLeader);
        }
    }
}
