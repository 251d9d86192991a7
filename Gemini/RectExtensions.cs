/*
 * Geometry helpers for Unity's Rect: corners, margins, clamping, containment with tolerance,
 * intersection and union, cutting along a line into nullable halves, mapping normalized sub-rects,
 * and edge adjacency. yMin is treated as bottom and yMax as top throughout. IsConnected combines
 * Overlaps with IsAdjacent so that rects that only touch also count as joined.
 */
using UnityEngine;

namespace Gemini
{
    public static class RectExtensions
    {
        /// <summary>
        /// A null side means the rect lies wholly on the other side of the cut.
        /// </summary>
        public struct CutXResult
        {
            public Rect? left;
            public Rect? right;

            public CutXResult(Rect? left, Rect? right)
            {
                this.left = left;
                this.right = right;
            }
        }
        public struct CutYResult
        {
            public Rect? bottom;
            public Rect? top;

            public CutYResult(Rect? bottom, Rect? top)
            {
                this.bottom = bottom;
                this.top = top;
            }
        }

        public static Vector2 LeftBottom(this Rect rect)
            => new Vector2(rect.xMin, rect.yMin);

        public static Vector2 LeftTop(this Rect rect)
            => new Vector2(rect.xMin, rect.yMax);

        public static Vector2 RightBottom(this Rect rect)
            => new Vector2(rect.xMax, rect.yMin);

        public static Vector2 RightTop(this Rect rect)
            => new Vector2(rect.xMax, rect.yMax);

        public static Rect AddMargin(this Rect rect, float thick)
            => AddMargin(rect, thick, thick, thick, thick);
        public static Rect AddMargin(this Rect rect, float hThick, float vThick)
            => AddMargin(rect, hThick, hThick, vThick, vThick);
        /// <summary>
        /// Negative thickness shrinks the rect; margin 1 on 0..10 gives -1..11.
        /// </summary>
        public static Rect AddMargin(this Rect rect, float left, float right, float bottom, float top)
            => Rect.MinMaxRect(rect.min.x - left, rect.min.y - bottom, rect.max.x + right, rect.max.y + top);

        public static Rect MoveDelta(this Rect rect, Vector2 delta)
            => new Rect(rect.position + delta, rect.size);

        /// <summary>
        /// A point outside snaps to the nearest edge, so (15, 5) in a 0..10 square becomes (10, 5).
        /// </summary>
        public static Vector2 Clamp(this Rect rect, Vector2 p)
        {
            return new Vector2(
                Mathf.Clamp(p.x, rect.xMin, rect.xMax),
                Mathf.Clamp(p.y, rect.yMin, rect.yMax));
        }

        /// <summary>
        /// z is copied unchanged.
        /// </summary>
        public static Vector3 Clamp(this Rect rect, Vector3 p)
        {
            return new Vector3(
                Mathf.Clamp(p.x, rect.xMin, rect.xMax),
                Mathf.Clamp(p.y, rect.yMin, rect.yMax),
                p.z);
        }

        public static float Area(this Rect rect)
        {
            return rect.width * rect.height;
        }

        /// <summary>
        /// tolerance widens the rect on all sides; 0 gives an inclusive edge test, and a negative
        /// value shrinks it.
        /// </summary>
        public static bool Contains(this Rect rect, Vector2 p, float tolerance)
        {
            return rect.xMin <= p.x + tolerance
                && p.x - tolerance <= rect.xMax
                && rect.yMin <= p.y + tolerance
                && p.y - tolerance <= rect.yMax;
        }
        /// <summary>
        /// Zero-size rects count as invalid, so a degenerate rect never intersects anything.
        /// </summary>
        public static bool IsValid(this Rect rect)
        {
            return 0 < rect.width && 0 < rect.height;
        }

        public static Rect? Intersects(this Rect r0, Rect r1)
        {
            if (false == r0.IsValid() || false == r1.IsValid())
            {
                return null; // guard
            }

            // Strict on shared edges: rects 0..5 and 5..10 touch but give null rather than a
            // zero-width rect.
            if (r0.xMax <= r1.xMin || r1.xMax <= r0.xMin || r0.yMax <= r1.yMin || r1.yMax <= r0.yMin)
            {
                return null;
            }

            return Rect.MinMaxRect(
                Mathf.Max(r0.xMin, r1.xMin),
                Mathf.Max(r0.yMin, r1.yMin),
                Mathf.Min(r0.xMax, r1.xMax),
                Mathf.Min(r0.yMax, r1.yMax));
        }

