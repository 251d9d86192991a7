/*
 * Lists the materials that the next limit break of a unit needs, and works out whether the break
 * can go ahead. OnDeploy deploys the item list once, and Refresh fills it for a unit, so Refresh
 * needs OnDeploy to have finished. Refresh sets two flags that other code reads. IsItemEnough goes
 * false if any material is short. LimitBreakButtonState goes false on a material shortage or a
 * gold shortage.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using ServerProvider = GeServerAgent.ServerProvider;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;

namespace Gemini.Party
{
    public class LimitBreakItemPanel : DeployableComponentBase
    {
        [SerializeField]  private GameObject title = null;
        protected LimitBreakItemList _itemList;
        protected const int listWidth = 760;
        protected const int listMarginTop = 100;
        protected const int listMarginBottom = 23;
        protected const int listMarginLeft = 27;
        protected const int listSpacingScrollbarForSide = 8;
        /// <summary>
        /// Both flags start true, and Refresh resets them to true before checking, so each call
        /// judges only the current unit.
        /// </summary>
        private bool limitBreakButtonState = false;
        private bool isItemEnough = true;
        
        public bool LimitBreakButtonState { get => limitBreakButtonState; }
        public bool IsItemEnough { get => isItemEnough; }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            var partyModel = SceneModel.FindModel<PartyPageModel>();

            var layout = new ListLayoutOption()
            {
                Width = 753,
                Height = 370,
                MarginTop = 80,
                MarginLeft = 40,
                UseCenterAnchor = true
            };
            
            // The list is created on the first deploy only and kept across redeploys.
            if (null == _itemList)
            {
                _itemList = await ListPrefabCache.Instance.DeployLimitBreakItemList(this, layout);
            }

            limitBreakButtonState = true;
       }

        /// <summary>
        /// 必要アイテムをセットする.
        /// </summary>
        /// <param name="unitEntity">ユニットIDデータ</param>
        public void Refresh(UnitEntity unitEntity)
        {
            // Scrolls to the top and clears the list, so a new unit's materials never mix with the
            // previous unit's.
            _itemList.ScrollToTop();
            _itemList.Clear();
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            var breakedUncapEntity = LimitBreakService.Instance.GetBreakedUncapEntity(unitEntity);
            var itemService = ServerProvider.Model.Item;

            limitBreakButtonState = true;
            isItemEnough = true;

            // The loop stops at the first material without an item. Later materials are then
            // neither shown nor counted toward the flags.
            foreach (var material in breakedUncapEntity.MaterialList)
            {
                if (null == material.item)
                {
                    GeLogger.Warning("material.item is null.");
                    break;
                }

                var iconPanel = _itemList.AddIcon(material.item);
                // Tapping an icon deploys and shows an ItemPlaceDetailDialog for that material's
                // item, with its button enabled.
                iconPanel.IconButton.OnClick(async _ =>
                {
                    var dialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this);
                    dialog.Show(new ItemPlaceDetailDialog.ShowParameter() { Item = material.item, ButtonEnabled = true });
                });
                var possessionQuantity = 0;
                var possessionItem = itemService.GetItem(material.item.ItemType, material.item.Id);
                // Items the player does not own count as 0. For example, needing 3 while owning 1
                // marks the material short and clears both flags.
                possessionQuantity = possessionItem?.Quantity ?? 0;
                iconPanel.SetItemNecessary(material.requiredQuantity, possessionQuantity);

                if(material.requiredQuantity > possessionQuantity)
                {
                    limitBreakButtonState = false;
                    isItemEnough = false;
                }
            }

            // A gold shortage disables only the button; IsItemEnough reflects items alone.
            if (ServerProvider.Model.Money.GetMoneyEntity().Gold < breakedUncapEntity.Gold)
            {
                limitBreakButtonState = false;
            }
       }

        public override void OnUndeploy()
        {
        }
    }
}
