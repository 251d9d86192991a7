/*
 * Builds item icons for recipe cells. Both entry points go through InstantiateRecipeItemIcon,
 * which makes an icon through the prefab cache without the new mark or long click and then
 * disables its interaction. The unknown variant first wraps the item in UnknownRecipeEntity, then
 * repaints background and frame with the fixed unknown rarity.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public static class SimpleRecipeIconFactory
    {
        /// <summary>
        /// Rarity used as the fallback when an item has none, and for the background and frame of
        /// unknown recipes.
        /// </summary>
        private const Rarity RarityAtUnknown = Rarity.R1ness;

        public static ItemIcon InstantiateRecipeItemIcon(RectTransform parentTransform, IItemEntity itemEntity)
        {
            var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(parentTransform, itemEntity, visibleNew: false, useLongClick: false, fallbackRarity: RarityAtUnknown);

            DisableIconInteraction(itemIcon, itemEntity);

            return itemIcon;
        }


        public static ItemIcon InstantiateUnknownRecipeItemIcon(RectTransform parentTransform, IItemEntity itemEntity)
        {
            var unknownItem = new UnknownRecipeEntity(itemEntity);
            var itemIcon = InstantiateRecipeItemIcon(parentTransform, unknownItem);

            // The check uses the wrapped item's type, not the wrapper's, to choose between the
            // equipment rarity set and the item sprites.
            if (ItemUtil.IsItemTypeEquipmentIcon(itemEntity.ItemType))
            {
                itemIcon.Background.sprite = IconRaritySet.GetBack(RarityAtUnknown);
                itemIcon.Frame.sprite = IconRaritySet.GetFrame(RarityAtUnknown);
            }
            else
            {
                itemIcon.Background.sprite = ItemUtil.GetBack(RarityAtUnknown);
                itemIcon.Frame.sprite = ItemUtil.GetFrame(RarityAtUnknown);
            }

            return itemIcon;
        }

        private static void DisableIconInteraction(ItemIcon itemIcon, IItemEntity item)
        {
            // Long click and frame raycasts are turned off so the icon itself does not react to
            // input.
            itemIcon.IsLongClickable = false;
            itemIcon.Frame.raycastTarget = false;

            // For an UnknownRecipeEntity these are the wrapper's own StartAt and EndAt, which are
            // not copied from the wrapped item and stay null unless set.
            itemIcon.SetLimitedDate(item.StartAt, item.EndAt);
        }
    }
}
