/*
 * Shows a gem or expansion purchase in one of two modes chosen by IsConfirm. In confirm mode,
 * Refresh shows the price, the player's total gems, and the holding before and after. The OK
 * button then calls the callback and hides the dialog. In result mode, the same before and after
 * amounts appear in the result area and the cancel button is hidden. The callback then runs from
 * OnPanelUndeploy when the panel closes, not from the button. Bind is attached once in
 * OnPanelDeploy and reads _param, so Refresh must run before any button is pressed.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using GeServerAgent;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    /// <summary>
    /// ダイアログのパネル部分(表示部分)
    /// </summary>
    public class GemAndExpantionShopDialogPanel : DialogPanelBase<GemAndExpantionShopDialog, GemAndExpantionShopDialog.ShowParameterType>
    {
        #region UnitySerializeField
        [SerializeField] private Text itemName;
        [SerializeField] private GameObject itemIconArea;
        #endregion
        #region private変数

        [SerializeField] private Button cancelButton;
        [SerializeField] private Button okButton;
        [SerializeField] private Text requireGemText;
        [SerializeField] private Text possessionGemText;
        [SerializeField] private Text confirmMessage;
        [SerializeField] private Text confirmBeforeGemText;
        [SerializeField] private Text confirmAfterGemText;
        [SerializeField] private Text resultMessage;
        [SerializeField] private Text resultBeforeGemText;
        [SerializeField] private Text resultAfterGemText;
        [SerializeField] private GameObject confirmTextArea;
        [SerializeField] private GameObject resultTextArea;
        private GemAndExpantionShopDialog.ShowParameterType _param;
        /// <summary>
        /// Each format string fills in the label or the amount and unit, for example "{0}{1}" with
        /// 60 and 個 gives "60個".
        /// </summary>
        private static readonly string confirmMessageFormat = "購入後の{0}";
        private static readonly string resultMessageFormat = "{0}";
        private static readonly string QuantityTextFormat = "{0}{1}";
        #endregion

        public Action OnClickOk { get; set; }
        /// <inheritdoc />
        public override bool UseDialogFrame { get { return false; } }
        /// <summary>
        /// 再描画
        /// </summary>
        /// <param name="param"></param>
        public void Refresh(GemAndExpantionShopDialog.ShowParameterType param)
        {
            _param = param;
            ShopItemEntity shopItem = _param.shopItemEntity;
            OnClickOk = _param.OnClickOk;

            itemName.text = shopItem.ItemName;
            switch (_param.shopItemEntity.ItemType)
            {
                case ItemType.Unit:
                    // Unit icons are anchored at the center and sized 110 by 110, and the area is
                    // shown at once. Other items wait for their image to load before the area is
                    // shown.
                    var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(shopItem.SubId, 1, 1);
                    var unitIcon = UnitIcon.GetInstance(unitEntity, itemIconArea.transform, true, true);
                    unitIcon.IsMaxStatusCautionVisible = false;
                    unitIcon.transform.SetParent(itemIconArea.transform, false);
                    var unitIconRect = unitIcon.gameObject.GetComponent<RectTransform>();
                    unitIconRect.anchorMin = new Vector2(0.5f, 0.5f);
                    unitIconRect.anchorMax = new Vector2(0.5f, 0.5f);
                    unitIconRect.sizeDelta = new Vector2(110, 110);
                    itemIconArea.SetActive(true);
                    break;
                default:
                    var item = ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);
                    var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(itemIconArea.transform, item, isSetLimitedDate: false, isClickDetailTransition: true);

                    ItemUtil.LoadShopItemImage(
                        itemImage: itemIcon.ItemImage,
                        shopItem: shopItem,
                        loadFinishAction: () =>
                        {
                            itemIconArea.SetActive(true);
                        });
                    break;
            }
            var itemCount = shopItem.Quantity;
            // 拡張ショップ
            if (shopItem.ShopType == 4)
            {
                // For ShopType 4, which the existing comment calls the expansion shop, the added
                // amount is the expansion value looked up by SubId rather than the item's
                // Quantity.
                itemCount = LimitInfoService.Instance.GetExpansionItem(shopItem.SubId).ExpansionValue;
            }
            var unitString = "個";
            var limitString = "所持数";
            // The same ShopType 4 check switches the unit and label text, so expansion slots read
            // as 枠 and 拡張枠 instead of 個 and 所持数.
            if (shopItem.ShopType == 4)
            {
                unitString = "枠";
                limitString = "拡張枠";
            }

            // The after figure is PossessionQuantity plus itemCount. Holding 50 and adding 10
            // shows 60.
            if (_param.IsConfirm)
            {
                var money = ServerProvider.Model.Money.GetMoneyEntity();
                requireGemText.text = string.Format(QuantityTextFormat, shopItem.Price.ToString(), "個");
                possessionGemText.text = string.Format(QuantityTextFormat, money.TotalGems.ToString(), "個");
                confirmBeforeGemText.text = string.Format(QuantityTextFormat, shopItem.PossessionQuantity, unitString);
                confirmAfterGemText.text = string.Format(QuantityTextFormat, shopItem.PossessionQuantity + itemCount, unitString);
                confirmMessage.text = string.Format(confirmMessageFormat, limitString);
                confirmTextArea.SetActive(true);
            }
            else
            {
                // Result mode shows the same before and after sums in the result text area.
                resultBeforeGemText.text = string.Format(QuantityTextFormat, shopItem.PossessionQuantity, unitString);
                resultAfterGemText.text = string.Format(QuantityTextFormat, shopItem.PossessionQuantity + itemCount, unitString);
                resultMessage.text = string.Format(resultMessageFormat, limitString);

                resultTextArea.SetActive(true);
                // Hiding cancel leaves OK as the only way to close from the panel in result mode.
                cancelButton.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// ボタンをBind
        /// </summary>
        /// <param name="model"></param>
        private void Bind(SceneModel model)
        {
            cancelButton.OnCancel(button =>
            {
                _parentDialog.Hide();
            });

            okButton.OnClick(button =>
            {
                //確認画面通った先の処理
                if (_param.IsConfirm)
                {
                    // In result mode OK only hides the dialog. The callback for that mode runs in
                    // OnPanelUndeploy, so it is not called twice.
                    OnClickOk?.Invoke();
                }
                _parentDialog.Hide();
            });
        }

        /// <inheritdoc />
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(deployer.SceneModel);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override void OnPanelUndeploy()
        {
            // 結果表示の場合は閉じた時にコールバックを呼ぶ
            if (!_param.IsConfirm)
            {
                // This is where result mode calls its callback. It relies on _param still being
                // set here, and _param is cleared only after this check.
                OnClickOk?.Invoke();
            }
            _param = null;
            OnClickOk = null;
        }
    }
}
