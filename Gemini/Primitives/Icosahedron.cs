/*
 * Builds an icosahedron with 12 vertices and 20 triangular faces around the z axis: a pole at
 * +Radius, an upper pentagon, a lower pentagon turned by half a step, and a pole at -Radius. The
 * faces form a five-triangle cap on each pole and a ten-triangle band zigzagging between the
 * pentagons. The class has no access modifier, so it is internal to its assembly.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Gemini.Primitives
{
    class Icosahedron : IPrimitive
    {
        public float Radius { get; set; }

        public Icosahedron(float radius) {
            this.Radius = radius;
        }


        //https://mathworld.wolfram.com/Icosahedron.html (10)
        public IEnumerable<Vector3> Vertices
        {
            get
            {
                // Pentagon radius r is twice the pentagon height h, both scaled by Radius.
                var r = Radius * 2f * 0.4472136f;
                var h = Radius * 0.4472136f;
                // a is one fifth of a turn; a0 is half of that and offsets the lower pentagon so
                // each lower vertex sits between two upper ones.
                var a = (2 * Mathf.PI) / 5;
                var a0 = (Mathf.PI) / 5;

                // Index 0 is the top pole, 1-5 the upper pentagon, 6-10 the lower pentagon and 11
                // the bottom pole; the face table depends on this order.
                yield return new Vector3(0, 0, Radius);
                yield return new Vector3(r, 0, h);
                yield return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), h);
                yield return new Vector3(r * Mathf.Cos(2 * a), r * Mathf.Sin(2 * a), h);
                yield return new Vector3(r * Mathf.Cos(3 * a), r * Mathf.Sin(3 * a), h);
                yield return new Vector3(r * Mathf.Cos(4 * a), r * Mathf.Sin(4 * a), h);
                yield return new Vector3(r * Mathf.Cos(a0), r * Mathf.Sin(a0), -h);
                yield return new Vector3(r * Mathf.Cos(a0 + a), r * Mathf.Sin(a0 + a), -h);
                yield return new Vector3(r * Mathf.Cos(a0 + 2 * a), r * Mathf.Sin(a0 + 2 * a), -h);
                yield return new Vector3(r * Mathf.Cos(a0 + 3 * a), r * Mathf.Sin(a0 + 3 * a), -h);
                yield return new Vector3(r * Mathf.Cos(a0 + 4 * a), r * Mathf.Sin(a0 + 4 * a), -h);
                yield return new Vector3(0, 0, -Radius);
            }
        }


        //https://mathworld.wolfram.com/Icosahedron.html (17)
        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                // Top cap: pole 0 with each pair of neighbouring upper vertices, wrapping from 5
                // back to 1.
                yield return new int[] { 0, 1, 2 };
                yield return new int[] { 0, 2, 3 };
                yield return new int[] { 0, 3, 4 };
                yield return new int[] { 0, 4, 5 };
                yield return new int[] { 0, 5, 1 };
                // Band: two neighbouring upper vertices and the lower vertex between them.
                yield return new int[] { 1, 6, 2 };
                yield return new int[] { 2, 7, 3 };
                yield return new int[] { 3, 8, 4 };
                yield return new int[] { 4, 9, 5 };
                yield return new int[] { 5, 10, 1 };

                // Band: two neighbouring lower vertices and the upper vertex between them.
                yield return new int[] { 7, 2, 6 };
                yield return new int[] { 8, 3, 7 };
                yield return new int[] { 9, 4, 8 };
                yield return new int[] { 10, 5, 9 };
                yield return new int[] { 6, 1, 10 };

                // Bottom cap: pole 11 with each pair of neighbouring lower vertices, wrapping from
                // 10 back to 6.
                yield return new int[] { 11, 7, 6 };
                yield return new int[] { 11, 8, 7 };
                yield return new int[] { 11, 9, 8 };
                yield return new int[] { 11, 10, 9 };
                yield return new int[] { 11, 6, 10 };
            }
        }
    }
}
