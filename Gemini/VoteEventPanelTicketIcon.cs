/*
 * Draws one vote ticket entry: Refresh builds an item icon inside iconArea from the given item,
 * scales it to that area, enables long click, and writes the item's name and held quantity into
 * the two text fields. The entry is kept inactive while it is being rebuilt and reactivated at the
 * end.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteEventPanelTicketIcon : IconBase
    {
        /// <summary>
        /// 图标表示用领域
        /// </summary>
        [SerializeField]
        private Transform iconArea;

        /// <summary>
        /// 物品名称显示文本
        /// </summary>
        [SerializeField]
        private Text itemName;

        /// <summary>
        /// 持有数量显示文本
        /// </summary>
        [SerializeField]
        private Text quantity;

        public void Refresh(BaseItemEntity itemBase)
        {
            // Deactivated while the child icon is built and the texts are set, then shown again at
            // the end of Refresh.
            this.gameObject.SetActive(false);

            var icon = CommonComponentPrefabCache.Instance.MakeItemIcon(this.iconArea, itemBase, includeName: false, quantityDisplay: true, iconSize: null, buttonEnabled: true);

            var iconPanel = icon.gameObject.GetComponent<RectTransform>();

            var iconParent = this.iconArea.gameObject.GetComponent<RectTransform>();

            // The x scale is iconArea width divided by icon height, and the y scale is iconArea
            // height divided by icon height. For example, an 80×80 area and a 40×40 icon give a
            // scale of 2,2.
            icon.transform.localScale = new Vector2(iconParent.sizeDelta.x / iconPanel.sizeDelta.y,
                                                iconParent.sizeDelta.y / iconPanel.sizeDelta.y);

            icon.IsLongClickable = true;

            this.itemName.text = itemBase.Name;
            // Shows the item's quantity as a plain number, with no formatting.
            this.quantity.text = itemBase.Quantity.ToString();

            this.gameObject.SetActive(true);
        }

        private void Initialize()
        {

        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// 选取时的处理
        /// </summary>
        protected override void OnSelect()
        {
        }

        /// <summary>
        /// 取消选取时的处理
        /// </summary>
        protected override void OnUnselect()
        {
        }


    }
}
