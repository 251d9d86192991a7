/*
 * Generates mesh data for simple shapes. Each type yields its vertex positions and a list of
 * faces, where every face is a sequence of indices into those vertices. Rect and Circle lie flat
 * in the XY plane, Hat puts an apex above a ring, and Tube pairs a bottom ring with a top ring.
 * Cone and Cylinder wrap a Hat or a Tube, reuse its vertices and faces, and add cap faces that
 * close the shape.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini.Primitives
{
    public struct Rect : IPrimitive
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public Rect(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The rectangle is centred on the origin, and its corners run up the left side, across and
        /// down. For width 2 and height 4 that gives (-1,-2), (-1,2), (1,2), (1,-2).
        /// </summary>
        public IEnumerable<Vector3> Vertices
        {
            get
            {
                var w = Width * 0.5f;
                var h = Height * 0.5f;

                yield return new Vector3(-w, -h);
                yield return new Vector3(-w, h);
                yield return new Vector3(w, h);
                yield return new Vector3(w, -h);
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                yield return Enumerable.Range(0, 4);
            }
        }
    }

    public struct Circle : IPrimitive
    {
        public float Radius { get; set; }
        public int Segments { get; set; }

        public Circle(float radius, int segments)
        {
            Radius = radius;
            Segments = segments;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                // The negative step walks the ring clockwise as seen from +z. With Segments 4 and
                // Radius 1 the points are (1,0), (0,-1), (-1,0), (0,1). Segments 0 yields no
                // vertices.
                var rad = -2 * Mathf.PI / Segments;
                for (var i = 0; i < Segments; ++i)
                {
                    yield return Radius * new Vector3(Mathf.Cos(i * rad), Mathf.Sin(i * rad));
                }
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                yield return Enumerable.Range(0, Segments);
            }
        }
    }

    public struct Hat : IPrimitive
    {
        public float Radius { get; set; }
        public float Height { get; set; }
        public int Segments { get; set; }

        public Hat(float radius, float height, int segments)
        {
            Radius = radius;
            Height = height;
            Segments = segments;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                // Index 0 is the apex at z = Height, and the ring follows at indices 1 to Segments
                // in Circle's order.
                var rad = -2 * Mathf.PI / Segments;
                yield return new Vector3(0, 0, Height);

                for (var i = 0; i < Segments; ++i)
                {
                    yield return Radius * new Vector3(Mathf.Cos(i * rad), Mathf.Sin(i * rad));
                }
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                for (var i = 0; i < Segments; ++i)
                {
                    // There is one triangle per ring edge, and the modulo wraps the last edge back
                    // to index 1: with Segments 4, i = 3 gives {4, 0, 1}.
                    yield return new int[] { i + 1, 0, (i + 1) % Segments + 1 };
                }
            }
        }
    }

    public struct Cone : IPrimitive
    {
        private Hat hat;

        public Cone(float radius, float height, int segments)
        {
            hat = new Hat(radius, height, segments);
        }

        public IEnumerable<Vector3> Vertices { get { return hat.Vertices; } }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                foreach (var tri in hat.Indices)
                {
                    yield return tri;
                }
                // This base face over ring indices 1 to Segments closes the open bottom of the
                // hat.
                yield return Enumerable.Range(1, hat.Segments);
            }
        }
    }


    class Tube : IPrimitive
    {
        public float Radius0 { get; set; }
        public float Radius1 { get; set; }
        public float Height { get; set; }

        public int Segments { get; set; }

        public Tube(float radius0, float radius1, float height, int segments)
        {
            Radius0 = radius0;
            Radius1 = radius1;
            Height = height;
            Segments = segments;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                // Unlike Circle, the step is positive, so the rings run counterclockwise. The
                // vertices are interleaved: even indices form the bottom ring at z = 0 with
                // Radius0, and odd indices form the top ring at Height with Radius1.
                var rad = 2 * Mathf.PI / Segments;
                for (var i = 0; i < Segments; ++i)
                {
                    var c = Mathf.Cos(i * rad);
                    var s = Mathf.Sin(i * rad);
                    yield return new Vector3(Radius0 * c, Radius0 * s, 0);
                    yield return new Vector3(Radius1 * c, Radius1 * s, Height);
                }
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                // Each quad joins one segment to the next. With Segments 3 the loop gives
                // {1,0,2,3} and {3,2,4,5}, and the wrap below adds {5,4,0,1}.
                for (var i = 0; i < 2 * (Segments - 1); i += 2)
                {
                    yield return new int[] { i + 1, i, i + 2, i + 3 };
                }
                var last = 2 * (Segments - 1);
                yield return new int[] { last + 1, last, 0, 1 };
            }
        }
    }

    class Cylinder : IPrimitive
    {
        private Tube tube;

        public Cylinder(float radius0, float radius1, float height, int segments)
        {
            tube = new Tube(radius0, radius1, height, segments);
        }

        public IEnumerable<Vector3> Vertices { get { return tube.Vertices; } }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                foreach (var tri in tube.Indices)
                {
                    yield return tri;
                }
                // The bottom cap uses the even indices in reverse (4, 2, 0 for three segments) and
                // the top cap uses the odd ones in order (1, 3, 5), so the two caps wind in
                // opposite directions.
                yield return Enumerable.Range(0, tube.Segments).Select(i => 2 * (tube.Segments - 1 - i));
                yield return Enumerable.Range(0, tube.Segments).Select(i => 2 * i + 1);
            }
        }
    }
}
