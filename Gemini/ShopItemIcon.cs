/*
 * Fills one shop product card from a ShopItemEntity. The name, price text and button label are
 * chosen by payment method, and the icon is chosen by item type. After that come expansion limits,
 * time-limited products and exchange materials. Each stage may hide or lock the button deployed at
 * the start, and Bind finally forwards its clicks to OnClick. For exchanges, one
 * ExchangeMaterialIcon is created per required item, and their IsSatisfied values decide whether
 * the button stays usable.
 */
using System;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Money;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ShopItemIcon : IconBase
    {
        [SerializeField] private GameObject iconArea;
        [SerializeField] private Text itemName;
        [SerializeField] private Text description;
        [SerializeField] private Text price;
        [SerializeField] private Button expansionLimitMessageButton;
        [SerializeField] private Text buttonText;
        [SerializeField] private RectTransform materialsArea;
        [SerializeField] private ExchangeMaterialIcon exchangeMaterialIcon;
        [SerializeField] private ButtonHolderMediumWide buttonHolder;

        [SerializeField] private GameObject nHourProductObject;
        [SerializeField] private Button nHourProductButton;
        [SerializeField] private GameObject nHourProductRemainingTimeDayObject;
        [SerializeField] private Text nHourProductRemainingTimeDay;
        [SerializeField] private GameObject nHourProductRemainingTimeHourObject;
        [SerializeField] private Text nHourProductRemainingTimeHour;
        [SerializeField] private GameObject nHourProductRemainingTimeMinuteObject;
        [SerializeField] private Text nHourProductRemainingTimeMinute;
        
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Sprite defaultBackground;
        [SerializeField] private Sprite nHourProductBackground;

        /// <summary>
        /// Button deployed by buttonHolder in Initialize. It is null until then, so
        /// SwitchButtonState needs Refresh to have run first.
        /// </summary>
        private Button _button;

        /// <summary>
        /// Read at click time by both the buy button and the time-limited product button, so it can
        /// be assigned after Refresh.
        /// </summary>
        public Action OnClick { get; set; }

        public string ItemName
        {
            set { itemName.text = value; }
        }

        public string Description
        {
            set { description.text = value; }
        }

        public string Price
        {
            set { price.text = value; }
        }

        public string ButtonText
        {
            // Does nothing when no button holder is assigned.
            set { buttonHolder?.SetText(value); }
        }

        public Action OnClickForExpansionLimit { get; set; }

        // 所持数を表示するかどうか
        public bool IsItemQuantityShow { get; set; }

        /// <summary>
        /// Runs the full Initialize, so each call deploys a button and creates icons again.
        /// </summary>
        public void Refresh(ShopItemEntity shopItem)
        {
            Initialize(shopItem);
        }

        private void Initialize(ShopItemEntity shopItem)
        {
            // The button is deployed first because the payment, expansion and exchange stages
            // below disable or hide it.
            _button = buttonHolder.Deploy();
            // Shown as "name × quantity", e.g. "Potion × 3"; TORVATRA point items show the name alone.
            string displayName = string.Format("{0} × {1}", shopItem.ItemName, shopItem.Quantity);
            Description = shopItem.Description;
            backgroundImage.sprite = defaultBackground;

            // The exchange case leaves the price text alone; the exchange stage further down may
            // set it.
            switch (shopItem.PaymentMethodType)
            {
                case ShopPaymentMethodType.FreeGem:
                case ShopPaymentMethodType.ChallengeCurrency:
                    Price = "冥霊石 " + shopItem.Price.ToString() + " 個";
                    ButtonText = "購入する";

                    // ボタンの死活チェック
                    int haveGems = 0;
                    // Paid gems always count, and free gems count only for FreeGem. With 50 paid,
                    // 100 free and a price of 120, FreeGem has 150 and stays enabled, while
                    // ChallengeCurrency has 50 and is locked.
                    MoneyEntity moneyEntity = GeServerAgent.ServerProvider.Model.Money.GetMoneyEntity();
                    haveGems += moneyEntity.PaidGems;
                    if (shopItem.PaymentMethodType == ShopPaymentMethodType.FreeGem)
                    {
                        // 無料ジェムで支払うとき
                        haveGems += moneyEntity.FreeGems;
                    }

                    if (haveGems < shopItem.Price)
                    {
                        // 買えないから買えなくする
                        _button.interactable = false;
                        buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
                    }

                    break;

                // No balance check here, so TORVATRA point items are never locked by this method.
                case ShopPaymentMethodType.Dmmpoint:
                    // This payment method replaces the name-with-quantity with the bare name,
                    // using an empty string when the name is null.
                    displayName = shopItem.ItemName ?? "";
                    Price = shopItem.Price + " DMMポイント";
                    ButtonText = "購入する";
                    break;

                case ShopPaymentMethodType.Exchange:
                default:
                    // UseNow switches the label between using and exchanging.
                    ButtonText = shopItem.UseNow ? "使用する" : "交換する";
                    break;
            }

            switch (shopItem.ItemType)
            {
                case ItemType.Unit:
                    UnitIcon unitIcon = UnitIcon.GetInstance(
                        UnitService.Instance.CreateEmptyUnitEntity(shopItem.SubId, 1, 1),
                        true, true);
                    unitIcon.IsMaxStatusCautionVisible = true;
                    unitIcon.transform.SetParent(iconArea.transform, false);

                    // Unit and guardian icons show the area at once; the default case shows it
                    // only when the image load callback fires.
                    iconArea.SetActive(true);
                    break;

                case ItemType.Guardian:
                    var guardianEntity = GuardianService.Instance.MakeGuestGuardianEntity(shopItem.SubId, 0, shopItem.PlusValue);
                    GuardianIcon guardianIcon =
                        GuardianIcon.GetInstance(
                            guardianEntity, 
                            GuardianIcon.UsingSituation.Shop);
                    guardianIcon.transform.SetParent(iconArea.transform, false);

                    iconArea.SetActive(true);
                    break;

                default:
                    BaseItemEntity equip =
                        ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);

                    // ItemIconのインスタンス生成
                    ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(iconArea.transform, equip,
                        false, true);
                    // IsItemQuantityShow must be set before Refresh, because it is copied here
                    // once.
                    itemIcon.IsItemQuantityShow = IsItemQuantityShow;

                    // アイテムを表示するかどうか
                    ItemUtil.LoadShopItemImage(itemIcon.ItemImage, shopItem,
                        () => iconArea.SetActive(true));

                    itemIcon.SetLimitedDate(equip.StartAt, equip.EndAt);

                    // When the item has a plus value, the badge is marked maxed once it reaches
                    // the accessory maximum, e.g. 3 against a maximum of 3.
                    if (shopItem.hasEquipmentPlusValue())
                    {
                        int accessoryMaxPlusValue =
                            AccessoryService.Instance.GetAccessoryMaxPlusValue(shopItem.SubId);
                        itemIcon.SetPulsValue(shopItem.PlusValue,
                            shopItem.PlusValue >= accessoryMaxPlusValue);
                        equip.PlusValue = shopItem.PlusValue;
                    }

                    break;
            }

            // Assigned after the payment switch, which may have replaced displayName.
            ItemName = displayName;

            // ここから各商品種別による特別なハンドリング
            switch (shopItem.ItemType)
            {
                // Unit拡張
                case ItemType.Expansion:
                    var expansionItem = LimitInfoService.Instance.GetExpansionItem(shopItem.SubId);
                    if (expansionItem.ExpansionType == ExpansionType.Unit)
                    {
                        // ユニット承認
                        int limit = LimitInfoService.Instance.LimitInfo.UnitCountPurchaseLimit;
                        int nowCnt = LimitInfoService.Instance.LimitInfo.UnitCountLimitByPurchase;
                        // When the unit expansion allowance is used up, e.g. a limit of 10 with a
                        // current count of 10, the buy button is hidden. A message button that
                        // calls OnClickForExpansionLimit appears in its place.
                        if (limit <= nowCnt)
                        {
                            _button.gameObject.SetActive(false);
                            buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);

                            expansionLimitMessageButton.gameObject.SetActive(true);
                            expansionLimitMessageButton.OnClick(
                                delegate { OnClickForExpansionLimit?.Invoke(); });
                        }
                    }

                    break;
                //　NHour
                default:
                    // Only time-limited products that return product data go past these checks;
                    // all other items leave the card unchanged here.
                    if (!shopItem.IsNHourProduct())
                    {
                        break;
                    }

                    var nhp = shopItem.GetNHourProduct();
                    if (nhp == null)
                    {
                        break;
                    }
                    // The normal button is hidden, and the countdown panel's own button forwards
                    // to OnClick.
                    _button.gameObject.SetActive(false);
                    backgroundImage.sprite = nHourProductBackground;
                    nHourProductObject.SetActive(true);
                    // The remaining time is recomputed every frame through a UniRx update stream
                    // on this component.
                    this.UpdateAsObservable().Subscribe(
                        _ =>
                        {
                            CountDownRemainingTime(nhp.EndAt);
                        });
                    nHourProductButton.OnClick(
                        delegate { OnClick?.Invoke(); });
                    break;
            }

            // Material icons are built only for exchange products with at least one requirement. A
            // single unmet material locks the button.
            if (shopItem.ExchangeId != 0 && 0 < shopItem.RequiredItems.Count)
            {
                bool allSatisfied = true;
                // 交換アイテム(材料)の作成
                foreach (RequiredItemEntity requiredItem in shopItem.RequiredItems)
                {
                    ExchangeMaterialIcon icon =
                        Instantiate(exchangeMaterialIcon, materialsArea);
                    icon.Initialize(requiredItem);
                    if (!icon.IsSatisfied)
                    {
                        allSatisfied = false;
                    }
                }

                // 交換できないアイテムが含まれるとき
                if (!allSatisfied)
                {
                    _button.interactable = false;
                    buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
                }

                // Materials take the place of the description, and the price text becomes the
                // remaining exchange count.
                description.gameObject.SetActive(false);
                materialsArea.gameObject.SetActive(true);

                // 残数表示関するとこ
                string count = "∞";
                // Non-resetting exchanges show infinity. Otherwise a limit of 5 with 2 bought
                // gives "残り 3 回".
                if (shopItem.CountResetType != CountResetType.NonReset)
                {
                    count = (shopItem.LimitQuantity - shopItem.BoughtCount).ToString();
                }

                Price = "残り " + count + " 回";
            }

            // 最後に、ボタンを押せるようにして終了
            Bind();
        }

        private void Bind()
        {
            // Adds a listener on each call; OnClick is looked up at click time.
            _button.OnClick(delegate { OnClick?.Invoke(); });
        }

        /// <summary>
        /// ボタンを非活性にする。(ボタンのタップが出来ない状態になる)
        /// </summary>
        /// <param name="state">true：活性化、false：非活性化</param>
        public void SwitchButtonState(bool state)
        {
            _button.interactable = state;
            // The time-limited button is changed only while it is active and enabled.
            if (nHourProductButton.IsActive())
            {
                nHourProductButton.interactable = state;
            }
        }

        protected override void OnSelect()
        {
            // noimp
        }

        protected override void OnUnselect()
        {
            // noimp
        }
        
        private void CountDownRemainingTime(DateTime endAt)
        {
            // Only the largest non-zero unit is shown. 1 day 5 hours shows 1 in the day field, and
            // 3 hours 40 minutes shows 3 in the hour field. Under a minute, or past the end time,
            // shows 0 minutes.
            var remainingTimeSpan = endAt - GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            if (remainingTimeSpan.Days > 0)
            {
                nHourProductRemainingTimeDay.text = string.Format("{0}", remainingTimeSpan.Days);
                nHourProductRemainingTimeDayObject.SetActive(true);
                nHourProductRemainingTimeHourObject.SetActive(false);
                nHourProductRemainingTimeMinuteObject.SetActive(false);
            }
            else if (remainingTimeSpan.Hours > 0)
            {
                nHourProductRemainingTimeHour.text = string.Format("{0}", remainingTimeSpan.Hours);
                nHourProductRemainingTimeDayObject.SetActive(false);
                nHourProductRemainingTimeHourObject.SetActive(true);
                nHourProductRemainingTimeMinuteObject.SetActive(false);
            }
            else if (remainingTimeSpan.Minutes > 0)
            {
                nHourProductRemainingTimeMinute.text = string.Format("{0}", remainingTimeSpan.Minutes);
                nHourProductRemainingTimeDayObject.SetActive(false);
                nHourProductRemainingTimeHourObject.SetActive(false);
                nHourProductRemainingTimeMinuteObject.SetActive(true); 
            }
            else
            {
                nHourProductRemainingTimeMinute.text = "0";
                nHourProductRemainingTimeDayObject.SetActive(false);
                nHourProductRemainingTimeHourObject.SetActive(false);
                nHourProductRemainingTimeMinuteObject.SetActive(true);
            }
        }
    }
}
