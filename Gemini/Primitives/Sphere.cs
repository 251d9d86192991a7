/*
 * Builds a UV sphere around the z axis: a south pole at index 0, Rings rings of Segments vertices
 * each, and a north pole at index 1 + Rings*Segments. Faces are a triangle fan from the south pole
 * to the first ring, quads between consecutive rings with a seam quad closing each band, and a fan
 * from the last ring to the north pole.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Gemini.Primitives
{
    public class Sphere : IPrimitive
    {
        public float Radius;
        public int Segments;
        public int Rings;

        public Sphere(float radius,int segments, int rings) {
            this.Radius = radius;
            this.Segments = segments;
            this.Rings = rings;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                yield return new Vector3(0, 0, -Radius); //0
                // Rings + 1 equal steps span pole to pole, so the rings fall strictly between the
                // poles: with Rings 3 they sit at -45, 0 and 45 degrees.
                var s0 = Mathf.PI / (Rings + 1);
                var s1 = (Mathf.PI * 2) / Segments;
                for (int i = 0; i < Rings; ++i)
                {
                    var a = -Mathf.PI / 2 + (i + 1) * s0;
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
                for (int s = 0; s < Segments - 1; ++s) {
                    // Ring 0 starts at index 1, so its vertices s and s+1 are 1+s and 2+s.
                    yield return new int[] { 0, 1+s+1, 1+s };
                }
                //last triangle
                yield return new int[] { 0, 1, Segments };

                //faces
                for (int r=0;r<Rings-1;++r) {
                    for (int s=0;s<Segments-1;++s) {
                        // Ring r starts at index 1 + r*Segments because the south pole comes
                        // first.
                        var i = 1 + r * Segments + s;
                        var j = i + Segments;
                        yield return new int[] { j, i, i+1, j+1 };
                    }
                    //close face
                    var i0 = (r + 1) * Segments;
                    var i1 = i0 - (Segments - 1);
                    var i2 = i0 + Segments;
                    var i3 = i0 + 1;
                    yield return new int[] { i2, i0, i1, i3 };
                }

                //end
                var last = 2 + Rings * Segments - 1;
                for (int s = 0; s < Segments - 1; ++s)
                {
                    yield return new int[] { last, last - Segments + s, last - Segments + s + 1 };
                }
                //last triangle
                yield return new int[] { last, last - 1, last - Segments };

            }
        }
    }



}
