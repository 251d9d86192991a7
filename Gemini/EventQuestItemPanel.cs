/*
 * Shows up to two event quest items, each with a name, a quantity and a resized icon. The caller
 * sets the visible layout with SetItemObjectState and then fills slots with SetItemInfo, using One
 * alone or Left and Right together. Each slot's image transform becomes the parent of the created
 * icon. On deploy the panel is scaled and moved when the screen is wider than 16:9.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class EventQuestItemPanel : DeployableComponentBase
    {
        [SerializeField]
        Text title;

        [SerializeField]
        GameObject oneItemObj;

        [SerializeField]
        Image oneItemImage;

        [SerializeField]
        Text oneItemNameText;

        [SerializeField]
        Text oneItemQuantityText;

        [SerializeField]
        GameObject leftItemObj;

        [SerializeField]
        Image leftItemImage;

        [SerializeField]
        Text leftItemNameText;

        [SerializeField]
        Text leftItemQuantityText;

        [SerializeField]
        GameObject rightItemObj;

        [SerializeField]
        Image rightItemImage;

        [SerializeField]
        Text rightItemNameText;

        [SerializeField]
        Text rightItemQuantityText;

        /// <summary>
        /// Font size given to Left and Right item names of 12 characters or more.
        /// </summary>
        const int reductionFontSize = 15;

        public string TitleText
        {
            set
            {
                title.text = value;
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                // This fixed anchored position goes with the wide-screen scale. Narrower screens
                // keep the layout's own scale and position.
                gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(272, -280);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A single item gets a 65-unit icon and keeps its font size. A side item gets 55 units,
        /// and its name shrinks to size 15 at 12 or more characters. Nothing here sets the font
        /// size back, so a side slot that was shrunk stays at 15 for later shorter names.
        /// </summary>
        void InitializeItem(BaseItemEntity itemEntity, Transform itemIconTransform, Text itemNameText, Text itemQuantityText, bool isOne = false)
        {
            float iconSize = 55;
            if (isOne)
            {
                iconSize = 65;
            }
            int textLimit = 12;
            itemNameText.text = itemEntity.Name;
            itemQuantityText.text = itemEntity.Quantity.ToString();
            if (itemNameText.text.Length >= textLimit && !isOne)
            {
                itemNameText.fontSize = reductionFontSize;
            }

            ItemIcon icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                itemIconTransform,
                itemEntity,
                false,
                true
            );
            icon.IsLongClickable = true;
            icon.SetLimitedDate(itemEntity.StartAt, itemEntity.EndAt);
            RectTransform iconRect = icon.gameObject.GetComponent<RectTransform>();
            float origW = iconRect.sizeDelta.x;     //アイテムアイコンの本来与えられているサイズを取得
            float origH = iconRect.sizeDelta.y;

            // The scale is worked out per axis: a single icon with a 130 by 130 sizeDelta gets
            // 65/130 = 0.5, and a side icon of 110 by 110 gets 55/110 = 0.5.
            float curW = iconSize;
            float curH = iconSize;

            //本来のサイズと表示したいイメージサイズから拡張値を取得する
            float scaleW = curW / origW;
            float scaleH = curH / origH;
            icon.gameObject.transform.localScale = new Vector2(scaleW, scaleH);
        }

        /// <summary>
        /// Exactly 1 shows the single slot and exactly 2 shows both side slots; any other count
        /// hides all three.
        /// </summary>
        public void SetItemObjectState(int count)
        {
            oneItemObj.gameObject.SetActive(count == 1);
            leftItemObj.gameObject.SetActive(count == 2);
            rightItemObj.gameObject.SetActive(count == 2);
        }

        /// <summary>
        /// The position alone picks the slot and icon size, whatever SetItemObjectState made
        /// visible. Values that match no case set nothing.
        /// </summary>
        public void SetItemInfo(BaseItemEntity itemEntity, Position pos)
        {
            switch (pos)
            {
                case Position.One:
                    InitializeItem(itemEntity, oneItemImage.transform, oneItemNameText, oneItemQuantityText, true);
                    break;
                case Position.Left:
                    InitializeItem(itemEntity, leftItemImage.transform, leftItemNameText, leftItemQuantityText);
                    break;
                case Position.Right:
                    InitializeItem(itemEntity, rightItemImage.transform, rightItemNameText, rightItemQuantityText);
                    break;
            }
        }

        public override void OnUndeploy()
        {
        }

        public enum Position
        {
            One,
            Left,
            Right,
        }
    }
}
