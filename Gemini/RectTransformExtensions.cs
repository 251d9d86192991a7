/*
 * Extension methods that size, place, pivot, scale and rotate a RectTransform, plus builders for
 * coroutines that animate its anchored position, scale and angle. The size setters turn a wanted
 * rect size into sizeDelta by subtracting the part the anchors already take from the parent rect,
 * so they depend on the current anchors and the parent's current rect. The animation methods pass
 * a setter, a curve and a time-delta callback to CoroutineUtil.Move. The To variants build their
 * curve from the current value when they are called, not when the returned enumerator first runs.
 */
using UnityEngine;
using System.Collections;
using static Gemini.CurveUtil;

namespace Gemini
{
    public static class RectTransformExtensions
    {
        public static void SetLocalScale(this RectTransform tr, float scale)
        {
            tr.localScale = new Vector3(scale, scale, scale);
        }

        public static void SetLocalScale(this RectTransform tr, Vector2 scale)
        {
            // Only x and y come from the argument; the current z scale is kept.
            tr.localScale = new Vector3(scale.x, scale.y, tr.localScale.z);
        }

        public static void SetLocalScale(this RectTransform tr, Vector3 scale)
        {
            tr.localScale = scale;
        }

        public static void MultiplyLocalScale(this RectTransform tr, float scale)
        {
            tr.localScale = Vector3.Scale(tr.localScale, new Vector3(scale, scale, scale));
        }

        public static void MultiplyLocalScale(this RectTransform tr, Vector2 scale)
        {
            tr.localScale = Vector3.Scale(tr.localScale, new Vector3(scale.x, scale.y, tr.localScale.z));
        }

        public static void MultiplyLocalScale(this RectTransform tr, Vector3 scale)
        {
            tr.localScale = Vector3.Scale(tr.localScale, scale);
        }

        public static void SetWidthDelta(this RectTransform tr, float width)
        {
            // sizeDelta is the size beyond the anchor span, so this equals the rect width only
            // when the anchors do not stretch horizontally.
            tr.sizeDelta = new Vector2(width, tr.sizeDelta.y);
        }

        public static void SetHeightDelta(this RectTransform tr, float height)
        {
            tr.sizeDelta = new Vector2(tr.sizeDelta.x, height);
        }

        public static void SetSize(this RectTransform tr, Vector2 size)
        {
            var parent = tr.parent as RectTransform;
            // Example: anchors 0 to 1 on x, parent width 800, wanted width 600 gives sizeDelta.x =
            // 600 - 800 = -200. Without a RectTransform parent, size is used as sizeDelta
            // directly.
            tr.sizeDelta = size - (parent == null ? Vector2.zero : Vector2.Scale(tr.anchorMax - tr.anchorMin, parent.rect.size));
        }

        public static void SetWidth(this RectTransform tr, float width, bool preserveAspect = false)
        {
            // The aspect branch takes its ratio from the current rect, so it needs a positive
            // width; a zero width falls through to the plain branch and the height is left as it
            // is.
            if (preserveAspect && tr.rect.width > 0)
            {
                // Example: a 200 by 100 rect set to width 300 gets height 300 * 100 / 200 = 150.
                float height = width * tr.rect.height / tr.rect.width;
                tr.SetSize(new Vector2(width, height));
            }
            else
            {
                RectTransform parent = tr.parent as RectTransform;
                // Same anchor-span subtraction as SetSize, for x only, so the height is left
                // alone.
                float delta = width - (parent == null ? 0 : (tr.anchorMax.x - tr.anchorMin.x) * parent.rect.width);
                tr.SetWidthDelta(delta);
            }
        }

        public static void SetHeight(this RectTransform tr, float height, bool preserveAspect = false)
        {
            // Mirror of SetWidth: a zero height skips the aspect branch.
            if (preserveAspect && tr.rect.height > 0)
            {
                float width = height * tr.rect.width / tr.rect.height;
                tr.SetSize(new Vector2(width, height));
            }
            else
            {
                RectTransform parent = tr.parent as RectTransform;
                float delta = height - (parent == null ? 0 : (tr.anchorMax.y - tr.anchorMin.y) * parent.rect.height);
                tr.SetHeightDelta(delta);
            }
        }

