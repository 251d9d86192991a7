/*
 * Represents an infinite 2D line as an origin plus a unit direction, so every parameter s it takes
 * or returns is a signed distance from the origin along that direction. Projection, distance and
 * side tests build on ProjectionDot and Vector2Extensions.Cross. The Intersects overloads solve
 * for the crossing parameter on this line, and the IntersectionPoint wrappers turn it into a point
 * through the nullable GetPoint, which passes null through when no crossing is found.
 */
using UnityEngine;


namespace Gemini.Geom
{
    public struct Line2d
    {
        private Vector2 origin;
        /// <summary>
        /// Kept unit length by the constructor and the Direction setter; the distance-based
        /// parameters elsewhere rely on that.
        /// </summary>
        private Vector2 direction;

        public Vector2 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value.normalized; }
        }

        public Line2d(Vector2 origin, Vector2 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public void Flip()
        {
            direction *= -1;
        }
        public Line2d Flipped
        {
            get
            {
                // The field, not the setter, receives the negated direction, which is already unit
                // length.
                return new Line2d()
                {
                    Origin = this.Origin,
                    direction= -this.direction
                };
            }
        }

        /// <summary>
        /// Signed distance from Origin to the foot of p on the line; negative when p lies behind
        /// Origin.
        /// </summary>
        public float ProjectionDot(Vector2 p)
        {
            return Vector2.Dot(p - this.Origin, this.Direction);
        }
        public Vector2 Projection(Vector2 p)
        {
            return this.Origin + this.Direction * this.ProjectionDot(p);
        }

        public float Height(Vector2 p)
        {
            return Vector2.Distance(p, this.Projection(p));
        }

        /// <summary>
        /// s is a distance, not a fraction: origin (1,1) with direction (0,2) and s = 3 gives
        /// (1,4).
        /// </summary>
        public Vector2 GetPoint(float s)
        {
            return this.Origin + this.Direction * s;
        }

        public Vector2? GetPoint(float? s)
        {
            if (s is null) return null;
            return this.Origin + this.Direction * s.Value;
        }

        public bool Contains(Vector2 p, float tolerance = 0.00001f)
        {
            return Height(p) <= tolerance;
        }
        public bool InLeftSide(Vector2 p, float tolerance = 0.00001f)
        {
            // A cross value within tolerance of zero passes both this test and InRightSide, so
            // such points count as either side.
            return (Vector2Extensions.Cross(this.direction, p - this.Origin)) >= - tolerance;
        }
        public bool InRightSide(Vector2 p, float tolerance = 0.00001f)
        {
            return (Vector2Extensions.Cross(this.direction, p - this.Origin)) <= tolerance;
        }

        public float? Intersects(Line2d l, float tolerance = 0.00001f)
        {
            var a = Vector2Extensions.Cross(this.direction, l.direction);

            // Parallel or near-parallel directions return null rather than dividing by a tiny a.
            if (Mathf.Abs(a) <= tolerance) return null;

            var b = l.Origin - this.Origin;

            var uh = Vector2Extensions.Cross(b, l.direction);

            return uh / a;
        }

        public float? Intersects(LineSegment2d l, float tolerance = 0.00001f)
        {
            var a = Vector2Extensions.Cross(this.direction, l.Direction);

            if (Mathf.Abs(a) <= tolerance) return null;

            var b = l.Start - this.Origin;

            var uh0 = Vector2Extensions.Cross(b, this.Direction);

            //check segment
            var t0 = uh0 / a;
            // The segment parameter t0 is a distance along the segment's unit direction, so it is
            // tested against Length, widened by tolerance at both ends.
            if (t0+tolerance< 0 || t0-tolerance > l.Length) return null;

            var uh1 = Vector2Extensions.Cross(b, l.Direction);

            // The returned value is the parameter on this line, not on the segment.
            return uh1 / a;
        }

        public Vector2? IntersectionPoint(Line2d l, float tolerance = 0.00001f)
        {          
            return this.GetPoint(this.Intersects(l,tolerance));
        }
        public Vector2? IntersectionPoint(LineSegment2d l, float tolerance = 0.00001f)
        {
            return this.GetPoint(this.Intersects(l, tolerance));
        }
    }
}
