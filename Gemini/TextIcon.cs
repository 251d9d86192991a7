/*
 * Builds a captioned icon: a child icon (a unit face or an item) sits at the top of this object,
 * with a name label directly beneath it, and this object's own size is set to enclose both.
 * Initialize chooses and creates the child from the item's type and writes the caption. It then
 * calls SetChildIcon, which positions the child and the label, resizes this object and stores the
 * child in Icon. Finally it reparents this object under the given parent.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
    public class TextIcon : IconBase
    {
        [SerializeField]
        private UnityEngine.UI.Text text;

        /// <summary>
        /// Fixed 110x110 size given to the child icon. The label width and this object's width use
        /// the same 110.
        /// </summary>
        private Vector2 AddIconSize
        {
            get { return new Vector2(110f, 110f); }
        }

        private float TextOffset
        {
            get { return 10f; }
        }

        private float TextMaxHeight
        {
            // Label height is the text's preferred height, capped at 42. Initialize assigns the
            // caption before calling SetChildIcon, so the height reflects the new text.
            get { return Mathf.Min(text.preferredHeight, 42f); }
        }

        public UnityEngine.UI.Text Text
        {
            get { return text; }
        }

        public IconBase Icon { get; set; }

        public void Initialize(GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity item, UnityEngine.Transform parent)
        {
            // Items of type sf are shown as a unit icon built from an empty unit entity for
            // item.Id. Every other type is shown as an item icon made from the master item.
            if (item.ItemType == ConvertibleItemType.sf)
            {
                var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(item.Id);
                var icon = UnitIcon.GetInstance(unitEntity, true, true);
                Text.text = unitEntity.UnitName;
                SetChildIcon(icon);
                icon.LoadFaceImage();
                icon.ShowNewIcon(false);
            }
            else
            {
                var masterItem = ItemService.Instance.GetMasterItem(item.ItemType, item.Id, item.Quantity);
                var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(null, masterItem);
                Text.text = masterItem.Name;
                SetChildIcon(icon);
                icon.ShowItemQuantity(true);

                // A plus value is shown on the icon and flagged as maxed once it reaches the
                // accessory maximum for this id; for example, PlusValue 5 against a max of 5 is
                // flagged. The value is then copied onto masterItem, after the icon was already
                // made from it.
                if (item.hasEquipmentPlusValue())
                {
                    int max = AccessoryService.Instance.GetAccessoryMaxPlusValue(item.Id);
                    icon.SetPulsValue(item.PlusValue, item.PlusValue >= max);
                    masterItem.PlusValue = item.PlusValue;
                }
            }

            // Passing false keeps the local layout values computed above rather than preserving
            // the world position.
            this.gameObject.transform.SetParent(parent.transform, false);
        }

        public void SetChildIcon(IconBase icon)
        {
            var iconTransform = icon.GetComponent<RectTransform>();
            iconTransform.SetParent(this.transform);
            iconTransform.anchorMin = new Vector2(0.5f, 1f);
            iconTransform.anchorMax = new Vector2(0.5f, 1f);
            iconTransform.pivot = new Vector2(0.5f, 1f);
            iconTransform.sizeDelta = AddIconSize;
            iconTransform.anchoredPosition = new Vector2(0, 0);

            var textTransform = text.GetComponent<RectTransform>();
            textTransform.anchorMin = new Vector2(0.5f, 1f);
            textTransform.anchorMax = new Vector2(0.5f, 1f);
            textTransform.pivot = new Vector2(0.5f, 1f);
            textTransform.sizeDelta = new Vector2(110f, TextMaxHeight);
            // The label's top sits below the icon plus the offset: -(110 + 10) = -120. With a
            // 30-pixel label, this object becomes 30 + 10 + 110 = 150 tall.
            textTransform.anchoredPosition = new Vector2(0, -iconTransform.sizeDelta.y - TextOffset);

            // アイコン自身のサイズも動的に決定する
            GetComponent<RectTransform>().sizeDelta = new Vector2(AddIconSize.x, TextMaxHeight + TextOffset + AddIconSize.y);

            Icon = icon;
        }


        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
