/*
 * Displays one item as a list icon: its image, a background and frame chosen by rarity, its
 * quantity, new and paid markers, and the time left on a limited-period item. Initialize registers
 * the click and long-click handlers through Bind and then calls Refresh, which fills the visuals
 * from an IItemEntity. Later calls to Refresh alone update the icon without registering the
 * handlers again. Rarity comes first from a static table shared by all icons, then from the
 * entity, then from the caller's fallback, and finally defaults to Gold. The other public methods
 * switch individual overlays (needed count, effect, favorite, bonus, plus value), and Refresh does
 * not reset any of them.
 */
using System;
using System.Collections.Generic;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// いわゆるアイテム一覧画面にあるアイコン
    /// </summary>
    public class ItemIcon : IconBase
    {
        /// <summary>
        /// Built on the first GetRarity call and shared by every ItemIcon; an item type listed here
        /// always gets this rarity, whatever rarity its entity carries.
        /// </summary>
        private static Dictionary<ItemType, Rarity> rarityOf;

        [SerializeField]
        Image itemImage;

        [SerializeField]
        Image background;

        [SerializeField]
        Image frame;

        [SerializeField]
        GameObject newIcon;

        [SerializeField]
        Text quantityText;

        [SerializeField]
        Text necessaryText;

        [SerializeField]
        Text effectText;

        [SerializeField]
        Image favoliteIcon;

        [SerializeField]
        Text plusValueText;

        [SerializeField]
        GameObject acquisitionIconRoot;

        [SerializeField]
        Image eventIcon;

        [SerializeField]
        Image bonusIcon;

        [SerializeField]
        ItemSimpleDetailContent itemSimpleDetailContent;

        [SerializeField]
        Text itemLimitedDateText;

        [SerializeField]
        Image paidIcon;

        /// <summary>
        /// The long-click handler reads this when the click happens, so changing IsLongClickable
        /// after Bind still takes effect.
        /// </summary>
        private bool _isLongClickable;

        public ItemType ItemType { get; set; }

        public IItemEntity ItemEntity { get; set; }//new ユーザーが所持する、ないしはゲストとして扱うアイテムインスタンスを含むことがある

        public Image ItemImage
        {
            get { return this.itemImage; }
        }

        public Image Background
        {
            get { return this.background; }
        }

        public Image Frame
        {
            get { return this.frame; }
        }

        public Image BonusIcon
        {
            get { return this.bonusIcon; }
        }

        /// <summary>
        /// Passed only to the detail dialog's content; it does not affect quantityText on the icon
        /// itself.
        /// </summary>
        public bool IsItemQuantityShow { get; set; }

        /// <summary>
        /// When 365 or more whole days remain, the limited-date text is hidden instead of shown.
        /// </summary>
        private const int EXPIRATION_MAX_DAYS = 365;

        /// <summary>
        /// Invoked with the ItemEntity current at click time, so it follows later Refresh calls.
        /// </summary>
        public Action<IItemEntity> OnClick { get; set; }

        public bool IsLongClickable
        {
            get { return this._isLongClickable; }
            set { this._isLongClickable = value; }
        }

        public void Refresh(IItemEntity itemEntity, bool visibleNew = false, bool buttonEnabled = true,
            Rarity? fallbackRarity = null, bool isSetLimitedDate = true)
        {
            // A null entity only logs, so the icon keeps whatever it showed before.
            if (itemEntity == null)
            {
                GeLogger.Error("ItemIcon.Refresh itemEntity is null");
                return;
            }
            IconButton.enabled = buttonEnabled;
            ItemEntity = itemEntity;
            // The new marker needs both the entity to report new and the caller to ask for it.
            newIcon.gameObject.SetActive(itemEntity.IsNew() && visibleNew);
            // The paid icon is optional in the prefab, so it is null-checked before use.
            if (paidIcon != null)
            {
                paidIcon.gameObject.SetActive(ItemType.Paid == itemEntity.ItemType);
            }

            ItemUtil.LoadItemImage(itemImage, itemEntity);

            // Only the text is set here; its visibility is left to ShowItemQuantity and is not
            // restored after the sprite-only Refresh hides it.
            quantityText.text = $"×{ItemEntity.Quantity}";

            // GetRarity and RefreshBackgroundAndFrame read ItemEntity, so they must run after it
            // is assigned above.
            RefreshBackgroundAndFrame(GetRarity(fallbackRarity));
            if (isSetLimitedDate)
            {
                SetLimitedDate(itemEntity.StartAt, itemEntity.EndAt);
            }
            else
            {
                itemLimitedDateText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows a bare sprite with ItemUtil's rarity art, disables the button and clears
        /// ItemEntity; the limited date and paid icon are left as they were.
        /// </summary>
        public void Refresh(Sprite itemImage, Rarity rarity)
        {
            this.itemImage.sprite = itemImage;
            background.sprite = ItemUtil.GetBack(rarity);
            frame.sprite = ItemUtil.GetFrame(rarity);
            IconButton.enabled = false;
            ItemEntity = null;
            newIcon.gameObject.SetActive(false);
            this.quantityText.gameObject.SetActive(false);
            this.plusValueText.gameObject.SetActive(false);
        }

        public void Initialize(IItemEntity itemEntity, bool visibleNew = false, bool buttonEnabled = true,
            Rarity? fallbackRarity = null, bool isSetLimitedDate = true)
        {
            // Bind must run before Refresh so that the first clicks already reach the handlers.
            Bind();
            Refresh(itemEntity, visibleNew, buttonEnabled, fallbackRarity, isSetLimitedDate);
        }

        void Bind()
        {
            // Both lambdas read their fields at click time, not at bind time.
            this.IconButton.OnClick(_ => OnClick?.Invoke(ItemEntity));
            this.IconButton.OnLongClick(_ =>
            {
                if (!this._isLongClickable)
                {
                    return;
                }

                ShowItemDetailDialog();
            });
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Shows "required/possession", for example 3 and 5 give "3/5" in the (255,255,255) color,
        /// while 6 and 5 give "6/5" in the (255,0,0) color.
        /// </summary>
        public void SetItemNecessary(int required, int posession)
        {
            if (required > posession)
            {
                this.necessaryText.color = new Color(255, 0, 0);
            }
            else
            {
                this.necessaryText.color = new Color(255, 255, 255);
            }
            this.necessaryText.text = string.Format("{0}/{1}", required, posession);
            this.necessaryText.gameObject.SetActive(true);
        }

        public void ShowItemQuantity(bool isShow = true)
        {
            this.quantityText.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// Selecting or unselecting has no visual effect on this icon.
        /// </summary>
        protected override void OnSelect()
        {
            return;
        }

        protected override void OnUnselect()
        {
            return;
        }

        public void HideNewIcon()
        {
            this.newIcon.gameObject.SetActive(false);
        }

        public void ShowFavoliteIcon()
        {
            this.favoliteIcon.gameObject.SetActive(true);
        }

        public void ShowBonusIcon()
        {
            this.bonusIcon.gameObject.SetActive(true);
        }

        public void ShowItemEffect(int value)
        {
            this.effectText.text = string.Format("+{0}", value);
            this.effectText.gameObject.SetActive(true);
        }

        public void SetLimitedDate(DateTime? startDate, DateTime? endDate)
        {
            // If either date is missing, the text is left exactly as it was.
            if (!startDate.HasValue || !endDate.HasValue) return;
            // Server time is used, so the device clock does not affect the result.
            var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;

            // A time before the start is treated as expired, just like a time after the end.
            if (now < startDate || endDate < now)
            {
                itemLimitedDateText.text = "期限切れ";
                itemLimitedDateText.gameObject.SetActive(true);
                return;
            }

            TimeSpan remainingTime = endDate.Value - now;
            if (remainingTime.Days >= EXPIRATION_MAX_DAYS)
            {
                itemLimitedDateText.gameObject.SetActive(false);
                return;
            }

            var remainingDateStr =  string.Empty;
            // Only the largest nonzero whole unit is shown: 2 days 5 hours gives "残り2日", 3 hours
            // 20 minutes gives "残り3時間", and under a minute gives "残り0分".
            if (remainingTime.Days > 0)
            {
                remainingDateStr = $"{remainingTime.Days}日";
            }
            else if (remainingTime.Hours > 0)
            {
                remainingDateStr = $"{remainingTime.Hours}時間";
            }
            else
            {
                remainingDateStr = $"{remainingTime.Minutes}分";
            }
            itemLimitedDateText.text = "残り" + remainingDateStr;
            itemLimitedDateText.gameObject.SetActive(true);
        }

        public void ShowItemDetailDialog()
        {
            // The dialog is built from itemSimpleDetailContent, and the setup callback receives
            // the instance p. It prefers ItemService's copy of the item, found by type and id, and
            // falls back to ItemEntity, which must therefore be non-null.
            GameObject.FindObjectOfType<SceneModel>().View.ShowMessageDialog(
                "アイテム詳細", itemSimpleDetailContent.gameObject,
                () =>
                {
                },
                (p, close) =>
                {
                    var itemDetail = p.GetComponent<ItemSimpleDetailContent>();
                    var item = ItemService.Instance.GetItem(ItemEntity.ItemType, ItemEntity.Id);
                    if (item == null)
                    {
                        itemDetail.Show(ItemEntity, IsItemQuantityShow);
                        return;
                    }

                    itemDetail.Show(item, IsItemQuantityShow);
                }
            );
        }

        public void SetImageColor(Color color)
        {
            itemImage.color = color;
            background.color = color;
            frame.color = color;
            // The limited-date text is tinted only if it is active now, so text shown later keeps
            // its earlier color.
            if (itemLimitedDateText.gameObject.activeSelf)
            {
                itemLimitedDateText.color = color;
            }
        }

        public void SetPulsValue(int plusValue, bool isMax = true)
        {
            this.plusValueText.text = "+" + plusValue.ToString();
            // When isMax is true, the current outline style is left unchanged.
            if (!isMax)
            {
                TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBrown, this.plusValueText);
            }

            this.plusValueText.gameObject.SetActive(true);
        }

        private Rarity GetRarity(Rarity? fallbackRarity)
        {
            if (rarityOf == null)
            {
                rarityOf = new Dictionary<ItemType, Rarity>
                {
                    {ItemType.Potion, Rarity.Bronze},
                    {ItemType.Gem, Rarity.Gold},
                    {ItemType.Paid, Rarity.Gold},
                    {ItemType.FriendPoint, Rarity.Bronze},
                    {ItemType.SkillMaterial, Rarity.Gold},
                    {ItemType.CreateMasterMaterial, Rarity.Bronze},
                    {ItemType.DisassembleMasterMaterial, Rarity.Bronze},
                };
            }

            // For example, Potion always gives Bronze, while an unlisted type with a null entity
            // rarity and no fallback gives Gold.
            if (!rarityOf.ContainsKey(ItemEntity.ItemType))
            {
                return ItemEntity.Rarity ?? fallbackRarity ?? Rarity.Gold;
            }

            return rarityOf[ItemEntity.ItemType];
        }

        private void RefreshBackgroundAndFrame(Rarity rarity)
        {
            // Equipment-type items take their sprites from IconRaritySet, and all other types take
            // them from ItemUtil.
            if (ItemUtil.IsItemTypeEquipmentIcon(ItemEntity.ItemType))
            {
                background.sprite = IconRaritySet.GetBack(rarity);
                frame.sprite = IconRaritySet.GetFrame(rarity);
            }
            else
            {
                background.sprite = ItemUtil.GetBack(rarity);
                frame.sprite = ItemUtil.GetFrame(rarity);
            }
        }

        public void ShowPaidIcon(bool isShow)
        {
            // The paid icon is optional, so this does nothing when it is absent.
            if (paidIcon != null)
            {
                this.paidIcon.gameObject.SetActive(isShow);
            }
        }
    }
}
