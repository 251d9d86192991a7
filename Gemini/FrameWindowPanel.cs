/*
 * Owns two frame windows, a narrow left one and a full-width one. Both are created on first deploy
 * through FrameWindowPrefabCache, with the same margins and a stretched height. The panel shows at
 * most one of them, according to a FrameWindowType. On screens wider than the default aspect it
 * first scales and moves itself. The size setters and the sprite pass-through act on the full
 * window only. Undeploy drops both references, so the next deploy creates new windows.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FrameWindowPanel : DeployableComponentBase
    {
        private int windowMarginLeft = 140;
        private int windowMarginTop = 80;
        private int windowMarginBottom = 100;

        private int fullWindowWidth = 1140;
        private int leftWindowWidth = 842;
        
        private FrameWindow fullWindow;
        private FrameWindow leftWindow;
        
        /// <summary>
        /// Requires a prior deploy, because both windows are dereferenced without a null check.
        /// </summary>
        public void Refresh(FrameWindowType windowType)
        {
            switch (windowType)
            {
                // None and any unlisted value hide both windows.
                case FrameWindowType.None:
                default:
                    leftWindow.gameObject.SetActive(false);
                    fullWindow.gameObject.SetActive(false);
                    break;
                case FrameWindowType.LeftOnly:
                    leftWindow.gameObject.SetActive(true);
                    fullWindow.gameObject.SetActive(false);
                    break;
                // RightOnly shows neither window, since the panel holds no right-side window.
                case FrameWindowType.RightOnly:
                    leftWindow.gameObject.SetActive(false);
                    fullWindow.gameObject.SetActive(false);
                    break;
                // LeftAndRight gives the same result as LeftOnly: only the left window is shown.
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

        public void SetFullWindowWidth(int width)
        {
            // Ignored before deploy; only the width changes, and the height is kept.
            if (null != fullWindow)
            {
                var rect = fullWindow.GetRect();
                
                rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
            }
        }

        public void SetFullWindowHeight(int height, int marginTop)
        {
            if (null != fullWindow)
            {
                var rect = fullWindow.GetRect();

                // Anchors and pivot move to the vertical centre, so the offset and height count
                // from the parent's middle: height 600 with marginTop 40 gives a 600-tall window
                // centred 40 below the middle.
                rect.anchorMin = new Vector2(rect.anchorMin.x, 0.5f);
                rect.anchorMax = new Vector2(rect.anchorMax.x, 0.5f);
                rect.pivot = new Vector2(rect.pivot.x, 0.5f);
                
                rect.SetLocalY(-1 * marginTop);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
            }
        }

        public void SetAnotherImageSprite(Sprite sprite)
        {
            // Unlike the size setters, this one has no null check and needs a deployed panel.
            fullWindow.SetAnotherImageSprite(sprite);
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, new Vector3(-515, 275, 0));
            }
            // The null checks let a repeated deploy reuse existing windows; the left one is
            // awaited and created before the full one.
            if (null == leftWindow)
            {
                leftWindow = await FrameWindowPrefabCache.Instance.DeployFrameWindow(this, new LayoutOption()
                {
                    MarginLeft = windowMarginLeft,
                    MarginTop = windowMarginTop,
                    MarginBottom = windowMarginBottom,
                    Width = leftWindowWidth,
                    StretchHeight = true,
                    Background = true
                });
            }
            
            if (null == fullWindow)
            {
                fullWindow = await FrameWindowPrefabCache.Instance.DeployFrameWindow(this, new LayoutOption()
                {
                    MarginLeft = windowMarginLeft,
                    MarginTop = windowMarginTop,
                    MarginBottom = windowMarginBottom,
                    Width = fullWindowWidth,
                    StretchHeight = true,
                    Background = true
                });
            }
        }

        public override void OnUndeploy()
        {
            // Only the references are dropped; the window objects themselves are not destroyed
            // here.
            leftWindow = null;
            fullWindow = null;
        }
    }
}
