/*
 * Fills one featured box-gacha entry with an icon, a name, the quantity per prize and a
 * remaining/contained count. Unit images get a UnitIcon built from an empty unit entity for the
 * SubId. Other item types get an item icon from CommonComponentPrefabCache, stretched to fill
 * iconArea, with a plus value when the entry carries one.
 */
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BoxGachaFeaturedItemIcon : IconBase
    {
        [SerializeField] private GameObject iconArea;
        [SerializeField] private Text itemName;
        [SerializeField] private Text quantity;
        [SerializeField] private Text remainingQuantity;

        public void Refresh(CurrentGachaBoxEntity.CurrentGachaBoxContentDetailEntity detailEntity)
        {
            ItemType iconType = detailEntity.ItemType;
            switch (iconType)
            {
                case ItemType.UnitImage:
                    // The empty unit entity exists only to supply the icon and the unit name.
                    UnitEntity unitIcon = UnitService.Instance.CreateEmptyUnitEntity(detailEntity.SubId);
                    UnitIcon unitIconInstance = UnitIcon.GetInstance(unitIcon, iconArea.transform);
                    unitIconInstance.IsMaxStatusCautionVisible = true;
                    itemName.text = unitIcon.UnitName;
                    break;
                default:
                    var item_entity = ItemService.Instance.GetMasterItem(detailEntity.ItemType, detailEntity.SubId);
                    var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(iconArea.transform, item_entity, false);

                    // サイズを親オブジェクトに合わせて調整する
                    var iconTransform = icon.gameObject.GetComponent<RectTransform>();
                    float iconWidth = iconTransform.sizeDelta.x;
                    float iconHeight = iconTransform.sizeDelta.y;

                    var areaTransform = iconArea.GetComponent<RectTransform>();
                    float areaWidth = areaTransform.sizeDelta.x;
                    float areaHeight = areaTransform.sizeDelta.y;

                    // Each axis is scaled separately: a 120x120 area with a 100x100 icon gives a
                    // scale of 1.2 on both axes, and differing aspect ratios stretch the icon.
                    var widthRate = areaWidth / iconWidth;
                    var heightRate = areaHeight / iconHeight;
                    icon.transform.localScale = new Vector2(widthRate, heightRate);

                    itemName.text = item_entity.Name;

                    // The plus value is marked as maxed when it reaches the item's accessory cap,
                    // and the entity's PlusValue is then set to the box value.
                    if (detailEntity.hasEquipmentPlusValue())
                    {
                        int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(item_entity.Id);
                        icon.SetPulsValue(detailEntity.PlusValue, detailEntity.PlusValue >= maxPlusValue);
                        item_entity.PlusValue = detailEntity.PlusValue;
                    }
                    break;

            }

            quantity.text = detailEntity.Quantity.ToString();

            // Contained 10 with 3 acquired shows "7/10".
            var remaining = detailEntity.ContainedQuantity - detailEntity.AcquiredQuantity;
            remainingQuantity.text = remaining.ToString() + "/" + detailEntity.ContainedQuantity.ToString();
            Initialize();
        }

        private void Initialize()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
