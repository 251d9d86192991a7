/*
 * Screen-shape helpers that compare the current screen's aspect with 16:9 or with a reference
 * WebGL canvas size, then scale transforms or place UI rects to match. The WebGL width and height
 * are mutable static fields read by every WebGL helper, so changing them changes all of those
 * results.
 */
using UnityEngine;

namespace Gemini
{
    public static class ScreenUtil
    {
        public static readonly Vector3 SCALE_FOR_WIDE_SCREEN = new Vector3(0.8f, 0.8f, 1f);
        /// <summary>
        /// The default 1152×720 is an aspect of 1.6.
        /// </summary>
        public static int webGLScreenWidth = 1152;
        public static int webGLScreenHeight = 720;

        // Sets position and anchor offset.
        public static void SetPosition(GameObject obj, Vector3? pos = null, Vector2? offsetLeftBottom = null, Vector2? offsetRightTop = null)
        {
            SetPosition(obj.GetComponent<RectTransform>(), pos, offsetLeftBottom, offsetRightTop);
        }
        public static void SetPosition(RectTransform transform, Vector3? pos, Vector2? offsetLeftBottom, Vector2? offsetRightTop)
        {
            // Each part is set only when given, so a null leaves that offset or the position as it
            // is.
            if (offsetLeftBottom != null)
            {
                transform.offsetMin = offsetLeftBottom.Value;
            }
            
            if (offsetRightTop != null)
            {
                transform.offsetMax = offsetRightTop.Value;
            }
            
            if (pos != null)
            {
                transform.localPosition = pos.Value;
            }
        }
        
        // Returns the aspect ratio.
        public static float GetAspect(int width, int height)
        {
            // Casting width first makes the division floating point, so 16 and 9 give about 1.78
            // rather than 1.
            return (float)width / height;
        }

        public static float GetWebGLAspect()
        {
            return GetAspect(webGLScreenWidth, webGLScreenHeight);
        }

        public static float GetScreenAspect()
        {
            return GetAspect(Screen.width, Screen.height);
        }

        // Returns true if screen is wide than such as default UI setting.
        public static bool ScreenIsWiderAspectThanDefault()
        {
            return ScreenIsWiderAspectThan(16, 9);
        }
        public static bool ScreenIsWiderAspectThan(int width, int height)
        {
            return GetScreenAspect() > GetAspect(width, height);
        }
        public static bool ScreenIsTallerAspectThan(int width, int height)
        {
            return GetScreenAspect() < GetAspect(width, height);
        }

        // Returns scale which felxible fit screen size.
        public static Vector3 GetScreenFitScale(Sprite sprite, Camera camera = null)
        {
            if (null == camera)
            {
                camera = Camera.main;
            }
            // orthographicSize is half the view height, so aspect times it is half the view width.
            // Dividing by the sprite's half-width gives a uniform scale that makes the sprite fill
            // the view horizontally. Example: size 5 and aspect 16/9 give about 8.89, so a sprite
            // with extents.x 2 gets a scale of about 4.44. A null camera falls back to
            // Camera.main.
            return Vector3.one * camera.aspect * camera.orthographicSize / sprite.bounds.extents.x;
        }

        // Resize transform scale for wider screen.
        public static void TryResizeForWiderScreen(this Transform tansform, Vector3? fallbackScale = null)
        {
            if (ScreenIsWiderAspectThanDefault())
            {
                // Uses a fixed 0.8 scale, not one derived from the actual screen.
                tansform.localScale = SCALE_FOR_WIDE_SCREEN;
            }
            else if (fallbackScale != null)
            {
                tansform.localScale = fallbackScale.Value;
            }
        }

        // Resize transform scale based on WebGL canvas size.
        public static void TryResizeForWiderScreenBasedOnWebGL(this Transform tansform)
        {
            if (ScreenIsWiderAspectThan(webGLScreenWidth, webGLScreenHeight))
            {
                float screenAspect = ScreenUtil.GetScreenAspect();
                float canvasAspect = ScreenUtil.GetWebGLAspect();
                float rate = screenAspect / canvasAspect;

                // Divides the current scale rather than setting it, so calling twice shrinks
                // twice. Example: screen aspect 2.0 against canvas 1.6 gives rate 1.25, so the
                // scale is multiplied by 0.8.
                tansform.localScale /= rate;
            }
        }

        // Returns aspect rate than WebGL canvas.
        public static float GetAspectRateThanWebGL()
        {
            // The reciprocal of that rate: 1.6 / 2.0 = 0.8 for the same screen.
            return GetWebGLAspect() / GetScreenAspect();
        }
    }
}
