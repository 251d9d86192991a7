/*
 * Draws one present row. Refresh builds the icon for the present's item, and SetPresent fills in
 * the title, description and date text and sets whether the receive button is visible. The receive
 * button reports the stored PresentEntity through OnClick, which the owner may assign after the
 * row is built.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Present;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PresentEntityIcon : IconBase
    {
        [SerializeField] private RectTransform itemIconArea;
        [SerializeField] private Text itemName;
        [SerializeField] private Text itemDescription;
        [SerializeField] private Button receiveButton;
        [SerializeField] private Text limitDate;
        public PresentEntity PresentEntity { get; private set; }

        public System.Action<PresentEntity> OnClick { get; set; }

        public void Refresh(PresentEntity present)
        {
            Initialize(present);
        }

        /// <summary>
        /// SubId must have a value for unit presents, because the unit icon is built from an empty
        /// unit entity for that id; every other type gets a common item icon from the master item.
        /// </summary>
        private void Initialize(PresentEntity present)
        {
            PresentEntity = present;

            if (present.ItemType == GeServerAgent.Model.Entity.Define.ItemType.UNIT)
            {
                var entity = GeServerAgent.Model.Service.UnitService.Instance.CreateEmptyUnitEntity(present.SubId.Value, 0, 1);
                var unitIcon = UnitIcon.GetInstance(entity, itemIconArea, true, false);
            }
            else
            {
                var masterItem = ItemService.Instance.GetMasterItem(present.ItemType, present.SubId, present.Quantity);

                // ランダムガチャふくびき券の名前上書き
                if (masterItem.ItemType == GeServerAgent.Model.Entity.Define.ItemType.GACHA)
                {
                    // The icon below is built after this, so it shows the present's title and the
                    // Param1 resource instead of the master values.
                    masterItem.Name = present.PresentTitle;
                    masterItem.ResourceId = present.Param1;
                }

                var icon = SingletonMonoBehaviour<Gemini.Resource.Cache.CommonComponentPrefabCache>.Instance
                    .MakeItemIcon(itemIconArea, masterItem);
                icon.ShowItemQuantity(true);
                icon.SetLimitedDate(masterItem.StartAt, masterItem.EndAt);

                // こちらでアイテムの表示サイズをいじるとほかの箇所にの表示サイズに影響をあたるのでローカルで修正
                icon.transform.localScale = new Vector3(0.72f, 0.72f);

                // SubId and PlusValue must have values here; the plus value is marked as maxed
                // once it reaches the accessory cap.
                if (present.hasEquipmentPlusValue())
                {
                    long subId = present.SubId.Value;
                    var maxPlusValue = GeServerAgent.Model.Service.AccessoryService.Instance.GetAccessoryMaxPlusValue(subId);
                    icon.SetPulsValue((int)present.PlusValue.Value, present.PlusValue.Value >= maxPlusValue);
                }
            }

            this.Bind();
        }

        private void Bind()
        {
            // OnClick is read only when the button is pressed, so the owner can set it after
            // Refresh has run.
            this.receiveButton.OnClick(_ => { this.OnClick?.Invoke(this.PresentEntity); });
        }

        protected override void OnSelect()
        {

        }

        protected override void OnUnselect()
        {

        }

        internal void SetPresent(PresentEntity present, BaseItemEntity item)
        {
            itemName.text = present.PresentTitle;
            itemDescription.text = present.Description;

            // Received presents show the date as a receipt date and others show it as a deadline,
            // both as yyyy/MM/dd HH:mm; the receive button is hidden once the present is received.
            if (present.IsReceived)
            {
                limitDate.text = "受取日時:" + present.LimitDate.ToString("yyyy/MM/dd HH:mm");
            }
            else
            {
                limitDate.text = "受取期限:" + present.LimitDate.ToString("yyyy/MM/dd HH:mm");
            }

            receiveButton.gameObject.SetActive(!present.IsReceived);
        }
    }
}
