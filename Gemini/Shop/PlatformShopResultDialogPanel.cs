/*
 * Shows the result of a platform-store purchase: the title, the item name, one icon for the bought
 * item plus one per extra reward, and a "before → after" possession line. Refresh takes the show
 * parameters and clones the itemIconArea template once per icon through SetIcon, placing each
 * clone next to the template under the same parent. The OK handler is bound when the panel is
 * deployed; it runs the current OnClickOk and then hides the parent dialog. Undeploy clears the
 * stored parameters and the callback, so Refresh must run again before the next show.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    public class PlatformShopResultDialogPanel : DialogPanelBase<PlatformShopResultDialog, PlatformShopResultDialog.ShowParameterType>
    {
        [SerializeField]
        private Text title = null;

        [SerializeField]
        private Text itemName = null;

        [SerializeField]
        private GameObject itemIconArea = null;

        [SerializeField]
        private Button okButton = null;

        [SerializeField]
        private Text possessionQuantityMessage;
        
        /// <summary>
        /// OKボタンクリック時処理
        /// </summary>
        public System.Action OnClickOk { get; set; }

        /// <summary>
        /// 共通ダイアログのフレームは無し
        /// </summary>
        public override bool UseDialogFrame => false;

        private PlatformShopResultDialog.ShowParameterType _param;

        /// <summary>
        /// ダイアログ情報更新
        /// </summary>
        /// <param name="param"></param>
        public void Refresh(PlatformShopResultDialog.ShowParameterType param)
        {
            _param = param;

            // タイトル設定
            this.title.text = _param.Title;

            var shopItem = _param.shopItemEntity;

            this.OnClickOk = _param.OnClickOk;

            // ショップアイテム
            itemName.text = shopItem.ItemName;

            // Sets the counting suffix used in the possession line: Unit gives 人, Cat gives 体,
            // Medal, Gem and FreeGem give no suffix, UnitPartsSlotExtension1 gives 枠, and any
            // other type keeps 個.
            string unit = "個";

            switch (shopItem.ItemType)
            {
                case ItemType.Unit:
                    unit = "人";
                    break;
                
                    case ItemType.Cat:
                        unit = "体";
                        break;

                    default:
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

            // The template is switched on before cloning so the clones made by SetIcon start
            // active, and it is switched off again after the icons are built.
            itemIconArea.SetActive(true);

            // Clones go under the template's parent. gridLayout is null if that parent has no
            // GridLayoutGroup, and SetIcon then falls back to a fixed icon size.
            var parent = itemIconArea.transform.parent;
            var gridLayout = parent.GetComponent<GridLayoutGroup>();

            // The main item is not a bonus and is marked as the main shop item. The callback loads
            // the shop-specific image, but SetIcon only calls it for plain item types, not for
            // Unit or Cat.
            this.SetIcon(shopItem.ItemType, shopItem.SubId, shopItem.Quantity, false, icon => // ショップ商品
            {
                ItemUtil.LoadShopItemImage(icon.ItemImage, shopItem, () => { });
            }, parent, gridLayout, true);

            // Reward icons are created after the main icon, so their clones come after it among
            // the parent's children. A null ExtraRewards list would throw in the loop.
            this.AddExtraReward(shopItem.ExtraRewards, parent, gridLayout);

            // Only the clones stay visible; the hidden template is kept for later cloning.
            itemIconArea.SetActive(false);

            // With before 3, unit 個 and after 5, this reads "name(3個→5個)". For a Gem the suffix is
            // empty, giving "name(3→5)".
            possessionQuantityMessage.text = string.Format(possessionQuantityMessageFormat, shopItem.ItemName, _param.ShopResult.BeforeQuantity, unit, _param.ShopResult.AfterQuantity, unit);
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
                    // The callback runs before the dialog is hidden. It is whatever Refresh copied
                    // from the parameters, or null after undeploy.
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

            // The scene model is passed on, but Bind only wires the OK button and does not read
            // it.
            Bind(sceneModel);
            
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // The parameters and callback are dropped on undeploy, so a click after this only
            // hides the dialog.
            this._param = null;
            this.OnClickOk = null;
        }

        /// <summary>
        /// Adds one bonus icon per reward. The image callback is empty, and the icon is not marked
        /// as the main item, so it never gets the paid marker.
        /// </summary>
        protected void AddExtraReward(List<ExtraRewardItemEntity> rewards, Transform content, GridLayoutGroup gridLayoutGroup)
        {
            foreach (var reward in rewards)
            {
                SetIcon(reward.ItemType, reward.SubId, reward.Quantity, true, icon => // ボーナス
                {
                }, content, gridLayoutGroup, false);
            }
        }

        /// <summary>
        /// Placeholders: 0 is the item name, 1 the quantity before, 2 the unit, 3 the quantity
        /// after, and 4 the unit again.
        /// </summary>
        static readonly string possessionQuantityMessageFormat = "{0}({1}{2}→{3}{4})";

        /// <summary>
        /// Clones the template under content, builds the icon for the item type inside that clone,
        /// and writes the displayed name into the clone's PlatformShopResultDialogItemIcon text.
        /// </summary>
        protected void SetIcon(ItemType itemtype, long subid, int quantity, bool isBonus, System.Action<ItemIcon> setShopImage, Transform content, GridLayoutGroup gridLayoutGroup, bool isMainShopItem)
        {
            var _itemIcon = GameObject.Instantiate(itemIconArea, content);


            IconBase icon;
            var resultItemText = _itemIcon.GetComponent<PlatformShopResultDialogItemIcon>();

            switch (itemtype)
            {
                case ItemType.Unit:
                    UnitEntity unitEntity = UnitService.Instance.CreateEmptyUnitEntity(subid);
                    // Unit icons come from UnitIcon.GetInstance and are re-parented with local
                    // values kept, since the second SetParent argument is false.
                    icon = (IconBase)UnitIcon.GetInstance(unitEntity, true);
                    icon.transform.SetParent(_itemIcon.transform, false);

                    // サイズを小さく
                    RectTransform rectTransform = (RectTransform)icon.transform;
                    rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                    rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    // The icon is a square that fits the smaller grid cell side. For example, a
                    // 120×100 cell gives 100, and no grid layout gives 110.
                    float iconSize = gridLayoutGroup != null ? System.Math.Min(gridLayoutGroup.cellSize.x, gridLayoutGroup.cellSize.y) : 110f;
                    rectTransform.sizeDelta = new Vector2(iconSize, iconSize);

                    resultItemText.ItemText.text = unitEntity.UnitName;
                    break;

                case ItemType.Cat:
                    // Guardians are shown from a guest entity built from the sub id, with the
                    // other two arguments set to zero.
                    GuardianEntity guardianEntity = GuardianService.Instance.MakeGuestGuardianEntity(subid, 0L, 0);
                    icon = (IconBase)GuardianIcon.GetInstance(
                        guardianEntity,
                        GuardianIcon.UsingSituation.Illustration
                    );
                    icon.transform.SetParent(_itemIcon.transform, false);
                    resultItemText.ItemText.text = guardianEntity.GuardianName;
                    break;

                default:
                    // Plain items are looked up in the master data with the purchased quantity,
                    // and the item icon is shown with its quantity.
                    var item = ItemService.Instance.GetMasterItem(itemtype, subid, quantity);

                    ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(_itemIcon.transform, item, false, true, item.Rarity);
                    itemIcon.ShowItemQuantity();

                    // The caller's image hook runs here, after the icon exists; it is called only
                    // on this branch.
                    setShopImage(itemIcon);

                    var colorBlock = itemIcon.IconButton.colors;
                    colorBlock.pressedColor = new Color(255.0f, 255.0f, 255.0f); // 押下時など同じ色にしておく
                    itemIcon.IconButton.colors = colorBlock;

                    icon = itemIcon;

                    resultItemText.ItemText.text = item.Name;

                    if(isMainShopItem)
                    {
                        // The paid marker is considered only for the main purchased item, and it
                        // is shown only when that item is a Gem or FreeGem.
                        itemIcon.ShowPaidIcon(itemtype == ItemType.Gem || itemtype == ItemType.FreeGem);
                    }
                    
                    break;
            }

            if (isBonus && icon != null)
            {
                // Bonus icons are moved to sibling index 1 under their clone, which changes their
                // draw order relative to the clone's other children.
                icon.transform.SetSiblingIndex(1);
            }

            // The clone takes the template's local scale, so all icons match the template's size.
            _itemIcon.transform.localScale = itemIconArea.transform.localScale;
        }
    }
}
