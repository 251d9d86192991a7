/*
 * Finds where a ray enters an axis-aligned Rect by testing, on each axis, only the one edge
 * selected by the sign of the direction, and returns the nearest non-negative hit as a distance
 * along the ray's unit direction.
 */
using UnityEngine;

namespace Gemini.Geom
{
    public class Raycast2d
    {
        private Line2d line;
        public Raycast2d(Vector2 origin, Vector2 direction)
        {
            this.line = new Line2d(origin, direction);
        }
        public Vector2 GetPoint(float s) => this.line.GetPoint(s);

        public float? Hits(Rect r)
        {
            // -1 marks no hit; a null intersection or a crossing behind the origin ends up
            // negative and is discarded below.
            var param0 = -1f;
            var param1 = -1f;

            // A positive x component tests the LeftTop to LeftBottom edge, a negative one the
            // RightTop to RightBottom edge, and zero neither.
            if (this.line.Direction.x > 0) {
                param0 = this.line.Intersects(new LineSegment2d(r.LeftTop(), r.LeftBottom()))??-1;
            } else if (this.line.Direction.x < 0)
            {
                param0 = this.line.Intersects(new LineSegment2d(r.RightTop(), r.RightBottom()))??-1;
            }

            if (this.line.Direction.y > 0)
            {
                param1 = this.line.Intersects(new LineSegment2d(r.LeftBottom(), r.RightBottom()))??-1;
            }
            else if (this.line.Direction.y < 0)
            {
                param1 = this.line.Intersects(new LineSegment2d(r.LeftTop(), r.RightTop()))??-1;
            }

            if (param0 < 0)
            {
                if (param1 >= 0) return param1;
                return null;
            }
            else if (param1 < 0)
            {
                return param0;
            }
            // Both edges were hit, so the smaller distance is the first crossing.
            return Mathf.Min(param0, param1);
        }
    }
}
