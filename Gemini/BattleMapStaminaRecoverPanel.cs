/*
 * Builds and drives the battle map recovery dialog for stamina or raid points. ShowAsync is the
 * entry point: it returns early when a requested amount is already met, refreshes home stamina,
 * and then either offers the shop when nothing can recover the value or stores the required amount
 * and opens a message dialog whose content is this panel. Initialize fills the scroll list with
 * one row per owned, shown item of the type, plus a gem row for stamina. After each use, rows call
 * back into CheckrequiredValue, which closes the dialog or rebuilds the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapStaminaRecoverPanel : MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private BattleMapStaminaRecoverItemPanel itemPanelPrefab;
        [SerializeField] private BattleMapStaminaRecoverGemPanel gemPanelPrefab;
        /// <summary>
        /// Static, so it is shared by every instance: ShowAsync sets it before opening the dialog,
        /// and CheckrequiredValue compares against it after each use.
        /// </summary>
        private static int requiredValue;

        public void Initialize(SceneModel model, RecoveryItemType itemType, Action close)
        {
            // Rows follow the order the service returns; the filter keeps only items of the
            // requested type with a positive quantity that are shown.
            var items = ItemService.Instance.GetAllRecoverItemsOrderedSpecId();
            var panels = new System.Collections.Generic.List<BattleMapStaminaRecoverItemPanel>();
            foreach (var item in items.Where(i => i.RecoveryItemType == itemType && i.ItemEntity.Quantity > 0 && i.ItemEntity.IsShow()))
            {
                if (item.ItemEntity.IsShow())
                {
                    var panel = Instantiate(itemPanelPrefab, scrollRect.content);
                    panel.Initialize(model, item, () =>
                    {
                        CheckrequiredValue(model, itemType, close);
                    });

                    panels.Add(panel);
                }
            }

            //ジェムでスタミナ回復はUIの項目のみ(中身はなし)
            if(itemType == RecoveryItemType.Stamina) {
                // Added after all item rows, so the gem row sits last in the list, and it is added
                // only for stamina.
                var panel = Instantiate(gemPanelPrefab, scrollRect.content);
                panel.Initialize(model, () =>
                {
                    CheckrequiredValue(model, itemType, close);
                });
            }
        }

        /// <summary>
        /// Closes only when the current value is strictly greater than requiredValue, so with the
        /// default of 0 any positive value closes. Otherwise every row is destroyed and the panel
        /// is reinitialized so that counts and the item set match the new inventory; for example,
        /// required 30 with current 30 rebuilds instead of closing.
        /// </summary>
        private void CheckrequiredValue(SceneModel model, RecoveryItemType itemType, Action close)
        {
            if(GetCurrentValue(itemType) > requiredValue)
            {
                close();
                return;
            }

            scrollRect.content.DestroyChildren();
            // Re-runs Initialize on this panel's own component with the same arguments, which
            // creates fresh rows and fresh callbacks.
            gameObject.GetComponent<BattleMapStaminaRecoverPanel>().Initialize(model, itemType, close);
        }

        /// <summary>
        /// Types other than stamina and raid point read as 0.
        /// </summary>
        private static int GetCurrentValue(RecoveryItemType itemType)
        {
            switch (itemType)
            {
                case RecoveryItemType.Stamina:
                    return PlayerService.Instance.GetStamina();
                case RecoveryItemType.RaidPoint:
                    return PlayerService.Instance.GetRaidPoint();
            }
            return 0;
        }

        private static bool HasRecoverItem(RecoveryItemType itemType)
        {
            return ItemService.Instance.GetAllRecoverItems().Any(i => i.RecoveryItemType == itemType && i.ItemEntity.Quantity > 0 && i.ItemEntity.IsShow());
        }

        /// <summary>
        /// The total of free and paid gems and the home's maximum stamina must both be at least the
        /// configured gem cost.
        /// </summary>
        private static bool HasRecoverGemStamina()
        {
            var moneyEntity = MoneyService.Instance.GetMoneyEntity();
            var gemTotal = moneyEntity.FreeGems + moneyEntity.PaidGems;
            var home = GeServerAgent.ServerProvider.Model.Home.GetCachedHomeStatusParameter();
            var requireGem = GeServerAgent.Model.Config.GameConfig.Data.RequiredGemsToRecoverStamina;
            return gemTotal >= requireGem && home.StaminaMax >= requireGem;
        }

        /// <summary>
        /// Stamina can be recovered with items or gems; any other type only with items.
        /// </summary>
        private static bool CanRecover(RecoveryItemType itemType)
        {
            if(itemType == RecoveryItemType.Stamina)
            {
                return HasRecoverItem(itemType) || HasRecoverGemStamina();
            }
            else
            {
                return HasRecoverItem(itemType);
            }
        }

        private static async Task ShowRecoverDialogAsync(SceneModel model, RecoveryItemType itemType, BattleMapStaminaRecoverPanel prefab)
        {
            string message = null;
            switch (itemType)
            {
                case RecoveryItemType.Stamina:
                    message = "ST回復";
                    break;
                case RecoveryItemType.RaidPoint:
                    message = "RP回復";
                    break;
                default:
                    message = "回復";
                    break;
            }

            // The dialog receives the prefab and passes its own close action to Initialize, which
            // threads it through to every row callback.
            await model.View.ShowMessageDialogAsync(message, prefab.gameObject, (obj, close) =>
            {
                obj.GetComponent<BattleMapStaminaRecoverPanel>().Initialize(model, itemType, close);
            });
        }

        private static async Task<bool> ShowRecoverShopDialogAsync(SceneModel model, RecoveryItemType itemType)
        {
            string title;
            string message;
            string okText;
            switch (itemType)
            {
                case RecoveryItemType.Stamina:
                    title = "ST回復";
                    message = "回復アイテムを所持していません。\nショップへ移動しますか？";
                    okText = "ショップ";
                    break;
                case RecoveryItemType.RaidPoint:
                    title = "RPが不足しています";
                    message = "RP回復薬を所持していません。\nショップへ移動しますか？";
                    okText = "ショップへ";
                    break;
                default:
                    title = "回復";
                    message = "回復アイテムを所持していません。\nショップへ移動しますか？";
                    okText = "ショップ";
                    break;
            }

            // Returns the dialog's result; ShowAsync treats true as accepting the move to the
            // shop.
            return await model.View.ShowDialogAsync(new SceneViewModel.CommonDialogArgs
            {
                title = title,
                text = message,
                confirm = true,
                okButtonText = okText
            });
        }

        /// <summary>
        /// バトルマップのスタミナ回復パネル表示
        /// </summary>
        public static async Task<bool> ShowAsync(SceneModel model, RecoveryItemType itemType, BattleMapStaminaRecoverPanel prefab, Action goToShop, int required = 0)
        {
            // A nonzero required amount that the current value already meets skips every dialog
            // and reports success; a required amount of 0 never takes this path.
            if (required != 0 && required <= GetCurrentValue(itemType))
            {
                return true;
            }

            // 回復アイテムを一つでも持っているか、ジェムから回復できるかチェック
            var homeModel = model.FindModel<HomeModel>();
            // Stamina is refreshed before the recover check; when no HomeModel is found, the check
            // runs without that refresh.
            homeModel?.RefreshStamina();

            if (!CanRecover(itemType))
            {
                if (await ShowRecoverShopDialogAsync(model, itemType))
                {
                    goToShop();
                }
                // False means no recovery dialog was shown, whether or not the shop was chosen.
                return false;
            }

            // Set only on this path, right before the dialog, so rows opened from it compare
            // against this call's amount.
            requiredValue = required;
            await ShowRecoverDialogAsync(model, itemType, prefab);
            // Returns true once the dialog call completes, whatever was used in it.
            return true;
        }
    }
}
