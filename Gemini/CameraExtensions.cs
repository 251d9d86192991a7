/*
 * Points an orthographic camera at 2D targets: both methods hand the target's position to the
 * transform's SetXY, and ZoomAt2D also sets orthographicSize so the whole rectangle is visible.
 */
using UnityEngine;

namespace Gemini
{
    
    public static class CameraExtensions
    {
        
        public static void LookAt2D(this Camera cam, Vector2 p)
        {
            cam.transform.SetXY(p);
        }
        
        public static void ZoomAt2D(this Camera cam, Rect rect)
        {
            cam.orthographicSize = cam.GetZoomSize2D(rect);
            cam.transform.SetXY(rect.center);
        }
        
        public static float GetZoomSize2D(this Camera cam, Rect rect)
        {
            float screenAspect = cam.aspect;
            float rectAspect = rect.width / rect.height;
            // orthographicSize is half the visible height. With aspect 2, a 4x4 rect fits by
            // height, giving 2; an 8x2 rect is wider than the screen, so its height becomes 8/2,
            // giving 2.
            return .5f * (screenAspect >= rectAspect ? rect.height : rect.width / screenAspect);
        }
    }
}
