/*
 * Static helpers that move a RectTransform's local or world position along a straight line between
 * two points; the progress value is passed straight to Vector3.Lerp, which clamps it to 0 through
 * 1.
 */
using UnityEngine;

namespace General
{
    public static class AnimationMethod
    {
        private static Vector3 CurveVector3(Vector3 fromPos, Vector3 toPos, float value)
        {
            // With value 0.5, the result is the midpoint of fromPos and toPos.
            return Vector3.Lerp(fromPos, toPos, value);
        }

        public static void AnimationLocalPosition(RectTransform rectTransform, Vector3 fromPos, Vector3 toPos,
            float value)
        {
            rectTransform.localPosition = CurveVector3(fromPos, toPos, value);
        }

        public static void AnimationWorldPosition(RectTransform rectTransform, Vector3 fromPos, Vector3 toPos,
            float value)
        {
            rectTransform.position = CurveVector3(fromPos, toPos, value);
        }
    }
}
