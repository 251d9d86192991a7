/*
 * Fills the recovery result panel from the cached home status, which it reads as the state after
 * the recovery. Earlier values are rebuilt by adding back what was spent and taking off what was
 * restored.
 */
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Config;

namespace Gemini
{
    /// <summary>
    /// ST/RP回復結果表示パネル
    /// </summary>
    public class RecoveryResultPanel : MonoBehaviour
    {
        [SerializeField] private Text informationText = null;
        [SerializeField] private GameObject stLogo = null;
        [SerializeField] private GameObject rpLogo = null;
        [SerializeField] private Text beforeHasCount = null;
        [SerializeField] private Text beforeHasCountLimit = null;
        [SerializeField] private Text afterHasCount = null;
        [SerializeField] private Text afterHasCountLimit = null;
        [SerializeField] private Text beforeQuantity = null;
        [SerializeField] private Text afterQuantity = null;

        public void Initialize(RecoveryItemType recoveryType, IItemEntity itemEntity, int countValue, int totalEffectValue)
        {
            var playerStatusParameter = HomeService.Instance.GetCachedHomeStatusParameter();

            int useCount ;
            int itemCount;
            // This is the same 2000/2100 gem test as the count panel. Gem cost is count × gems per
            // recovery and the remaining amount is the current balance. For items, Quantity is
            // taken as the count before use, so the remaining amount is Quantity minus the count
            // used.
            if ((int)itemEntity.ItemType == 2000 || (int)itemEntity.ItemType == 2100)
            {
                useCount = countValue * GameConfig.Data.RequiredGemsToRecoverStamina;
                itemCount = playerStatusParameter.Gems;
            }
            else
            {
                useCount = countValue;
                itemCount = itemEntity.Quantity - useCount;
            }

            string type;
            int before;
            int beforeMax;
            if (recoveryType == RecoveryItemType.ST)
            {
                stLogo.SetActive(true);
                rpLogo.SetActive(false);
                type = "ST";
                before = playerStatusParameter.Stamina;
                beforeMax = playerStatusParameter.StaminaMax;
            }
            else
            {
                stLogo.SetActive(false);
                rpLogo.SetActive(true);
                type = "RP";
                before = playerStatusParameter.RaidPoint;
                beforeMax = playerStatusParameter.RaidPointMax;
            }
            informationText.text = $"{itemEntity.Name}を{useCount}個使って\n{type}を{totalEffectValue}回復しました";
            // The earlier stat value is the current value minus the restored total: RP 100 with 60
            // restored shows 40 → 100.
            beforeHasCount.text = (before - totalEffectValue).ToString();
            beforeHasCountLimit.text = beforeMax.ToString();
            afterHasCount.text = before.ToString();
            afterHasCountLimit.text = beforeMax.ToString();
            // The earlier owned amount is the remaining amount plus the amount spent: 20 gems left
            // after spending 15 shows 35 → 20.
            beforeQuantity.text = (itemCount + useCount).ToString();
            afterQuantity.text = itemCount.ToString();
        }
    }
}
