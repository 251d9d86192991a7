/*
 * Fills in the purchase confirmation: the title, the item icon, the name with its plus-value
 * prefix, and the question built from the name, count and verb. Refresh must be called with
 * parameters before the buttons are useful. Cancel only hides the dialog; OK runs the stored
 * callback and then hides it. Both handlers are bound when the panel is deployed.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    public class ShopConfirmDialogPanel : DialogPanelBase<ShopConfirmDialog, ShopConfirmDialog.ShowParameterType>
    {
        /// <summary>
        /// Placeholders: 0 is the displayed name, 1 the bought count, and 2 the verb (購入, 交換 or
        /// 使用).
        /// </summary>
        static readonly string messageFormat = "{0}を{1}個{2}しますか？";

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private Text itemName = null;

        [SerializeField]
        private GameObject itemIconArea = null;

        [SerializeField]
        private Button cancelButton = null;

        [SerializeField]
        private Button okButton = null;

        [SerializeField]
        private Text message = null;

        /// <summary>
        /// OKボタンクリック時処理
        /// </summary>
        public System.Action OnClickOk { get; set; }

        /// <summary>
        /// 共通ダイアログのフレームは無し
        /// </summary>
        public override bool UseDialogFrame => false;

        private ShopConfirmDialog.ShowParameterType _param;

        /// <summary>
        /// ダイアログ情報更新
        /// </summary>
        /// <param name="param"></param>
        public void Refresh(ShopConfirmDialog.ShowParameterType param)
        {
            _param = param;
            // タイトル設定
            this.title.text = _param.Title;

            ShopItemEntity shopItem = _param.shopItemEntity;

            this.OnClickOk = _param.OnClickOk;

            // 購入するショップアイテム
            string name = shopItem.ItemName;
            // Unit and Cat icons are attached and the icon area is shown at once. For other types,
            // the area is shown only when the shop image load reports completion.
            switch (shopItem.ItemType)
            {
                case ItemType.Unit:
                    var icon = (Gemini.IconBase)UnitIcon.GetInstance(
                        UnitService.Instance.CreateEmptyUnitEntity(shopItem.SubId),
                        true
                    );
                    icon.transform.SetParent(itemIconArea.transform, false);
                    itemIconArea.SetActive(true);
                    break;

                case ItemType.Cat:
                    // Unlike the result panel, the guardian is built with the shop item's plus
                    // value and shown in the Shop situation.
                    var guardianIcon = (Gemini.IconBase)GuardianIcon.GetInstance(
                        GuardianService.Instance.MakeGuestGuardianEntity(shopItem.SubId, 0L, shopItem.PlusValue),
                        GuardianIcon.UsingSituation.Shop
                    );
                    guardianIcon.transform.SetParent(itemIconArea.transform, false);
                    itemIconArea.SetActive(true);
                    break;

                default:
                    var item = ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);

                    ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(itemIconArea.transform, item);
                    // Showing the area in the completion callback means the icon stays hidden
                    // until its image has loaded.
                    ItemUtil.LoadShopItemImage(itemIcon.ItemImage, shopItem, () =>
                            {
                                itemIconArea.SetActive(true);

                                return;
                            }
                    );
                    var colorBlock = itemIcon.IconButton.colors;
                    colorBlock.pressedColor = new Color(255.0f, 255.0f, 255.0f); // 押下時など同じ色にしておく
                    itemIcon.IconButton.colors = colorBlock;

                    // For items with an equipment plus value, the second argument flags a maxed
                    // item. For example, plus value 5 against a maximum of 5 gives true, and 4
                    // gives false. The value is also copied onto the master item.
                    if (shopItem.hasEquipmentPlusValue())
                    {
                        int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(shopItem.SubId);
                        itemIcon.SetPulsValue(shopItem.PlusValue, shopItem.PlusValue >= maxPlusValue);
                        item.PlusValue = shopItem.PlusValue;
                    }
                    break;
            }

            // Only item types in UsePlusValueItemTypeList with a positive plus value get a prefix;
            // for example, plus value 3 gives "(+3)name". Plus value 0 keeps the plain name.
            if (ShopService.UsePlusValueItemTypeList.Contains(shopItem.ItemType) && shopItem.PlusValue > 0)
            {
                name = $"(+{shopItem.PlusValue}){shopItem.ItemName}";
            }
            itemName.text = name;

            // 購入or交換
            string exchange = "購入";
            {
                // Shop type 5 uses 使用 when UseNow is set and 交換 otherwise; every other shop type
                // uses 購入.
                if (shopItem.ShopType == 5)
                {
                    exchange = shopItem.UseNow ? "使用" : "交換";
                }
            }
            // For example, name "(+3)name", count 2 and 購入 give "(+3)nameを2個購入しますか？".
            message.text = string.Format(ShopConfirmDialogPanel.messageFormat, name, _param.BoughtCount, exchange);
        }

        /// <summary>
        /// クリック時のアクション設定
        /// </summary>
        /// <param name="model"></param>
        private void Bind(SceneModel model)
        {
            // キャンセルボタンが押された時
            this.cancelButton.OnCancel(_ =>
                {
                    // Cancel closes the dialog without running OnClickOk.
                    _parentDialog.Hide(); // 閉じる
                }
            );

            // OKボタンがクリックされたとき
            this.okButton.OnClick(_ =>
                {
                    // The callback runs before hiding, so it still runs while the dialog is open.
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
            // After undeploy, OK only hides the dialog until Refresh sets a new callback.
            this._param = null;
            this.OnClickOk = null;
        }
    }
}
