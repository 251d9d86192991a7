/*
 * Sizes a UI Image against a fixed 1280×720 reference layout, using one of several modes.
 * BackgroundImageResizer is a small fluent builder: SetImage and SetResizeType store their
 * argument and return the same instance, so the calls can be chained before Resize hands the
 * stored pair to the Resize extension. That extension first restores the sprite's native size and
 * centres the anchors. It then stretches the image to its parent, scales it to the reference width
 * or height, or scales it to cover both.
 */
namespace Gemini
{
    using UnityEngine;
    using UnityEngine.UI;
    using GeServerAgent.Utility;

    public class BackgroundImageResizer
    {
        private BackgroundImageResizeType _resizeType;
        private Image _targetImage;

        public BackgroundImageResizer SetImage(Image targetImage)
        {
            this._targetImage = targetImage;
            return this;
        }

        public BackgroundImageResizer SetResizeType(BackgroundImageResizeType resizeType)
        {
            this._resizeType = resizeType;
            return this;
        }

        /// <summary>
        /// If SetImage was never called, the image is null and the extension returns without
        /// changes; if SetResizeType was never called, the enum member with value zero is used.
        /// </summary>
        public void Resize()
        {
            this._resizeType.Resize(this._targetImage);
        }
    }

    public static class BackgroundImageResizeTypeEx
    {
        /// <summary>
        /// Reference canvas size in UI units. Every fit mode scales against these numbers, not
        /// against the real screen.
        /// </summary>
        private static readonly float Width = 1280f;
        private static readonly float Height = 720f;
        /// <summary>
        /// Static readonly fields are set once, when the class is first used, so a later change of
        /// resolution is not reflected in them.
        /// </summary>
        private static readonly int ScreenWidth = Screen.currentResolution.width;
        private static readonly int ScreenHeight = Screen.currentResolution.height;
        private static readonly float RatioX = Width / (float)Screen.currentResolution.width;
        private static readonly float RatioY = Height / (float)Screen.currentResolution.height;

        /// <summary>
        /// Compares the screen's aspect, as ScreenUtil.GetAspect reports it, with the aspect of
        /// 16:9.
        /// </summary>
        public static bool IsScreenAspectWide()
        {
            return ScreenUtil.GetAspect(16, 9) < ScreenUtil.GetAspect(ScreenWidth, ScreenHeight);
        }

        public static void Resize(this BackgroundImageResizeType resizeType, Image targetImage)
        {
            if (targetImage == null)
            {
                return;
            }

            // SetNativeSize resets sizeDelta to the sprite's own size. CalcFit and
            // CalcFitWidthOrHeight read that as their starting size, and NativeSize mode keeps it
            // unchanged.
            targetImage.SetNativeSize();

            var rt = targetImage.rectTransform;
            // With anchorMin equal to anchorMax, sizeDelta is the drawn size of the rect, so the
            // scaled values written below are the final size.
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);

            switch (resizeType)
            {
                case BackgroundImageResizeType.Fit:
                    {
                        // Stretch anchors with a zero sizeDelta make the image match the
                        // parent's size.
                        targetImage.rectTransform.anchorMin = new Vector2(0f, 0f);
                        targetImage.rectTransform.anchorMax = new Vector2(1f, 1f);
                        targetImage.rectTransform.sizeDelta = Vector2.zero;
                    }
                    break;


                case BackgroundImageResizeType.FitWidth:
                    CalcFit(rt, true);
                    break;

                case BackgroundImageResizeType.FitHeight:
                    CalcFit(rt, false);
                    break;
                   
                case BackgroundImageResizeType.FitWidthOrHeight:
                    CalcFitWidthOrHeight(rt);
                    break;

                case BackgroundImageResizeType.NativeSize:
                    //No Resize
                    break;
            }
        }

        /// <summary>
        /// Keeps the aspect ratio and scales one axis to the reference. For example, a 1920×1080
        /// sprite under width fit gets a ratio of 1280/1920 ≈ 0.667 and becomes 1280×720, and a
        /// 1000×1000 sprite under height fit becomes 720×720.
        /// </summary>
        private static void CalcFit(RectTransform rectTransform, bool isWidth)
        {
            var size = rectTransform.sizeDelta;
            try
            {
                // Float division by zero yields Infinity instead of throwing, so this catch never
                // runs for a zero size. Width fit scales to 1280 wide; height fit scales to
                // 720 high.
                float ratio = (isWidth ? (Width / size.x * 1f) : (Height / size.y * 1f));
                rectTransform.sizeDelta = (size * ratio);
            }
            catch (System.DivideByZeroException)
            {
                rectTransform.sizeDelta = size;
            }
        }

        /// <summary>
        /// widthとheightを内包するように背景を調整
        /// </summary>
        /// <param name="rectTransform"></param>
        private static void CalcFitWidthOrHeight(RectTransform rectTransform)
        {
            var size = rectTransform.sizeDelta;
            try
            {
                float ratioWidth = (Width / size.x * 1f);
                float ratioHeight = (Height / size.y * 1f);

                // Taking the larger ratio makes the image cover the whole 1280×720 area and
                // overflow on the other axis. A 1000×500 sprite gives ratios of 1.28 and 1.44, so
                // 1.44 wins and the result is 1440×720.
                float resizedRatio = ratioWidth >= ratioHeight ? ratioWidth : ratioHeight;
                rectTransform.sizeDelta = (size * resizedRatio);
            }
            catch (System.DivideByZeroException)
            {
                rectTransform.sizeDelta = size;
            }
        }
    }
}
