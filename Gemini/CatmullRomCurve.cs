/*
 * Catmull-Rom splines over float, Vector2 and Vector3 control points. The base class maps a
 * parameter in [0,1] onto one segment of Values and passes four neighbouring points to CalcCubic.
 * Each subclass builds a cubic from the middle two points and their tangents through
 * CurveUtil.MakeCubic.
 */
namespace Gemini
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class CatmullRomCurveBase<T> : CurveUtil.ICurve<T>
    {
        private List<T> Values = new List<T>();

        public T GetValue(float s)
        {
            // With fewer than two points there is no segment to interpolate, so the default value
            // or the single point is returned.
            if (this.Values.Count <= 0)
            {
                return default(T);
            }
            else if (this.Values.Count == 1)
            {
                return this.Values[0];
            }

            if (s <= 0f)
            {
                return this.Values[0];
            }
            else if (s >= 1f)
            {
                return this.Values[this.Values.Count - 1];
            }

            // With five values and s = 0.6, f is 2.4, so the segment runs from Values[2] to
            // Values[3] at t = 0.4, with prev 1 and next 4. At the first and last segment,
            // clamping repeats the end point as the missing neighbour.
            var f = s * (this.Values.Count - 1);
            var i = Mathf.FloorToInt(f);
            var t = f - i;

            var prevIndex = Mathf.Clamp(i - 1, 0, this.Values.Count - 1);
            var fromIndex = Mathf.Clamp(i + 0, 0, this.Values.Count - 1);
            var toIndex   = Mathf.Clamp(i + 1, 0, this.Values.Count - 1);
            var nextIndex = Mathf.Clamp(i + 2, 0, this.Values.Count - 1);

            return CalcCubic(this.Values[prevIndex], this.Values[fromIndex], this.Values[toIndex], this.Values[nextIndex], t);
        }

        public abstract T CalcCubic(T p0, T p1, T p2, T p3, float t);
    }

    public class CatmullRomCurve : CatmullRomCurveBase<float>
    {
        public override float CalcCubic(float p0, float p1, float p2, float p3, float t)
        {
            // Each tangent is half the difference of the point's two neighbours, the usual
            // Catmull-Rom tangent.
            var v0 = (p2 - p0) * 0.5f;
            var v1 = (p3 - p1) * 0.5f;
            return CurveUtil.MakeCubic(p1, p2, v0, v1)(t);
        }
    }

    public class CatmullRomCurveVec2 : CatmullRomCurveBase<Vector2>
    {
        public override Vector2 CalcCubic(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            var v0 = (p2 - p0) * 0.5f;
            var v1 = (p3 - p1) * 0.5f;
            return CurveUtil.MakeCubic(p1, p2, v0, v1)(t);
        }
    }

    public class CatmullRomCurveVec3 : CatmullRomCurveBase<Vector3>
    {
        public override Vector3 CalcCubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var v0 = (p2 - p0) * 0.5f;
            var v1 = (p3 - p1) * 0.5f;
            return CurveUtil.MakeCubic(p1, p2, v0, v1)(t);
        }
    }
}