        public static void SetPivot(this RectTransform tr, Vector2 pivot, bool preserveWorldCorners = true)
        {
            if (preserveWorldCorners)
            {
                // rect.size scaled by -pivot is the bottom-left corner in local space, so these
                // are that corner's world positions under the old and the new pivot.
                Vector3 oldPivotInWorld = tr.TransformPoint(Vector2.Scale(tr.rect.size, -tr.pivot));
                Vector3 newPivotInWorld = tr.TransformPoint(Vector2.Scale(tr.rect.size, -pivot));
                // Shifting the position by the difference keeps the corner, and so the whole rect,
                // fixed in the world once the pivot changes.
                tr.position += oldPivotInWorld - newPivotInWorld;
            }
            // Assigned last because both corner positions above read the pivot from their own
            // arguments while tr.rect stays the same.
            tr.pivot = pivot;
        }

        public static void SetStretchAnchor(this RectTransform tr, Vector2 padding = default)
        {
            tr.pivot = new Vector2(0.5f, 0.5f);
            // With anchors spanning the whole parent, sizeDelta is the extra size beyond it: zero
            // matches the parent, positive padding grows past it, negative padding insets.
            tr.sizeDelta = padding;
            tr.anchorMin = Vector2.zero;
            tr.anchorMax = Vector2.one;
            tr.anchoredPosition = Vector2.zero;
        }

        public static void StretchToParentPreserveAspect(this RectTransform tr, float aspect)
        {
            var parent = tr.parent as RectTransform;

            if (parent == null)
            {
                // Without a RectTransform parent there is nothing to fit, and the transform is
                // left unchanged.
                return;
            }

            tr.pivot = tr.anchorMin = tr.anchorMax = new Vector2(0.5f, 0.5f);
            // aspect is width over height, and the result covers the parent, overflowing on one
            // axis. Parent 800 by 600 (ratio 1.33): aspect 1 gives 800 by 800; aspect 2 gives 1200
            // by 600. The anchors meet at one point, so sizeDelta is the full size.
            tr.sizeDelta = aspect <= parent.rect.width / parent.rect.height ?
                new Vector2(parent.rect.width, parent.rect.width / aspect) :
                new Vector2(parent.rect.height * aspect, parent.rect.height);
            tr.anchoredPosition = Vector2.zero;
        }

        public static void SetWorldCornersToScreen(this RectTransform tr, Camera camera)
        {
            tr.anchorMax = tr.anchorMin = tr.pivot = new Vector2(0.5f, 0.5f);
            // Anchors, pivot and rotation are reset first so that the local axes used by the
            // conversions below line up with the screen.
            tr.rotation = Quaternion.identity;
            // Screen center mapped into the parent's local space becomes the new local position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(tr.parent as RectTransform, 0.5f * new Vector2(Screen.width, Screen.height), camera, out Vector2 center);
            // The screen corners are mapped into tr's own local space, so their difference is the
            // screen size in tr's units, whatever its current position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, new Vector2(0, 0), camera, out Vector2 worldBL);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, new Vector2(Screen.width, Screen.height), camera, out Vector2 worldTR);
            tr.localPosition = center;
            // Since anchorMin equals anchorMax, the anchor term in SetWidth and SetHeight is zero
            // and the size goes straight into sizeDelta.
            tr.SetWidth(worldTR.x - worldBL.x);
            tr.SetHeight(worldTR.y - worldBL.y);
        }

        public static void SetRadian(this RectTransform tr, float radian)
        {
            // The angle is given in radians and is applied around the local Z axis.
            tr.localRotation = Quaternion.Euler(0, 0, Mathf.Rad2Deg * radian);
        }

        public static IEnumerator Move(this RectTransform tr, Curve<Vector2> curve, float time, TimeNode timeNode)
        {
            // The delta is passed as a lambda, so it is read from timeNode each time
            // CoroutineUtil.Move calls it rather than once here.
            return CoroutineUtil.Move(p => tr.anchoredPosition = p, curve, time, () => timeNode.Delta);
        }

