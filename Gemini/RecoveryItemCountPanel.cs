/*
 * Lets the player choose how many stamina (ST) or raid point (RP) recoveries to apply, paid with
 * either an item or gems, and then asks the item service to perform them. The static ShowAsync
 * stores the scene model, recovery type, item and callback in static fields and opens the common
 * dialog. Its instantiate hook saves the close action and calls Initialize on the spawned panel,
 * so Initialize relies on ShowAsync having run first. Every count change goes through Counter,
 * which clamps the count against CountLimit and refreshes the before/after preview. OK runs any
 * confirmations, calls the service, shows the outcome through ShowRecoverMessage, then runs the
 * callback and closes the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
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
    /// ST/RP回復数選択パネル
    /// </summary>
    public class RecoveryItemCountPanel : MonoBehaviour
    {
        [SerializeField] private GameObject recoverItemIconArea = null;
        [SerializeField] private Text recoverItemName = null;
        [SerializeField] private Text hasQuantity = null;
        [SerializeField] private Button minButton = null;
        [SerializeField] private Button minusButton = null;
        [SerializeField] private Button plusButton = null;
        [SerializeField] private Button maxButton = null;
        [SerializeField] private GameObject stLogo = null;
        [SerializeField] private GameObject rpLogo = null;
        [SerializeField] private Text count = null;
        [SerializeField] private Text beforeHasCount = null;
        [SerializeField] private Text beforeHasCountLimit = null;
        [SerializeField] private Text afterHasCount = null;
        [SerializeField] private Text afterHasCountLimit = null;
        [SerializeField] private Text informationText = null;
        [SerializeField] private Button cancelButton = null;
        [SerializeField] private Button okButton = null;
        [SerializeField] private RecoveryConfirmationGemPanel recoveryConfirmationGemPrefab = null;
        [SerializeField] private RecoveryConfirmationRaidPointPanel recoveryConfirmationRaidPointPrefab = null;
        [SerializeField] private RecoveryResultPanel recoveryResultPrefab = null;

        /// <summary> 選択下限値 </summary>
        private int selectLowerLimit = 1;
        /// <summary>
        /// Number of recoveries selected. Counter changes it, and ExeOkButton and the result panel
        /// read it. It is static, as are the fields below, so one set of values is shared by every
        /// panel, and each ShowAsync call overwrites them.
        /// </summary>
        private static int countValue = 0;
        private static RecoveryItemType recoveryType = RecoveryItemType.ST;

        private static IItemEntity itemEntity = null;
        private static bool isGem = false;
        /// <summary>
        /// Amount restored by one count. totalEffectValue is the amount actually restored;
        /// ExeOkButton lowers it when RP would pass its cap, and it is passed to the result panel.
        /// </summary>
        private static int effectValue = 0;
        private static int totalEffectValue = 0;
        private static string title = "";

        private static SceneModel sceneModel = null;
        private static Action closeDialog = null;
        private static Action callBack = null;

        public static async Task ShowAsync(SceneModel model, RecoveryItemType itemType, IItemEntity item, RecoveryItemCountPanel prefab, Action usedCallBack)
        {
            sceneModel = model;
            recoveryType = itemType;
            itemEntity = item;
            callBack = usedCallBack;

            switch (itemType)
            {
                case RecoveryItemType.ST:
                    title = "ST回復";
                    break;
                case RecoveryItemType.RP:
                    title = "RP回復";
                    break;
                default:
                    title = "回復";
                    break;
            }

            await model.View.ShowDialogAsync(new SceneViewModel.CommonDialogArgs
            {
                title = title,
                prefab = prefab.gameObject,
                isNotCloseActive = true,
                onInstantiate = (obj, ok, close) => {
                    // The close action is kept so the cancel button and a completed recovery can
                    // dismiss this dialog.
                    closeDialog = close;
                    obj.GetComponent<RecoveryItemCountPanel>().Initialize();
                }
            });
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            var playerStatusParameter = HomeService.Instance.GetCachedHomeStatusParameter();

            countValue = 1;

            // An item type of 2000 or 2100 selects the gem path. Each count then restores
            // StaminaMax and costs RequiredGemsToRecoverStamina gems.
            isGem = (int)itemEntity.ItemType == 2000 || (int)itemEntity.ItemType == 2100;
            if (isGem)
            {
                effectValue = playerStatusParameter.StaminaMax;
            }
            else
            {
                // For items, the per-count effect is the sum of EffectValue over every recovery
                // item whose SubId equals this item's Id; two matches worth 10 and 20 give 30.
                effectValue = ItemService.Instance.GetAllRecoverItems().Where(i => i.SubId == itemEntity.Id).Sum((item)=>item.EffectValue);
            }
            CommonComponentPrefabCache.Instance.MakeItemIcon(recoverItemIconArea.transform, itemEntity, false, false, null, true);
            recoverItemName.text = itemEntity.Name;
            // On the gem path the owned amount shown is the player's gem balance, not an item
            // quantity.
            hasQuantity.text = isGem ? playerStatusParameter.Gems.ToString() : itemEntity.Quantity.ToString();
            stLogo.SetActive(recoveryType == RecoveryItemType.ST);
            rpLogo.SetActive(!(recoveryType == RecoveryItemType.ST));

            if (recoveryType == RecoveryItemType.ST)
            {
                beforeHasCountLimit.text = playerStatusParameter.StaminaMax.ToString();
                afterHasCountLimit.text = playerStatusParameter.StaminaMax.ToString();
                // The limit labels show StaminaMax, but CountLimit caps stamina at 999, so the
                // preview may go above StaminaMax.
                informationText.text = "ST上限を超える場合、上限を超えて回復します\n<color=red>※STは「999」を超えて回復することはできません</color>";
            }
            else
            {
                beforeHasCountLimit.text = playerStatusParameter.RaidPointMax.ToString();
                afterHasCountLimit.text = playerStatusParameter.RaidPointMax.ToString();
                informationText.text = "<color=red>※RP上限を超えて回復することはできません</color>";
            }
            minusButton.OnCancel((_) =>
            {
                Counter(-1);
            });
            plusButton.OnClick(_ =>
            {
                Counter(1);
            });
            // Both step buttons also get continue-count handlers that step by one, each with its
            // own system sound.
            minusButton.OnContinueCountClick((_) =>
            {
                Counter(-1);
            }, SystemSE.Cancel);
            plusButton.OnContinueCountClick((_) =>
            {
                Counter(1);
            }, SystemSE.Button);

            // Min and max set the count directly, then call Counter(0) to refresh the labels
            // without stepping.
            minButton.OnClick(_ =>
            {
                countValue = 1;
                Counter(0);
            });
            maxButton.OnClick(_ =>
            {
                countValue = CountLimit();
                Counter(0);
            });
            cancelButton.OnClick(_ =>
            {
                closeDialog();
            });
            okButton.OnClick(async _ =>
            {
                await ExeOkButton();
            });

            // Counter(0) renders the initial state for a count of 1.
            Counter(0);
        }

        /// <summary>
        /// カウンター操作
        /// </summary>
        private void Counter(int addCount)
        {
            countValue += addCount;
            var maxCountValue = CountLimit();

            // The button states are computed from the stepped value, before the clamps below are
            // applied.
            minusButton.interactable = selectLowerLimit < countValue;
            minButton.interactable = 1 < countValue;
            plusButton.interactable = countValue < maxCountValue;
            maxButton.interactable = countValue < maxCountValue;

            // When the count falls below the lower limit, it is reset and the method returns
            // early, so the labels keep their previous values.
            if (countValue < selectLowerLimit)
            {
                countValue = selectLowerLimit;
                return;
            }
            // A count above the maximum goes back by one, which undoes a single +1 step.
            if (countValue > maxCountValue)
            {
                countValue--;
            }

            var player = HomeService.Instance.GetCachedHomeStatusParameter();
            // On the gem path the count label shows the gem cost: a count of 3 at 5 gems each
            // shows "15".
            count.text = isGem? (countValue * GameConfig.Data.RequiredGemsToRecoverStamina).ToString() :countValue.ToString();

            if (recoveryType == RecoveryItemType.ST)
            {
                beforeHasCount.text = player.Stamina.ToString();
                // The ST preview has no cap: stamina 50, effect 30 and count 2 show 110.
                afterHasCount.text = (player.Stamina + countValue * effectValue).ToString();
            }
            else
            {
                beforeHasCount.text = player.RaidPoint.ToString();
                // The RP preview is capped: RP 40, max 100, effect 25 and count 3 give 115, so it
                // shows 100.
                afterHasCount.text = (player.RaidPoint + countValue * effectValue > player.RaidPointMax)? player.RaidPointMax.ToString() : (player.RaidPoint + countValue * effectValue).ToString();
            }
        }

        /// <summary>
        /// 回復回数の上限
        /// </summary>
        /// <returns>回復回数</returns>
        private int CountLimit()
        {
            // The result is the smallest of three limits: the counts that still fit the stat, a
            // fixed count cap, and the counts the player can pay for.
            var player = HomeService.Instance.GetCachedHomeStatusParameter();
            int stLimit;
            if (recoveryType == RecoveryItemType.ST)
            {
                // ST room up to 999 is divided with rounding down: stamina 900 and effect 30 give
                // 99 / 30 = 3.
                stLimit = 999 - player.Stamina;
                stLimit = stLimit / effectValue;
            }
            else
            {
                stLimit = player.RaidPointMax - player.RaidPoint;
                stLimit = stLimit / effectValue;
                // RP rounds up, which allows one final use that passes the cap: max 100, RP 40 and
                // effect 25 give 60 / 25 = 2 with remainder 10, so the limit is 3.
                if ((player.RaidPointMax - player.RaidPoint) % effectValue != 0)
                {
                    stLimit += 1;
                }
            }

            int itemLimit;
            int quantity;
            if (isGem)
            {
                // Gem counts are capped at 99 and at the whole number of recoveries the gem
                // balance pays for. Item counts are capped at 9999 and at the quantity owned.
                itemLimit = 99;
                quantity = player.Gems / GameConfig.Data.RequiredGemsToRecoverStamina;
            }
            else
            {
                itemLimit = 9999;
                quantity = itemEntity.Quantity;
            }

            // Example: stat limit 3, cap 9999 and quantity 2 return 2.
            return Math.Min(Math.Min(stLimit, itemLimit), quantity);
        }

        /// <summary>
        /// OKボタンの処理
        /// </summary>
        private async Task ExeOkButton()
        {
            var playerStatusParameter = HomeService.Instance.GetCachedHomeStatusParameter();

            // Gem payment asks for confirmation first. Declining returns with nothing spent and
            // the dialog still open.
            if (isGem)
            {
                var result = await sceneModel.View.ShowConfirmDialogAsync(title, recoveryConfirmationGemPrefab.gameObject, (obj, __, ___) =>
                {
                    obj.GetComponent<RecoveryConfirmationGemPanel>().Initialize(countValue);
                });
                if (!result)
                {
                    return;
                }
            }
            totalEffectValue = countValue * effectValue;
            // When the RP would exceed its max, the player confirms, and the overflow is removed
            // from the reported total. RP 40, max 100, effect 25 and count 3 give 75 − 15 = 60.
            if (recoveryType == RecoveryItemType.RP && playerStatusParameter.RaidPoint + countValue * effectValue > playerStatusParameter.RaidPointMax)
            {
                var result = await sceneModel.View.ShowConfirmDialogAsync(title, recoveryConfirmationRaidPointPrefab.gameObject, (obj, __, ___) =>
                {
                    obj.GetComponent<RecoveryConfirmationRaidPointPanel>().Initialize(itemEntity.Name);
                });
                if (!result)
                {
                    return;
                }
                var overFlow = playerStatusParameter.RaidPoint + countValue * effectValue - playerStatusParameter.RaidPointMax;
                totalEffectValue = (countValue * effectValue) - overFlow;
            }

            ItemUsageState state;
            try
            {
                if (isGem)
                {
                    state = await ItemService.Instance.RecoverStaminaByGem(countValue);
                }
                else
                {
                    state = await ItemService.Instance.UseRecoveryItem(itemEntity.ItemType, itemEntity.Id, countValue);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
                return;
            }

            // The outcome message is awaited before the callback runs and the dialog closes.
            await ShowRecoverMessage(state);

            callBack();
            // In the DearEvent scene the ItemModel is also refreshed.
            if (sceneModel.Loader.CurrentScene == SceneFlag.DearEvent)
            {
                sceneModel.FindModel<ItemModel>().Refresh();
            }
            closeDialog();
        }

        /// <summary>
        /// ST/RP回復完了メッセージ表示
        /// </summary>
        /// <param name="state">状態</param>
        private async Task ShowRecoverMessage(ItemUsageState state)
        {
            var head = "確認";
            // A successful use shows the result panel with the count and the total actually
            // restored. Every other state maps to a fixed message in a plain dialog, and that
            // dialog is not awaited.
            if (state == ItemUsageState.Ok)
            {
                await sceneModel.View.ShowMessageDialogAsync(head, recoveryResultPrefab.gameObject, (obj, close) =>
                {
                    obj.GetComponent<RecoveryResultPanel>().Initialize(recoveryType, itemEntity, countValue, totalEffectValue);
                });
            }
            else
            {
                string message;
                switch (state)
                {
                    case ItemUsageState.IsFullST:
                        message = "STは既に上限まで回復しています";
                        break;
                    case ItemUsageState.IsFullRP:
                        message = "RPは既に上限まで回復しています";
                        break;
                    case ItemUsageState.UsageLimitExceeded:
                        message = "アイテムの使用期限が過ぎています。";
                        break;
                    default:
                        message = "回復できませんでした";
                        break;
                }
                sceneModel.View.ShowMessageDialog(head, message);
            }
        }
    }
}
