/*
 * Shows the details of one selected item (icon, name, quantity, description and an optional
 * expiry) and offers an action button whose label and behaviour depend on the item's tab category.
 * RefreshItem stores the item and category that OnClick reads later, so it has to run before a
 * click means anything. OnDeploy wires the use button to OnClick. For the recovery category a
 * click checks RP and ST caps against the cached home status and then opens a count panel. For the
 * growth category it sets the party page's starting tab and loads the party edit scene at the
 * matching layer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Party;

namespace Gemini
{
    public class ItemDetailPanel : DeployableComponentBase
    {
        public override bool UseFrameWindow => true;

        [SerializeField]
        private RectTransform iconArea = null;

        [SerializeField]
        private Text itemName = null;

        [SerializeField]
        private Text quantity = null;

        [SerializeField]
        private Text description = null;

        [SerializeField]
        private Button useButton = null;

        [SerializeField]
        private Button disabledButton = null;

        [SerializeField]
        private Text buttonText = null;

        [SerializeField]
        private Image limitedDateObj;

        [SerializeField]
        private Text limitedDateText;

        /// <summary>
        /// Template handed to RecoveryItemCountPanel.ShowAsync when a recovery item is used.
        /// </summary>
        [SerializeField] private RecoveryItemCountPanel recoveryItemCountPrefab = null;

        private CompositeDisposable disposable;

        /// <summary>
        /// Set by RefreshItem from the tab data and read by OnClick to pick the recovery or growth
        /// branch.
        /// </summary>
        private ItemCategoryType _selectedCategoryType;

        /// <summary>
        /// Owns at most one icon under the given parent: the first ChangeIcon creates and scales
        /// it, and later calls only refresh it with the new entity.
        /// </summary>
        private class ItemIconArea {
            private ItemIcon _itemIcon;
            private RectTransform Parent { get; }
            public ItemIconArea(RectTransform parentTransform) {
                Parent = parentTransform;
            }
            public void ChangeIcon(IItemEntity itemEntity) {
                if (_itemIcon == null) {
                    _itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                        Parent,
                        itemEntity,
                        false,
                        false
                    );
                    _itemIcon.IsLongClickable = false;
                    _itemIcon.GetComponent<RectTransform>();
                    var iconRectTransform = _itemIcon.gameObject.GetComponent<RectTransform>();

                    var originalSize = iconRectTransform.sizeDelta;

                    // Each axis is scaled separately so the icon fills the parent; e.g. parent
                    // 120x120 and icon 100x100 give scale 1.2 x 1.2, while a parent of a different
                    // aspect stretches the icon.
                    var widthScale = Parent.sizeDelta.x / originalSize.x;
                    var heightScale = Parent.sizeDelta.y / originalSize.y;

                    _itemIcon.transform.localScale = new Vector2(widthScale, heightScale);
                } else {
                    // The last argument is true only when the entity has both StartAt and EndAt
                    // set.
                    _itemIcon.Refresh(
                        itemEntity,
                        false,
                        false,
                        null,
                        itemEntity.StartAt != null && itemEntity.EndAt != null
                    );
                }
            }
        }

        private IItemEntity _selectedItem;
        private ItemIconArea _itemIconArea;

        public void RefreshItem(IItemEntity item, ItemTabData tabData)
        {
            _selectedItem = item;
            _selectedCategoryType = tabData.ItemCategoryType;

            // Built on the first refresh only, so every later item reuses the same icon instance.
            _itemIconArea ??= new ItemIconArea(iconArea);
            _itemIconArea.ChangeIcon(item);

            // Names shorter than 11 characters use size 18, others 14; a 10-character name gets 18
            // and an 11-character name gets 14.
            itemName.fontSize = item.Name.Length < 11 ? 18 : 14;
            itemName.text = item.Name;
            quantity.text = item.Quantity.ToString();
            description.text = item.Description;

            // The expiry row appears only when EndAt has a value; it is hidden again for items
            // without one, because the panel is reused.
            if (item.EndAt != null)
            {
                var endAt = item.EndAt.Value;
                limitedDateText.text = $"{endAt.ToString("yyyy/MM/dd")} {endAt.ToString("HH:mm")}まで";
                limitedDateObj.gameObject.SetActive(true);
            }
            else
            {
                limitedDateObj.gameObject.SetActive(false);
            }

            // A null label means the category has no action, so neither button is shown.
            var label = GetLabel(_selectedCategoryType, item.ItemType);

            if (label == null)
            {
                useButton.gameObject.SetActive(false);
                disabledButton.gameObject.SetActive(false);
            }
            else
            {
                buttonText.text = label;
                useButton.gameObject.SetActive(true);
                // With a quantity below 1 the disabled button takes the place of the use button;
                // the label text is set either way.
                if (item.Quantity < 1)
                {
                    useButton.gameObject.SetActive(false);
                    disabledButton.gameObject.SetActive(true); ;
                }
                else
                {
                    useButton.gameObject.SetActive(true);
                    disabledButton.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns a fixed label for Recovery, and for Growth a label chosen by item type, with the
        /// limit-break label as fallback. Any other category gets null. The Growth cases match the
        /// scene chosen in OnClick, where the same fallback leads to limit break.
        /// </summary>
        public string GetLabel(ItemCategoryType categoryType, ItemType itemType)
        {
            switch (categoryType)
            {
                case ItemCategoryType.Recovery:
                    return "使用する";
                case ItemCategoryType.Growth:
                    if (itemType == ItemType.レアダブルカニバゼリー)
                    {
                        return "強化画面へ";
                    }
                    else if (itemType == ItemType.神気の雫swordorsp)
                    {
                        return "神気の雫画面へ";
                    }

                    return "限界突破画面へ";
                default:
                    return null;
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Exceptions from OnClick are caught here and passed to ExceptionHandler, so they do
            // not escape the async click callback.
            useButton.OnClick(async _ =>
            {
                try
                {
                    await OnClick();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        /// <summary>
        /// Acts on the item and category from the last RefreshItem; categories other than Recovery
        /// and Growth do nothing on click.
        /// </summary>
        private async Task OnClick()
        {
            switch (_selectedCategoryType)
            {
                case ItemCategoryType.Recovery:
                    // Recovery specs are matched to the selected item by SubId == Id and split
                    // into RP and ST lists from two passes over the same source.
                    var alreadyGetRPRecoveryItemSpecs = ItemService.Instance.GetAllRecoverItems().Where(i => i.SubId == _selectedItem.Id && i.RecoveryItemType == RecoveryItemType.RP).ToList();
                    var alreadyGetSTRecoverItemSpecs = ItemService.Instance.GetAllRecoverItems().Where(i => i.SubId == _selectedItem.Id && i.RecoveryItemType == RecoveryItemType.ST).ToList();
                    var cachedHomeStatusParameter = HomeService.Instance.GetCachedHomeStatusParameter();
                    // RP use is blocked once current RP is at or above its max, but only if the
                    // item has an RP spec.
                    if (alreadyGetRPRecoveryItemSpecs.Any() && cachedHomeStatusParameter.RaidPointMax <= cachedHomeStatusParameter.RaidPoint)
                    {
                        SceneModel.View.ShowMessageDialog("確認", $"RPは既に上限まで回復しています",
                            isEnableTextOutline: true);
                        return;
                    }

                    // ST use is blocked when current stamina plus the sum of EffectValue of all
                    // matching ST specs exceeds the limit. For example, with a limit of 999,
                    // stamina 950 and one spec of 100, the sum is 1050 and use is blocked. With
                    // stamina 899 the sum is exactly 999 and use is allowed.
                    if (alreadyGetSTRecoverItemSpecs.Any() && cachedHomeStatusParameter.StaminaRecoveryLimit <
                        cachedHomeStatusParameter.Stamina + alreadyGetSTRecoverItemSpecs.Sum(item => item.EffectValue))
                    {
                        SceneModel.View.ShowMessageDialog("確認", $"STは「999」を超えて回復できません",
                            isEnableTextOutline: true);
                        return;
                    }

                    // ST is chosen if any ST spec matched; otherwise RP, even when no RP spec
                    // matched either.
                    RecoveryItemType itemType =
                        alreadyGetSTRecoverItemSpecs.Any() ? RecoveryItemType.ST : RecoveryItemType.RP;

                    // The count panel is started without being awaited by OnClick, so its errors
                    // are caught inside the lambda, where the outer handler cannot see them.
                    new Action(async () =>
                    {
                        try
                        {
                            await RecoveryItemCountPanel.ShowAsync(SceneModel, itemType, _selectedItem,
                                recoveryItemCountPrefab, () => { });
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.Instance.Handle(e);
                        }
                    }).Invoke();

                    break;
                case ItemCategoryType.Growth:
                    // InitializeTabType is assigned before the load so the party edit scene finds
                    // the requested tab when it opens.
                    var partyModel = SceneModel.FindModel<PartyPageModel>();
                    switch (_selectedItem.ItemType)
                    {
                        case ItemType.レアダブルカニバゼリー:
                            partyModel.InitializeTabType = PartyTabType.Enhance;
                            await SceneModel.Loader.Load(
                                SceneModel,
                                SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyEnchant1
                            );
                            break;
                        case ItemType.神気の雫swordorsp:
                            partyModel.InitializeTabType = PartyTabType.StatusRaising;
                            await SceneModel.Loader.Load(
                                SceneModel,
                                SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyStatusRaising
                            );
                            break;
                        default:
                            partyModel.InitializeTabType = PartyTabType.LimitBreak;
                            await SceneModel.Loader.Load(
                                SceneModel,
                                SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyLimitBreak
                            );
                            break;
                    }

                    break;
            }
        }
    }
}
