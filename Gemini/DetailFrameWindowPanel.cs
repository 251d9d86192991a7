/*
 * Shows one of two frame windows, a narrower left one and a wider full one, in a detail panel.
 * OnDeploy asks the shared prefab cache for both windows and stores them. Refresh, the size
 * setters and the sprite setter then work on those stored windows, so they need OnDeploy to have
 * finished first. On screens wider than the default aspect, OnDeploy also scales both windows and
 * moves the left one. OnUndeploy clears both references, so the next OnDeploy creates new ones.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class DetailFrameWindowPanel : DeployableComponentBase
    {
        /// <summary>
        /// Stays null until OnDeploy finishes and again after OnUndeploy; Refresh and
        /// SetAnotherImageSprite use it without a null check.
        /// </summary>
        private FrameWindow fullWindow = null;
        private FrameWindow leftWindow = null;

        /// <summary>
        /// Both windows share these margins in OnDeploy and differ only in width (842 for the left
        /// window, 1140 for the full one).
        /// </summary>
        private int windowMarginLeft = 140;
        private int windowMarginTop = 80;
        private int windowMarginBottom = 100;
        private int fullWindowWidth = 1140;
        private int leftWindowWidth = 842;

        /// <summary>
        /// Applied only to the left window, and only when ScreenUtil reports a screen wider than
        /// the default aspect.
        /// </summary>
        public static readonly Vector2 LeftWindowAnchoredPositionAtWideAspectRatio = new Vector2(238, -135);

        /// <summary>
        /// After every case at most one window is active; None and any value not listed hide both.
        /// </summary>
        public void Refresh(FrameWindowType windowType)
        {
            switch (windowType)
            {
                case FrameWindowType.None:
                default:
                    leftWindow.gameObject.SetActive(false);
                    fullWindow.gameObject.SetActive(false);
                    break;
                case FrameWindowType.LeftOnly:
                    leftWindow.gameObject.SetActive(true);
                    fullWindow.gameObject.SetActive(false);
                    break;
                case FrameWindowType.RightOnly:
                    leftWindow.gameObject.SetActive(false);
                    fullWindow.gameObject.SetActive(false);
                    break;
                case FrameWindowType.LeftAndRight:
                    leftWindow.gameObject.SetActive(true);
                    fullWindow.gameObject.SetActive(false);
                    break;
                case FrameWindowType.Full:
                    leftWindow.gameObject.SetActive(false);
                    fullWindow.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// FullWindowの幅を設定
        /// </summary>
        /// <param name="width"></param>
        public void SetFullWindowWidth(int width)
        {
            // Does nothing before OnDeploy; only the x of sizeDelta changes, so the current height
            // is kept.
            if (null != fullWindow)
            {
                RectTransform rect = fullWindow.GetRect();
                Vector3 pos = rect.localPosition;
                rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);

            }
        }

        /// <summary>
        /// FullWindowの高さを設定
        /// </summary>
        /// <param name="height"></param>
        public void SetFullWindowHeight(int height, int marginTop)
        {
            if (null != fullWindow)
            {
                RectTransform rect = fullWindow.GetRect();
                Vector3 pos = rect.localPosition;

                // Setting anchorMin.y and anchorMax.y to the same value stops the vertical stretch
                // requested in OnDeploy, so sizeDelta.y below becomes the literal height instead
                // of an offset from the parent's height.
                rect.anchorMin = new Vector2(rect.anchorMin.x, 0.5f);
                rect.anchorMax = new Vector2(rect.anchorMax.x, 0.5f);
                rect.pivot = new Vector2(rect.pivot.x, 0.5f);
                // With the pivot centred vertically, the window's centre moves down by marginTop,
                // for example local y of -80 for a marginTop of 80.
                rect.SetLocalY(-1 * marginTop);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);

            }
        }

        public void SetAnotherImageSprite(Sprite sprite)
        {
            // Throws if OnDeploy has not yet created fullWindow.
            fullWindow.SetAnotherImageSprite(sprite);
        }


        /// <summary>
        /// Each window is created only when its field is null, so redeploying without OnUndeploy
        /// reuses the existing windows; the left window is awaited before the full one is
        /// requested.
        /// </summary>
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (null == leftWindow)
            {
                var window = (await SingletonMonoBehaviour<Resource.Cache.FrameWindowPrefabCache>.Instance.DeployFrameWindow(
                this, new LayoutOption
                {
                    MarginLeft = windowMarginLeft,
                    MarginTop = windowMarginTop,
                    MarginBottom = windowMarginBottom,
                    Width = leftWindowWidth,
                    StretchHeight = true,
                    Background = true
                }));
                leftWindow = window; ;
            }
            if (null == fullWindow)
            {
                var window = (await SingletonMonoBehaviour<Resource.Cache.FrameWindowPrefabCache>.Instance.DeployFrameWindow(
                this, new LayoutOption
                {
                    MarginLeft = windowMarginLeft,
                    MarginTop = windowMarginTop,
                    MarginBottom = windowMarginBottom,
                    Width = fullWindowWidth,
                    StretchHeight = true,
                    Background = true
                }));
                fullWindow = window;
            }

            // Runs on every OnDeploy call, including calls that reuse existing windows, and sets
            // absolute values, so repeating it gives the same result.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                leftWindow.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                fullWindow.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                leftWindow.GetComponent<RectTransform>().anchoredPosition = LeftWindowAnchoredPositionAtWideAspectRatio;
            }
        }

        public override void OnUndeploy()
        {
            // Only the references are dropped here; the windows' GameObjects are not touched in
            // this method.
            leftWindow = null;
            fullWindow = null;
        }
    }
}