        public static IEnumerator Move(this RectTransform tr, Curve<Vector2> curve, Curve<float> easing, float time, TimeNode timeNode)
        {
            // Eased progress is fed into the curve, so the easing changes the timing while the
            // path stays the same.
            return tr.Move(s => curve(easing(s)), time, timeNode);
        }

        public static IEnumerator MoveTo(this RectTransform tr, Vector2 to, float time, TimeNode timeNode)
        {
            // anchoredPosition is read here when MoveTo is called, not when the coroutine first
            // steps, so a later move before it starts is overwritten by the first frame.
            return tr.Move(CurveUtil.MakeLine(tr.anchoredPosition, to), time, timeNode);
        }

        public static IEnumerator MoveTo(this RectTransform tr, Vector2 to, Curve<float> easing, float time, TimeNode timeNode)
        {
            // The start point is read from anchoredPosition once, so the motion follows the
            // easing along a fixed line to the target.
            return tr.Move(CurveUtil.MakeLine(tr.anchoredPosition, to), easing, time, timeNode);
        }

        public static IEnumerator MoveScale(this RectTransform tr, Curve<Vector2> curve, float time, TimeNode timeNode)
        {
            // SetLocalScale with a Vector2 keeps the current z scale on every step.
            return CoroutineUtil.Move(p => tr.SetLocalScale(p), curve, time, () => timeNode.Delta);
        }

        public static IEnumerator MoveScale(this RectTransform tr, Curve<Vector2> curve, Curve<float> easing, float time, TimeNode timeNode)
        {
            return tr.MoveScale(s => curve(easing(s)), time, timeNode);
        }

        public static IEnumerator MoveScaleTo(this RectTransform tr, Vector2 to, float time, TimeNode timeNode)
        {
            // The cast drops z from the start scale; the z scale stays unchanged throughout.
            return tr.MoveScale(CurveUtil.MakeLine((Vector2)tr.localScale, to), time, timeNode);
        }

        public static IEnumerator MoveScaleTo(this RectTransform tr, Vector2 to, Curve<float> easing, float time, TimeNode timeNode)
        {
            // The start scale is read once, so the scale follows the easing along a fixed line
            // to the target.
            return tr.MoveScale(CurveUtil.MakeLine((Vector2)tr.localScale, to), easing, time, timeNode);
        }

        public static IEnumerator MoveAngle(this RectTransform tr, Curve<float> curve, float time, TimeNode timeNode)
        {
            // Curve values are radians and go through SetRadian, so angles beyond a full turn keep
            // their value along the curve.
            return CoroutineUtil.Move(x => tr.SetRadian(x), curve, time, () => timeNode.Delta);
        }

        public static IEnumerator MoveAngle(this RectTransform tr, Curve<float> curve, Curve<float> easing, float time, TimeNode timeNode)
        {
            return tr.MoveAngle(s => curve(easing(s)), time, timeNode);
        }

        public static IEnumerator MoveAngleTo(this RectTransform tr, float to, float time, TimeNode timeNode)
        {
            // s => s is the identity easing, giving a linear progression.
            return MoveAngleTo(tr, to, s => s, time, timeNode);
        }

        public static IEnumerator MoveAngleTo(this RectTransform tr, float to, Curve<float> easing, float time, TimeNode timeNode)
        {
            // Unlike MoveAngle, this interpolates between two orientations with Quaternion.Lerp,
            // so the target is an orientation rather than an angle count. The start is captured
            // when the method is called.
            Quaternion fromQ = tr.localRotation;
            Quaternion toQ = Quaternion.AngleAxis(Mathf.Rad2Deg * to, new Vector3(0, 0, 1));
            return CoroutineUtil.Move<Quaternion>(q => tr.localRotation = q, s => Quaternion.Lerp(fromQ, toQ, easing(s)), time, () => timeNode.Delta);
        }
    }
}
