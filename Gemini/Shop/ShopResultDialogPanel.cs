/*
 * Shows the outcome of a shop purchase: the title, the item icon, the name with its plus-value
 * prefix, a "bought N" line, and the possession change from the server result. Refresh fills
 * everything from the show parameters. OK runs the stored callback and then hides the dialog; that
 * handler is bound on deploy and the stored state is cleared on undeploy.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    public class ShopResultDialogPanel : DialogPanelBase<ShopResultDialog, ShopResultDialog.ShowParameterType>
    {
        /// <summary>
        /// Placeholders: 0 is the displayed name, 1 the bought count, and 2 the verb.
        /// </summary>
        static readonly string boughtCountMessageFormat = "{0}を{1}個{2}しました。";
        /// <summary>
        /// Placeholders: 0 is the quantity before, 1 the unit, 2 the quantity after, and 3 the unit
        /// again.
        /// </summary>
        static readonly string possessionQuantityMessageFormat = "({0}{1}→{2}{3})";

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private Text itemName = null;

        [SerializeField]
        private GameObject itemIconArea = null;
        
        [SerializeField]
        private Button okButton = null;

        [SerializeField]
        private Text boughtCountMessage = null;

        [SerializeField]
        private Text possessionQuantityMessage = null;

        /// <summary>
        /// OKボタンクリック時処理
        /// </summary>
        public System.Action OnClickOk { get; set; }

        /// <summary>
        /// 共通ダイアログのフレームは無し
        /// </summary>
        public override bool UseDialogFrame => false;

        private ShopResultDialog.ShowParameterType _param;

        /// <summary>
        /// ダイアログ情報更新
        /// </summary>
        /// <param name="param"></param>
        public void Refresh(ShopResultDialog.ShowParameterType param)
        {
            _param = param;

            // タイトル設定
            this.title.text = _param.Title;

            var shopItem = _param.shopItemEntity;

            this.OnClickOk = _param.OnClickOk;

            // ショップアイテム
            string name = shopItem.ItemName;
            string unit = "個";

            // Each branch builds the icon and also picks the unit suffix: Unit gives 人, Cat gives
            // 体, and other types keep 個 unless changed below.
            switch (shopItem.ItemType)
            {
                case ItemType.Unit:
                    var icon = (Gemini.IconBase)UnitIcon.GetInstance(
                        UnitService.Instance.CreateEmptyUnitEntity(shopItem.SubId),
                        true
                    );
                    icon.transform.SetParent(itemIconArea.transform, false);
                    itemIconArea.SetActive(true);

                    unit = "人";
                    break;

                case ItemType.Cat:
                    var guardianIcon = (Gemini.IconBase)GuardianIcon.GetInstance(
                        GuardianService.Instance.MakeGuestGuardianEntity(shopItem.SubId, 0L, shopItem.PlusValue),
                        GuardianIcon.UsingSituation.Shop
                    );
                    guardianIcon.transform.SetParent(itemIconArea.transform, false);
                    itemIconArea.SetActive(true);

                    unit = "体";
                    break;

                default:
                    var item = ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);

                    ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(itemIconArea.transform, item, false, true, item.Rarity);
                    // The icon area is shown only after the shop image load completes.
                    ItemUtil.LoadShopItemImage(itemIcon.ItemImage, shopItem, () =>
                            {
                                itemIconArea.SetActive(true);

                                return;
                            }
                    );
                    var colorBlock = itemIcon.IconButton.colors;
                    colorBlock.pressedColor = new Color(255.0f, 255.0f, 255.0f); // 押下時など同じ色にしておく
                    itemIcon.IconButton.colors = colorBlock;

                    // Marks the icon as maxed when the plus value reaches the accessory's maximum,
                    // and copies the value onto the master item.
                    if (shopItem.hasEquipmentPlusValue())
                    {
                        int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(shopItem.SubId);
                        itemIcon.SetPulsValue(shopItem.PlusValue, shopItem.PlusValue >= maxPlusValue);
                        item.PlusValue = shopItem.PlusValue;
                    }

                    // Medal, Gem and FreeGem are counted without a suffix, and
                    // UnitPartsSlotExtension1 uses 枠.
                    if (shopItem.ItemType == ItemType.Medal || shopItem.ItemType == ItemType.Gem || shopItem.ItemType == ItemType.FreeGem)
                    {
                        unit = "";
                    }
                    else if (shopItem.ItemType == ItemType.UnitPartsSlotExtension1)
                    {
                        unit = "枠";
                    }

                    break;
            }

            // For example, plus value 2 gives "(+2)name". Zero, or a type outside
            // UsePlusValueItemTypeList, keeps the plain name.
            if (ShopService.UsePlusValueItemTypeList.Contains(shopItem.ItemType) && shopItem.PlusValue > 0)
            {
                name = $"(+{shopItem.PlusValue}){shopItem.ItemName}";
            }
            itemName.text = name;

            // 購入or交換
            string exchange = _param.shopItemEntity.ShopType == 5 ? "交換" : "購入";

            // For example, name "name", count 3 and 購入 give "nameを3個購入しました。".
            this.boughtCountMessage.text = string.Format(ShopResultDialogPanel.boughtCountMessageFormat, name, _param.BoughtCount, exchange);

            // For example, before 1 and after 4 with unit 人 give "(1人→4人)"; a Gem with no suffix
            // gives "(1→4)".
            possessionQuantityMessage.text = string.Format(ShopResultDialogPanel.possessionQuantityMessageFormat, _param.ShopResult.BeforeQuantity, unit, _param.ShopResult.AfterQuantity, unit);
        }

        /// <summary>
        /// クリック時のアクション設定
        /// </summary>
        /// <param name="model"></param>
        private void Bind(SceneModel model)
        {
            // OKボタンがクリックされたとき
            this.okButton.OnClick(_ =>
                {
                    // The callback runs before the dialog is hidden, and it does nothing if
                    // Refresh never set one.
                    OnClickOk?.Invoke();
                    _parentDialog.Hide(); // 閉じる
                },
                0.5f
            );
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Model
            var sceneModel = deployer.SceneModel;

            Bind(sceneModel);
            
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // After undeploy, OK only hides the dialog until Refresh sets new parameters.
            this._param = null;
            this.OnClickOk = null;
        }
    }
}
