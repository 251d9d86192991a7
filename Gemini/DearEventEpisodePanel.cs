/*
 * Loads a character's standing portrait into an episode panel and adjusts the panel's layout to
 * the screen's aspect ratio. SetStandImage loads the portrait for the unit's current limit-break
 * variation, and standImageRequestId makes sure only the most recent call applies its sprite.
 * Start, which Unity runs once, resets the scroll handle and then moves the panel's parts for
 * screens wider or taller than 16:9. A screen of exactly 16:9 keeps the prefab's layout.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class DearEventEpisodePanel : MonoBehaviour
    {
        [SerializeField]
        private Image standImage;

        [SerializeField]
        private Text characterName;
        public Text CharacterName { get { return characterName; } }

        [SerializeField]
        private EpisodePanel episodePanel;
        public EpisodePanel EpisodePanel { get { return episodePanel; } }

        [SerializeField]
        private ScrollRect scrollView;
        public ScrollRect ScrollView { get { return scrollView; } }

        [SerializeField]
        private Button detailButton;
        public Button DetailButton { get { return detailButton; } }

        [SerializeField]
        private Button presentButton;
        public Button PresentButton { get { return presentButton; } }

        [SerializeField]
        private GameObject shadow;

        [SerializeField]
        private GameObject scrollBar;

        [SerializeField]
        private GameObject handle;

        [SerializeField]
        private GameObject unitImage;

        /// <summary>
        /// In the wide layout these are the scroll view's offsets. The shadow sits ScrollShadowDifY
        /// units inside it at the top and bottom, and the scroll bar is a ScrollBarWidth-wide strip
        /// starting at ScrollBarBaseX.
        /// </summary>
        const float ScrollViewMinX = 180.0f;
        const float ScrollViewMinY = 80.0f;
        const float ScrollViewMaxX = 930.0f;
        const float ScrollViewMaxY = -120.0f;
        const float ScrollShadowDifX = -2.0f;
        const float ScrollShadowDifY = 2.0f;
        const float ScrollBarWidth = 8.0f;
        const float ScrollBarBaseX = 942.0f;
        const float BaseScrollRectHeight = 640.0f;

        // 最新の立ち絵読み込み要求の番号
        private int standImageRequestId = 0;

        /// <summary>
        /// The portrait is hidden first and shown again only by a call whose load succeeds and is
        /// still the latest.
        /// </summary>
        public async System.Threading.Tasks.Task SetStandImage(UnitEntity unit)
        {
            this.standImage.gameObject.SetActive(false);
            // Variation 0 is used when the limit-break service reports no current uncap entity for
            // the unit.
            int variationNumber = 0;
            var uncap = GeServerAgent.Model.Service.LimitBreakService.Instance.GetCurrentUncapEntity(unit);
            if (uncap != null)
            {
                variationNumber = uncap.VariationNumber;
            }

            Sprite sprite = null;
            // Loads once; if Load returns no sprite, the task completes and the portrait stays
            // hidden. A load overtaken by a later call is dropped.
            var requestId = ++standImageRequestId;
            sprite = await UnitStandImageSetting.CreateInstance(unit.UnitId, variationNumber).Load();
            if (sprite == null || requestId != standImageRequestId)
            {
                return;
            }

            // The view setting for the same unit and variation gives the pivot. With
            // anchoredPosition at zero, the pivot alone decides where the sprite sits relative to
            // its anchor.
            var imageSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(unit.UnitId, variationNumber);
            this.standImage.sprite = sprite;
            this.standImage.rectTransform.pivot = Config.ImageUtilityConfig.GetImagePivot(imageSetting, sprite);
            this.standImage.rectTransform.anchoredPosition = Vector2.zero;
            // SetNativeSize sizes the rect from the assigned sprite, so it has to come after the
            // sprite is set.
            this.standImage.SetNativeSize();
            this.standImage.gameObject.SetActive(true);
        }

        private void Start()
        {
            // Zero offsets make the handle fill exactly the area between its anchors.
            handle.GetComponent<RectTransform>().offsetMin = new Vector2(0.0f, 0.0f);
            handle.GetComponent<RectTransform>().offsetMax = new Vector2(0.0f, 0.0f);

            // Wide screens shrink the whole panel and use fixed offsets. For example, the shadow
            // spans y 82 to -122, two units inside the scroll view's 80 to -120, and the scroll
            // bar runs from x 942 to 950.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, null, new Vector2(124.0f, 0.0f), new Vector2(-110.0f, -115.0f));
                presentButton.transform.localPosition = new Vector2(550.0f, -305.0f);
                scrollView.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollViewMinX, ScrollViewMinY);
                scrollView.GetComponent<RectTransform>().offsetMax = new Vector2(ScrollViewMaxX, ScrollViewMaxY);
                shadow.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollViewMinX, ScrollViewMinY+ScrollShadowDifY);
                shadow.GetComponent<RectTransform>().offsetMax = new Vector2(ScrollViewMaxX, ScrollViewMaxY- ScrollShadowDifY);
                scrollBar.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollBarBaseX, ScrollViewMinY);
                scrollBar.GetComponent<RectTransform>().offsetMax = new Vector2(ScrollBarBaseX+ ScrollBarWidth, ScrollViewMaxY);
                presentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(84.0f, -44.0f);
                unitImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(200.0f, 150.0f);
            }
            else if (ScreenUtil.ScreenIsTallerAspectThan(16, 9))
            {
                // The vertical span grows with the height-to-width ratio. At 1024x768, shadowTopY
                // is 640 * 0.75 = 480, which gives a bottom offset of 260 and a top offset of
                // -300. At exactly 16:9 the same values would be 360, 140 and -180.
                var shadowTopY = BaseScrollRectHeight * ((float)Screen.height / Screen.width);
                var shadowMinY = shadowTopY - 220.0f;
                var shadowMaxY = -shadowTopY + ScrollViewMinX;
                scrollView.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollViewMinX, shadowMinY);
                scrollView.GetComponent<RectTransform>().offsetMax = new Vector2(ScrollViewMaxX, shadowMaxY);
                shadow.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollViewMinX, shadowMinY);
                scrollBar.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollBarBaseX, shadowMinY);
                // These assignments replace the shadow and scroll bar offsetMin values set just
                // above, so these are the values that take effect.
                shadow.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollViewMinX, shadowMinY - ScrollShadowDifX);
                shadow.GetComponent<RectTransform>().offsetMax= new Vector2(ScrollViewMaxX, shadowMaxY - ScrollShadowDifY);
                scrollBar.GetComponent<RectTransform>().offsetMin = new Vector2(ScrollBarBaseX, shadowMinY);
                scrollBar.GetComponent<RectTransform>().offsetMax= new Vector2(ScrollBarBaseX + ScrollBarWidth, shadowMaxY);
            }
        }
    }
}
