/*
 * Shows the gem cost of a stamina recovery together with the gem count before and after.
 * Initialize multiplies the count by the configured gems per recovery and subtracts the result
 * from the cached balance. For example, 2 recoveries at 5 gems from 100 show 10, 100 and 90.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RecoveryConfirmationGemPanel : MonoBehaviour
    {
        [SerializeField] private Text informationText = default;
        [SerializeField] private Text beforeQuantity = default;
        [SerializeField] private Text afterQuantity = default;

        public void Initialize(int countValue)
        {
            // The balance comes from the cache, so it is only as current as the last cache update.
            HomeStatusParameter homeStatusParameter = HomeService.Instance.GetCachedHomeStatusParameter();
            int gem = countValue * GameConfig.Data.RequiredGemsToRecoverStamina;
            informationText.text = $"冥霊石を{gem}個使って\nSTを回復しますか？";
            beforeQuantity.text = homeStatusParameter.Gems.ToString();
            afterQuantity.text = (homeStatusParameter.Gems - gem).ToString();
        }
    }
}
