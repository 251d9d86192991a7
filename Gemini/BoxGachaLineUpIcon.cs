/*
 * Fills one row of the box-gacha lineup with an icon, a name, a pickup badge and a
 * remaining/contained count. Unit images get a UnitIcon built from an empty unit entity. Other
 * items get an item icon scaled to 0.75 that shows its own quantity, plus a plus value when the
 * entry has one.
 */
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BoxGachaLineUpIcon : IconBase
    {
        [SerializeField] private GameObject iconArea;
        [SerializeField] private Image pickUp;
        [SerializeField] private Text itemName;
        [SerializeField] private Text remainingQuantity;

        public void Refresh(CurrentGachaBoxEntity.CurrentGachaBoxContentDetailEntity detailEntity)
        {
            ItemType iconType = detailEntity.ItemType;
            switch (iconType)
            {
                case ItemType.UnitImage:
                    UnitEntity unitIcon = UnitService.Instance.CreateEmptyUnitEntity(detailEntity.SubId);
                    UnitIcon unitIconInstance = UnitIcon.GetInstance(unitIcon, iconArea.transform);
                    unitIconInstance.IsMaxStatusCautionVisible = true;
                    itemName.text = unitIcon.UnitName;
                    break;
                default:
                    // The quantity is passed into the master item so the icon can show it once
                    // ShowItemQuantity(true) is called.
                    var item_entity = ItemService.Instance.GetMasterItem(detailEntity.ItemType, detailEntity.SubId, detailEntity.Quantity);
                    var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(iconArea.transform, item_entity, false);
                    // A fixed 0.75 scale on x and y, with z kept at 1.
                    icon.transform.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f, 1);
                    itemName.text = item_entity.Name;
                    icon.ShowItemQuantity(true);

                    if (detailEntity.hasEquipmentPlusValue())
                    {
                        // The plus value is flagged as maxed at or above the accessory's cap for
                        // this item id.
                        int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(item_entity.Id);
                        icon.SetPulsValue(detailEntity.PlusValue, detailEntity.PlusValue >= maxPlusValue);
                        item_entity.PlusValue = detailEntity.PlusValue;
                    }
                    break;
            }

            // The pickup badge is shown only for featured entries.
            pickUp.gameObject.SetActive(detailEntity.IsFeatured);

            // Contained 5 with 5 acquired shows "0/5".
            var remaining = detailEntity.ContainedQuantity - detailEntity.AcquiredQuantity;
            remainingQuantity.text = remaining.ToString() + "/" + detailEntity.ContainedQuantity.ToString();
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
