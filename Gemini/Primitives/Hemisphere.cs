/*
 * Builds a dome around the +z axis: Rings rings of Segments vertices each, from the equator
 * upward, then one pole vertex at index Rings*Segments. Quads join each ring to the next, wrapping
 * the ring's last vertex to its first, and triangles fan from the top ring to the pole; the
 * equator stays open. With Segments 4 and Rings 2, vertices 0-3 form the equator, 4-7 the ring at
 * 45 degrees and 8 the pole, giving quads (4,0,1,5) to (7,3,0,4) and triangles (8,4,5) to (8,7,4).
 */
using System.Collections.Generic;
using UnityEngine;
namespace Gemini.Primitives
{
    public class Hemisphere : IPrimitive
    {
        public float Radius;
        public int Segments;
        public int Rings;

        public Hemisphere(float radius,int segments, int rings) {
            this.Radius = radius;
            this.Segments = segments;
            this.Rings = rings;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                
                // Rings steps across a quarter turn; ring 0 sits at angle 0, so the equator is
                // included and no ring touches the pole.
                var s0 = Mathf.PI / 2 / Rings;
                var s1 = (Mathf.PI * 2) / Segments;
                for (int i = 0; i < Rings; ++i)
                {
                    var a = i * s0;
                    // Ring radius shrinks and height grows with the angle, keeping every ring
                    // vertex at distance Radius from the origin.
                    var r = Radius * Mathf.Cos(a);
                    var h = Radius * Mathf.Sin(a);
                    for (int j = 0; j < Segments; ++j) {
                        yield return new Vector3(r * Mathf.Cos(j * s1), r * Mathf.Sin(j * s1), h);
                    }
                }
                yield return new Vector3(0, 0, Radius); //last
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                //faces
                for (int r=0;r<Rings-1;++r) {
                    for (int s=0;s<Segments-1;++s) {
                        var i = r * Segments + s;
                        var j = i + Segments;
                        yield return new int[] { j, i, i +1, j + 1 };
                    }
                    //close face
                    var i0 = (r + 1) * Segments-1;
                    var i1 = i0 - (Segments - 1);
                    var i2 = i0 + Segments;
                    var i3 = i0 + 1;
                    yield return new int[] { i2, i0, i1, i3  };
                }
                //end
                var last = 1 + Segments * Rings-1;
                for (int s = 0; s < Segments-1 ; ++s) {
                    yield return new int[] { last, last-Segments+s, last-Segments+s + 1 };
                }
                //last triangle
                yield return new int[] { last, last -1, last-Segments };

            }
        }
    }
}
