/*
 * Shows one recovery item in the battle map recovery list, with its icon, name and owned count,
 * and opens the quantity modal when its use button is pressed. Initialize stores the item spec,
 * fills the labels and subscribes to the button. Each refresh recomputes both the count label and
 * whether the button can be pressed, using the cached home status.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapStaminaRecoverItemPanel : MonoBehaviour
    {
        [SerializeField] private ItemIcon itemIcon;
        [SerializeField] private Text itemNameText;
        [SerializeField] private Text itemCountText;
        [SerializeField] private Button useButton;
        [SerializeField] private RecoveryItemCountPanel recoveryItemCountPrefab;

        private RecoverItemSpecEntity item;

        /// <summary>
        /// Read from the stored entity on each access, so it reflects quantity changes made by the
        /// modal; it falls back to 0 when no item or item entity is set.
        /// </summary>
        public int ItemCount => item?.ItemEntity?.Quantity ?? 0;

        public void Initialize(SceneModel model, RecoverItemSpecEntity recoverItem, Action usedCallBack)
        {
            item = recoverItem;
            itemIcon.Initialize(recoverItem.ItemEntity);
            itemNameText.text = recoverItem.ItemEntity.Name;
            UpdateItemQuantity();

            // 使用回復薬ボタン
            useButton.OnClickAsObservable().Subscribe(async _ =>
            {
                // Rechecked on click because the quantity or the cached status can change after
                // the last refresh; a failing check only refreshes the label and the button.
                if (!useCheck())
                {
                    UpdateItemQuantity();
                    return;
                }

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);

                // 回復モーダル画面生成
                // 該当処理の仕様が酷すぎるため無理矢理awaitで処理している
                await RecoveryItemCountPanel.ShowAsync(model, recoverItem.RecoveryItemType, item.ItemEntity, recoveryItemCountPrefab, () =>
                {
                    // Runs after the modal finishes: this row is refreshed first, then the owning
                    // list decides whether to close or rebuild.
                    UpdateItemQuantity();
                    usedCallBack();
                });
            });
        }

        private void UpdateItemQuantity()
        {
            itemCountText.text = ItemCount.ToString();
            useButton.interactable = useCheck();
        }

        private bool useCheck()
        {
            var haveItem = ItemCount > 0;
            var home = HomeService.Instance.GetCachedHomeStatusParameter();
            // Stamina items require current stamina plus the item's effect value to stay at or
            // under 999, so stamina 990 with effect 10 gives 1000 and disables use; every other
            // type requires the cached raid point to be below 6.
            var recoverCheck = item.RecoveryItemType == RecoveryItemType.Stamina ? 999 >= home.Stamina + item.EffectValue : 6 > home.RaidPoint;
            return haveItem && recoverCheck;
        }
    }
}
