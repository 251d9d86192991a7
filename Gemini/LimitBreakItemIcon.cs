/*
 * Shows one limit-break material as a row. Refresh stores the item and, for a non-null item,
 * writes its name and builds a child item icon under iconRoot, scaled to an 80 by 80 area.
 * SetItemNecessary then writes the possessed and required counts. When the player has too few, it
 * greys out the row and shows how many more are needed.
 */
using UnityEngine;
using UnityEngine.UI;

using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    public class LimitBreakItemIcon : IconBase
    {
        [SerializeField] private Text itemNameText;
        [SerializeField] private Text requiredText;
        [SerializeField] private Text posessionText;
        [SerializeField] private Transform iconRoot;
        [SerializeField] private Image itemNameImage;
        [SerializeField] private Image necessaryImage;
        [SerializeField] private Image iconFrameImage;
        [SerializeField] private Text necessaryText;
        [SerializeField] private Text necessarySlashText;
        [SerializeField] private Text necessaryNecessaryText;

        private ItemIcon itemIcon;

        private static Color SelectedColor = new Color(0.32f, 0.32f, 0.32f, 1f);
        private static Color UnselectedColor = new Color(1f, 1f, 1f, 1f);
        private static Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        public BaseItemEntity ItemEntity { get; private set; }

        public void Refresh(BaseItemEntity itemEntity)
        {
            Initialize(itemEntity);
        }

        private void Initialize(BaseItemEntity itemEntity)
        {
            // requiredText is hidden on every refresh; for a null item only ItemEntity is cleared
            // and the other texts keep their earlier values.
            requiredText.gameObject.SetActive(false);
            ItemEntity = itemEntity;
            if (itemEntity == null) return;

            itemNameText.text = itemEntity.Name;

            // Each call makes a new icon under iconRoot and replaces the itemIcon reference.
            itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(iconRoot, itemEntity, false, true);
            itemIcon.IsLongClickable = false;
            itemIcon.SetLimitedDate(itemEntity.StartAt, itemEntity.EndAt);

            // アイコンの大きさ調整
            RectTransform itemTransform = itemIcon.gameObject.GetComponent<RectTransform>();
            float width = itemTransform.sizeDelta.x;
            float height = itemTransform.sizeDelta.y;
            // The scale factors make the icon's sizeDelta cover 80 by 80. For example, a 120 by
            // 100 icon gets scale 0.667 by 0.8.
            float x = 80f / width;
            float y = 80f / height;
            itemIcon.transform.localScale = new Vector2(x, y);
        }

        public override void Dispose()
        {
            base.Dispose();
        }


        /// <summary>
        /// インスタンスとカテゴリ特化のアイテム必要数をセット
        /// </summary>
        public void SetItemNecessary(int required, int posession)
        {
            // Example: required 5 and possession 3 apply the disabled colour, show a note that 2
            // more are needed, and label the row "3 / 5". The else branch only hides the note and
            // does not reset colours set by an earlier call.
            if (required > posession)
            {
                SetColor(DisabledColor);
                necessaryText.gameObject.SetActive(true);
                necessaryText.text = string.Format("あと{0}個必要です", required - posession);
            }
            else
            {
                necessaryText.gameObject.SetActive(false);
            }
            posessionText.text = string.Format("{0} / {1}", posession, required);
        }

        private void SetColor(Color col)
        {
            // The child icon always gets the same dark tint, while the frame, name and count parts
            // get the passed colour.
            if (itemIcon != null)
            {
                itemIcon.SetImageColor(new Color(0.32f, 0.32f, 0.32f));
            }
            itemNameImage.color = col;
            necessaryImage.color = col;
            iconFrameImage.color = col;
            itemNameText.color = col;
            posessionText.color = col;
            necessarySlashText.color = col;
            necessaryNecessaryText.color = col;
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }

    }
}
