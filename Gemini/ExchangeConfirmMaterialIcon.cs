/*
 * Builds one material row of an exchange confirmation: it shows the required item's name and icon,
 * the amount needed and the amount owned. IsSatisfied reports whether one more exchange step can
 * still be paid for. Initialize stores the requirement and calls Refresh with a count of one
 * before it builds the icon. Later Refresh calls recompute the amounts for a new count from that
 * stored requirement, so Initialize must run first.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ExchangeConfirmMaterialIcon : IconBase
    {
        [SerializeField] private GameObject iconArea;
        [SerializeField] private Text requiredQuantity;
        [SerializeField] private Text possessionQuantity;
        [SerializeField] private Text itemName;

        private RequiredItemEntity _requiredItem;

        /// <summary>
        /// Starts true and is overwritten on every Refresh call.
        /// </summary>
        private bool isSatisfied = true;
        public bool IsSatisfied => isSatisfied;

        public void Initialize(RequiredItemEntity requiredItem, GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity item)
        {
            this._requiredItem = requiredItem;
            // Refresh reads _requiredItem, so this call has to come after the assignment above.
            this.Refresh(1);

            this.itemName.text = item.Name;

            // Units get no icon here, guardians get a guest guardian icon built from the sub id
            // and plus value, and every other type gets a common item icon.
            switch (requiredItem.RequiredItemType)
            {
                case ItemType.UNIT:
                    break;
                case ItemType.GUARDIAN:
                    var guardianIcon = GuardianIcon.GetInstance(GuardianService.Instance.MakeGuestGuardianEntity(requiredItem.RequiredSubId, 0L, requiredItem.RequiredPlusValue), GuardianIcon.UsingSituation.Shop);
                    guardianIcon.transform.localScale = new Vector3(.5f, .5f);
                    guardianIcon.transform.SetParent(iconArea.transform, false);

                    break;
                default: // それら以外のアイテムはアイテム
                    var icon = SingletonMonoBehaviour<Gemini.Resource.Cache.CommonComponentPrefabCache>.Instance
                        .MakeItemIcon(iconArea.transform, item, false, true, null, true);
                    var colors = icon.IconButton.colors;
                    colors.pressedColor = new Color(255, 255, 255);
                    icon.IconButton.colors = colors;
                    icon.transform.localScale = new Vector3(.5f, .5f);
                    icon.SetLimitedDate(item.StartAt, item.EndAt);

                    // 強化値を持っているかで処理を振り分ける
                    if (requiredItem.hasEquipmentPlusValue())
                    {
                        long subId = requiredItem.RequiredSubId;
                        // The accessory cap decides the second argument, so the icon marks the
                        // value as maxed once the required value reaches it; for example, required
                        // 5 with a cap of 5 is shown as maxed.
                        var maxPlusValue = GeServerAgent.Model.Service.AccessoryService.Instance.GetAccessoryMaxPlusValue(subId);
                        icon.SetPulsValue(requiredItem.RequiredPlusValue, requiredItem.RequiredPlusValue >= maxPlusValue);
                    }
                    break;
            }

            // This runs after the switch, so for types in UsePlusValueItemTypeList with a positive
            // plus value it replaces the plain name set above; a plus value of 3 gives "(+3)" in
            // front of the name.
            if (ShopService.UsePlusValueItemTypeList.Contains(requiredItem.RequiredItemType) && requiredItem.RequiredPlusValue > 0)
            {
                this.itemName.text = $"(+{requiredItem.RequiredPlusValue}){item.Name}";
            }
        }

        public void Refresh(int count)
        {
            // The shown requirement scales with count, so a price of 10 with count 3 shows 30.
            var required = this._requiredItem.Price * count;
            this.requiredQuantity.text = required.ToString();
            this.possessionQuantity.text = _requiredItem.PossessionQuantity.ToString();

            // The check looks one step ahead: with a price of 10 and 25 owned, count 1 needs 20
            // and stays satisfied, while count 2 needs 30 and turns false.
            if (this._requiredItem.Price * (count + 1) > this._requiredItem.PossessionQuantity)
            {
                isSatisfied = false;
            }
            else
            {
                isSatisfied = true;
            }
        }

        protected override void OnSelect()
        {

        }

        protected override void OnUnselect()
        {

        }
    }
}
