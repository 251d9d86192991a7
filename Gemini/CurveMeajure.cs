/*
 * Approximates the arc length of a curve so that points can be placed by distance along it. The
 * constructor samples pointsSize + 1 evenly spaced parameters, sums GetDistance between
 * neighbouring samples, and stores the running length with each t. GetParameter inverts that table
 * with a binary search and linear interpolation, and GetPoint evaluates the curve at the result.
 */
namespace Gemini
{
    using System.Collections.Generic;
    using System.Linq;
    using static Gemini.CurveUtil;

    /// <summary>
    /// 曲線の長さ計測
    /// </summary>
    /// <typeparam name="T">曲線の型</typeparam>
    public class CurveMeajure<T>
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pointsSize">補間点数</param>
        /// <param name="GetDistance">p0~p1を求める関数</param>
        public CurveMeajure(Curve<T> curve, int pointsSize, System.Func<T, T, float> GetDistance)
        {
            this.curve = curve;
            T prev = default(T);
            float length = 0f;

            // With pointsSize 0, t is 0f / 0, which is NaN.
            for (var i = 0; i <= pointsSize; i++)
            {
                var t = (float)i / pointsSize;
                var p = curve(t);
                length += i == 0 ? 0f : GetDistance(prev, p);
                points.Add(new Point()
                {
                    t = t,
                    length = length
                });
                prev = p;
            }
        }

        public Curve<T> Curve => curve;
        public float Length => points.Last().length;

        public float GetParameter(float length)
        {
            if (length <= 0)
            {
                return 0;
            }
            else if (length >= Length)
            {
                return 1;
            }
            else
            {
                // The range checks above guarantee 0 < length < Length. The lower bound is
                // therefore at least 1, because points[0] has length 0, and at most the last
                // index, so both i - 1 and i are valid.
                var i = points.FindLowerBound(length, (p, l) => p.length < length);

                var p0 = points[i-1];
                var p1 = points[i];
                // If the samples are t 0.5 at length 4 and t 0.75 at length 6, a target of 5 gives
                // r = 0.5 and t = 0.625. The divisor is never zero, because p0.length < length <=
                // p1.length.
                var r  = (length - p0.length) / (p1.length - p0.length);
                return p0.t * (1 - r) + p1.t * r;
            }
        }

        public T GetPoint(float length)
        {
            return curve(GetParameter(length));
        }

        private struct Point
        {
            public float t;
            public float length;
        }

        private Curve<T> curve;
        private List<Point> points = new List<Point>();
    }
}
