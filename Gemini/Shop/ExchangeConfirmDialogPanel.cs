/*
 * Draws the exchange or use confirmation for one shop item and lets the player pick a quantity.
 * Refresh shows the item's icon and name and builds one material icon per required item. It then
 * sets the count through Counter, which keeps the count between 1 and 9999, within any purchase
 * limit, and within what the materials allow. Bind is called from OnPanelDeploy and connects the
 * count, cancel and OK buttons. The OK button passes the item and CountValue to the callback
 * before hiding the parent dialog. _param is set by Refresh and read by every handler, so Refresh
 * must run before any button is pressed.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using GeServerAgent;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    /// <summary>
    /// ダイアログのパネル部分(表示部分)
    /// </summary>
    public class ExchangeConfirmDialogPanel : DialogPanelBase<ExchangeConfirmDialog, ExchangeConfirmDialog.ShowParameterType>
    {
        #region UnitySerializeField

        [SerializeField] private GameObject exchangeItemIconArea;
        [SerializeField] private Text exchangeItemName;
        [SerializeField] private Text exchangeItemDescription;
        [SerializeField] private RectTransform materialArea;
        [SerializeField] private ExchangeConfirmMaterialIcon materialIcon;
        [SerializeField] private Button plusButton;
        [SerializeField] private Button MinusButton;
        [SerializeField] private Button maxButton;
        [SerializeField] private Button minButton;
        [SerializeField] private Text Count;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button okButton;
        [SerializeField] private Text okText;

        #endregion

        #region private変数

        /// <summary>
        /// This is the quantity the player picks. It is passed to OnClickOk and to every material
        /// icon's Refresh.
        /// </summary>
        private int CountValue;
        /// <summary>
        /// Refresh adds to this list, and Counter and LimitCounter walk it to update each material
        /// icon for the current count.
        /// </summary>
        private List<ExchangeConfirmMaterialIcon> exchangeMaterialIconList = new List<ExchangeConfirmMaterialIcon>();
        private ExchangeConfirmDialog.ShowParameterType _param;

        #endregion

        /// <summary>
        /// アイテム
        /// </summary>
        public Action<ShopItemEntity, int> OnClickOk { get; set; }

        /// <inheritdoc />
        public override bool UseDialogFrame { get { return true; } }

        /// <summary>
        /// 再描画
        /// </summary>
        /// <param name="param"></param>
        public async void Refresh(ExchangeConfirmDialog.ShowParameterType param)
        {
            // The parameters are stored first because Counter and LimitCounter, and later button
            // presses, read the shop item through _param.
            _param = param;
            OnClickOk = _param.OnClickOk;
            var shopItem = _param.shopItemEntity;
            exchangeItemName.text = shopItem.ItemName;
            exchangeItemDescription.text = shopItem.Description;

            // Units and guest guardians get their own icon types. Every other item type goes
            // through the common item icon path.
            switch (shopItem.ItemType)
            {
                //ユニット
                case ItemType.Unit:
                    {
                        // This builds an empty unit entity from SubId only to draw its icon.
                        // Unlike the guardian branch, no plus value is applied.
                        var copyUnit = UnitService.Instance.CreateEmptyUnitEntity(shopItem.SubId, 0, 1);
                        var unitIcon = UnitIcon.GetInstance(copyUnit, true, true);
                        unitIcon.transform.SetParent(exchangeItemIconArea.transform, false);
                        exchangeItemIconArea.SetActive(true);
                        break;
                    }
                //ガーディアン
                case ItemType.GuestGuardian:
                    {
                        // The guest guardian entity carries the shop item's PlusValue, so the icon
                        // shows the offered enhancement.
                        var guardianEntity = GuardianService.Instance.MakeGuestGuardianEntity(shopItem.SubId, 0, shopItem.PlusValue);
                        var guardianIcon = GuardianIcon.GetInstance(guardianEntity, GuardianIcon.UsingSituation.Shop);
                        guardianIcon.transform.SetParent(exchangeItemIconArea.transform, false);
                        exchangeItemIconArea.SetActive(true);
                        break;
                    }
                default:
                    {
                        var item = ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);
                        // In this branch the icon area is made active only from the image-load
                        // callback, not right away as in the other two branches.
                        var itemicon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(exchangeItemIconArea.transform, item, isSetLimitedDate: false, isClickDetailTransition: true);

                        ItemUtil.LoadShopItemImage(
                            itemImage: itemicon.ItemImage,
                            shopItem: shopItem,
                            loadFinishAction: () =>
                            {
                                exchangeItemIconArea.SetActive(true);
                            });
                        itemicon.SetLimitedDate(item.StartAt, item.EndAt);
                        // The plus marker is drawn as maxed when the item's PlusValue is at or
                        // above the accessory maximum. For example, a maximum of 5 with PlusValue
                        // 5 passes true.
                        if (shopItem.hasEquipmentPlusValue())
                        {
                            // アクセサリーなどプラス値の場合
                            var accessoryMaxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(shopItem.SubId);
                            itemicon.SetPulsValue(shopItem.PlusValue, accessoryMaxPlusValue <= shopItem.PlusValue);
                        }
                        break;
                    }
            }
            //装備プラス値代入
            if (ShopService.UsePlusValueItemTypeList.Contains(shopItem.ItemType) && 0 < shopItem.PlusValue)
            {
                // For plus-value item types with a positive PlusValue, the name gets a prefix,
                // such as "(+3)" followed by the item name. The prefix is skipped at zero.
                exchangeItemName.text = string.Format("(+{0}){1}", shopItem.PlusValue, shopItem.ItemName);
            }


            //必要な素材アイテム表示
            foreach (var requiredItem in shopItem.RequiredItems)
            {
                // For each required material, this looks up the master item and creates one icon
                // under materialArea from the materialIcon template.
                var baseItem = ServerProvider.Model.Item.GetMasterItem(requiredItem.RequiredItemType, requiredItem.RequiredSubId);
                var materialIconInstance = UnityEngine.Object.Instantiate(materialIcon, materialArea);
                materialIconInstance.Initialize(requiredItem, baseItem);
                exchangeMaterialIconList.Add(materialIconInstance);
            }

            // An item to be used right away is fixed at a count of 1. All four count buttons are
            // disabled, and Counter and LimitCounter return at once for such items.
            if (shopItem.UseNow)
            {
                plusButton.interactable = false;
                MinusButton.interactable = false;
                maxButton.interactable = false;
                minButton.interactable = false;
                CountValue = 1;
                okText.text = "使用する";
                Title = "使用確認";
            }
            else
            {
                okText.text = "交換する";
                Title = "交換確認";
            }



            // This asks for one step up. For a UseNow item the call returns without changing
            // anything, so CountValue stays at the 1 set above.
            Counter(1);
            Count.text = CountValue.ToString();
        }

        /// <summary>
        /// ボタンをBind
        /// </summary>
        /// <param name="model"></param>
        private void Bind(SceneModel model)
        {
            // 数量-ボタン
            MinusButton.OnCancel(button =>
            {
                Counter(-1);
            });

            // 数量+ボタン
            plusButton.OnClick(button =>
            {
                Counter(1);
            });

            // 最大数
            maxButton.OnClick(button =>
            {
                LimitCounter(true);
            });

            // 最低数
            minButton.OnCancel(button =>
            {
                LimitCounter(false);
            });

            // Both minus handlers step the count down by one. This one is registered through
            // OnContinueCountClick with SystemSE.Cancel as an extra argument.
            MinusButton.OnContinueCountClick(button =>
            {
                Counter(-1);
            },
             SystemSE.Cancel);

            plusButton.OnContinueCountClick(button =>
            {
                Counter(1);
            });

            cancelButton.OnCancel(button =>
            {
                _parentDialog.Hide();
            });

            // 決定ボタン
            okButton.OnClick(button =>
            {
                // The callback gets the entity and the current count before the dialog hides.
                // Hiding can lead to OnPanelUndeploy, which clears _param and OnClickOk.
                OnClickOk?.Invoke(_param.shopItemEntity, CountValue);
                _parentDialog.Hide();
            });
        }

        /// <summary>
        /// 数量を増減する
        /// </summary>
        /// <param name="addCount"></param>
        private void Counter(int addCount)
        {
            // A use-now item keeps its fixed count of 1, so no step is applied.
            if (_param.shopItemEntity.UseNow)
            {
                return;
            }

            // The button states are set from the raw sum before clamping. For example, 1 plus -1
            // gives 0, which disables minus and min before the value is reset to 1.
            CountValue += addCount;
            MinusButton.interactable = 1 < CountValue;
            plusButton.interactable = CountValue < 9999;
            minButton.interactable = 1 < CountValue;
            maxButton.interactable = CountValue < 9999;

            // The early returns here and in the limit clamp below skip the material refresh and
            // the label update for that step.
            if (CountValue < 1)
            {
                CountValue = 1;
                return;
            }
            else if (9999 < CountValue)
            {
                CountValue = 9999;
                return;
            }

            // LimitCount 制限数
            var zanCount = _param.shopItemEntity.LimitQuantity - _param.shopItemEntity.BoughtCount;
            // CountResetType.Unlimited = 購入制限無し
            if (_param.shopItemEntity.CountResetType != CountResetType.Unlimited && zanCount < CountValue)
            {
                // Remaining purchases are LimitQuantity minus BoughtCount. With a limit of 5 and 3
                // already bought, 2 remain, and a count of 3 is cut back to 2. The cut applies
                // only when CountResetType is not Unlimited.
                CountValue = zanCount;
                return;
            }
            else if (zanCount == CountValue)
            {
                //制限数に到達している場合
                plusButton.interactable = false;
                // This branch is reached whenever the count equals the remaining amount, including
                // for Unlimited items. At that point plus and max are disabled.
                maxButton.interactable = false;
            }

            // Each material icon is refreshed for the new count. If any icon reports it is not
            // satisfied, plus and max are disabled so the count cannot grow further.
            foreach (var material in exchangeMaterialIconList)
            {
                // CountValue = 増やす数
                material.Refresh(CountValue);
                if (!material.IsSatisfied)
                {
                    // 素材アイテムが条件に満たないので
                    plusButton.interactable = false;
                    maxButton.interactable = false;
                }
            }


            // 数量
            Count.text = CountValue.ToString();
        }

        /// <summary>
        /// 最大数最低数
        /// </summary>
        /// <param name="isMax"></param>
        private void LimitCounter(bool isMax)
        {
            if (_param.shopItemEntity.UseNow)
            {
                return;
            }

            // The max path starts from 9999 and then lowers the count by the purchase limit and by
            // each material's possession. The min path starts from 1.
            if (isMax)
            {
                // 最大数
                CountValue = 9999;
                plusButton.interactable = false;
                MinusButton.interactable = true;
                maxButton.interactable = false;
                minButton.interactable = true;
            }
            else
            {
                // 最低数
                CountValue = 1;
                MinusButton.interactable = false;
                plusButton.interactable = true;
                maxButton.interactable = true;
                minButton.interactable = false;
            }

            // LimitCount 制限数
            var zanCount = _param.shopItemEntity.LimitQuantity - _param.shopItemEntity.BoughtCount;
            // CountResetType.Unlimited = 購入制限無し
            if (_param.shopItemEntity.CountResetType != CountResetType.Unlimited && zanCount < CountValue)
            {
                // With a limit of 10 and 4 bought, max sets the count to 6. Items whose reset type
                // is Unlimited skip this cut.
                CountValue = zanCount;
            }

            foreach (var requiredItem in _param.shopItemEntity.RequiredItems)
            {
                // The check uses <=. Holding 30 with a price of 10 and a count of 3 satisfies it
                // and recomputes to 3, so the count is unchanged.
                if (requiredItem.PossessionQuantity <= (requiredItem.Price * CountValue))
                {
                    // The count becomes what the held quantity pays for, using integer division
                    // after the int cast. Holding 25 at a price of 10 gives 2. Holding less than
                    // one price, such as 5 at 10, gives 0.
                    CountValue = (int)requiredItem.PossessionQuantity / requiredItem.Price;
                }
            }

            // Material icons are refreshed without reading IsSatisfied, so the button states set
            // above stay as they are.
            foreach (var material in exchangeMaterialIconList)
            {
                // CountValue = 増やす数
                material.Refresh(CountValue);
            }

            Count.text = CountValue.ToString();
        }

        /// <inheritdoc />
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Buttons are wired once per deploy. Refresh can be called several times later without
            // adding handlers again.
            Bind(deployer.SceneModel);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override void OnPanelUndeploy()
        {
            // 一般的にはボタンを何もしていないパネルを閉じたら元の状態に戻す。
            _param = null;
            // Clearing the callback means a deploy that reuses this panel without a new Refresh
            // has no OK handler left from the previous item.
            OnClickOk = null;
        }

    }
}
