/*
 * Stores a segment as a Line2d starting at its start point plus a Length, with End found by
 * walking Length along the unit direction. Unlike Line2d, the public GetPoint and the returned
 * intersection parameters are fractions of the length, 0 at Start and 1 at End. GetPoint clamps to
 * that range, so IntersectionPoint results lie on the segment.
 */
using UnityEngine;


namespace Gemini.Geom
{
    public struct LineSegment2d
    {
        private Line2d line;
        public Line2d Line
        {
            get { return line; }
        }
        public float Length { get; private set; }

        public Vector2 Start
        {
            get { return Line.Origin; }
            // End is read from the old line before Init rebuilds it, so the end point stays put.
            set { Init(value, End); }
        }
        public Vector2 End
        {
            get { return Line.GetPoint(Length); }
            set { Init(Start, value); }
        }
        public Vector2 Direction
        {
            get { return Line.Direction; }
        }

        /// <summary>
        /// A zero-length segment gets Length 0; the intersection methods guard their division by
        /// Length for that case.
        /// </summary>
        public void Init(Vector2 start, Vector2 end)
        {
            this.Length = Vector2.Distance(start, end);
            this.line = new Line2d(start, end - start);
        }

        public LineSegment2d(Vector2 start, Vector2 end)
        {
            this.Length = Vector2.Distance(start, end);            
            this.line = new Line2d(start, end - start);
        }

        public void Flip() {
            // End must be read while the line still starts at the old start and points the old
            // way, before the direction is flipped.
            this.line.Origin = this.End;
            this.line.Flip();
        }
        public LineSegment2d Flipped
        {
            get
            {
                // Only the struct copy is flipped, leaving this instance unchanged.
                var l = this;
                l.Flip();
                return l;
            }
        }

        public Vector2 ClosestPoint(Vector2 p)
        {
            // Clamps the projection distance to [0, Length]: with Length 5, s = -2 gives Start and
            // s = 7 gives End.
            var s = line.ProjectionDot(p);
            if (s <= 0)
                return this.Start;
            if (s >= this.Length)
                return this.End;
            return this.Line.GetPoint(s);
        }

        public float Distance(Vector2 p) {
            return Vector2.Distance(ClosestPoint(p), p);
        }

        /// <summary>
        /// s is a fraction: with Length 4, s = 0.25 gives the point 1 unit from Start.
        /// </summary>
        public Vector2 GetPoint(float s) {
            if (s <= 0) return this.Start;
            if (s >= 1) return this.End;
            return this.Line.GetPoint(this.Length*s);
        }


        public Vector2? GetPoint(float? s) {
            if (s is null) return null;
            return GetPoint(s.Value);
        }

        public bool Contains(Vector2 p, float tolerance = 0.00001f)
        {
            return Vector2.Distance(p, this.ClosestPoint(p)) <= tolerance;
        }

        public float? Intersects(Line2d l, float tolerance = 0.00001f)
        {
            var a = Vector2Extensions.Cross(this.Direction, l.Direction);

            if (Mathf.Abs(a) <= tolerance) return null;

            var b = l.Origin - this.Start;

            // t0 is a distance along this segment, checked against Length with the tolerance
            // margin and then divided into a fraction.
            var t0 = Vector2Extensions.Cross(b, l.Direction) / a;
            if (t0 + tolerance < 0 || t0 - tolerance > this.Length) return null;

            return this.Length > 0 ? t0 / this.Length : 0;
        }

        public float? Intersects(LineSegment2d l, float tolerance = 0.00001f)
        {
            var a = Vector2Extensions.Cross(this.Direction, l.Direction);

            if (Mathf.Abs(a) <= tolerance) return null;

            var b = l.Start - this.Start;

            var uh0 = Vector2Extensions.Cross(b, this.Direction);

            var t0 = uh0 / a;
            // Both parameters must fall on their segments: t0 along l, then t1 along this one.
            if (t0 + tolerance < 0 || t0 - tolerance > l.Length) return null;

            var uh1 = Vector2Extensions.Cross(b, l.Direction);

            var t1 = uh1 / a;
            if (t1 + tolerance < 0 || t1 - tolerance > this.Length) return null;

            // The fraction can fall outside 0..1 by up to the tolerance; GetPoint clamps it when
            // IntersectionPoint converts it.
            return this.Length > 0 ? t1 / this.Length : 0;
        }

        public Vector2? IntersectionPoint(Line2d l, float tolerance = 0.00001f)
        {
            return this.GetPoint(this.Intersects(l, tolerance));
        }
        public Vector2? IntersectionPoint(LineSegment2d l, float tolerance = 0.00001f)
        {
            return this.GetPoint(this.Intersects(l, tolerance));
        }
    }
}