        /// <summary>
        /// Grows the rect just enough to include p.
        /// </summary>
        public static Rect Unites(this Rect r0, Vector2 p)
        {
            return Rect.MinMaxRect(
                Mathf.Min(r0.xMin, p.x),
                Mathf.Min(r0.yMin, p.y),
                Mathf.Max(r0.xMax, p.x),
                Mathf.Max(r0.yMax, p.y));
        }

        public static Rect Unites(this Rect r0, Rect r1)
        {
            return Rect.MinMaxRect(
                Mathf.Min(r0.xMin, r1.xMin),
                Mathf.Min(r0.yMin, r1.yMin),
                Mathf.Max(r0.xMax, r1.xMax),
                Mathf.Max(r0.yMax, r1.yMax));
        }

        /// <summary>
        /// Inclusive on all sides, so a rect contains itself.
        /// </summary>
        public static bool Contains(this Rect r0, Rect r1)
        {
            return (r0.xMin <= r1.xMin
                && r1.xMax <= r0.xMax
                && r0.yMin <= r1.yMin
                && r1.yMax <= r0.yMax);
        }

        /// <summary>
        /// A cut at or past an edge leaves the whole rect on one side; cutting 0..10 at 4 gives
        /// 0..4 left and 4..10 right.
        /// </summary>
        public static CutXResult CutX(this Rect r, float x)
        {
            if (r.xMax <= x)
            {
                return new CutXResult(r, null);
            }
            else if (r.xMin >= x)
            {
                return new CutXResult(null, r);
            }

            return new CutXResult(
                Rect.MinMaxRect(r.xMin, r.yMin, x, r.yMax),
                Rect.MinMaxRect(x, r.yMin, r.xMax, r.yMax));
        }

        /// <summary>
        /// Same as CutX on the y axis, with bottom below the line.
        /// </summary>
        public static CutYResult CutY(this Rect r, float y)
        {
            if (r.yMax <= y)
            {
                return new CutYResult(r, null);
            }
            else if (r.yMin >= y)
            {
                return new CutYResult(null, r);
            }

            return new CutYResult(
                Rect.MinMaxRect(r.xMin, r.yMin, r.xMax, y),
                Rect.MinMaxRect(r.xMin, y, r.xMax, r.yMax));
        }

        public static Rect NormalizedToRect(this Rect r, Rect normalized)
            => NormalizedToRect(r, normalized.x, normalized.y, normalized.width, normalized.height);

        /// <summary>
        /// ny is measured up from the rect's origin via Rect.NormalizedToPoint, and sizes scale by
        /// the rect's size: (0.5, 0, 0.5, 1) of a 0..100 square is its right half.
        /// </summary>
        public static Rect NormalizedToRect(this Rect r, float nx, float ny, float nw, float nh)
        {
            var position = Rect.NormalizedToPoint(r, new Vector2(nx, ny));
            var size = new Vector2(nw * r.width, nh * r.height);
            return new Rect(position, size);
        }

        /// <summary>
        /// 0: 둘 다 떨어져있다.
        /// 1: 왼쪽에 붙어있다
        /// 2: 오른쪽에 붙어있다
        /// 3: 아래에 붙어있다
        /// 4: 위에 붙어있다.
        /// r1, r0
        /// </summary>
        public static int IsAdjacent(this Rect r0, Rect r1, float tolerance = 0.00001f)
        {
            // Edges are tested in order and the first one within tolerance decides: if its spans
            // then fail to overlap, 0 is returned without checking the other edges. Spans that
            // meet only at a corner still count, since the test is strict.
            if (Util.Close(r1.xMax, r0.xMin, tolerance)) // r1.right == r0.left
            {
                if (false == (r0.yMax < r1.yMin || r1.yMax < r0.yMin))
                {
                    return 1;
                }
            }
            else if (Util.Close(r0.xMax, r1.xMin, tolerance)) // r0.right == r1.left
            {
                if (false == (r0.yMax < r1.yMin || r1.yMax < r0.yMin))
                {
                    return 2;
                }
            }
            else if (Util.Close(r1.yMax, r0.yMin, tolerance)) // r1.top == r0.bottom
            {
                if (false == (r0.xMax < r1.xMin || r1.xMax < r0.xMin))
                {
                    return 3;
                }
            }
            else if (Util.Close(r0.yMax, r1.yMin, tolerance)) // r0.top == r1.bottom
            {
                if (false == (r0.xMax < r1.xMin || r1.xMax < r0.xMin))
                {
                    return 4;
                }
            }

            return 0;
        }

        public static bool IsConnected(this Rect r0, Rect r1, float tolerance = 0.00001f)
        {
            // Rect.Overlaps is false for rects that only share an edge, so the adjacency test
            // covers touching rects.
            return r0.Overlaps(r1) || 0 != r0.IsAdjacent(r1, tolerance);
        }
    }
}
