/*
 * Describes an axis-aligned box centred on the origin as eight corner vertices and six quad faces
 * that index into them.
 */
using System.Collections.Generic;


using UnityEngine;

namespace Gemini.Primitives
{
    public class Box : IPrimitive
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Depth { get; set; }

        public Box(float width, float height, float depth)
        {
            this.Width = width;
            this.Height = height;
            this.Depth = depth;
        }

        public IEnumerable<Vector3> Vertices
        {
            get
            {
                // Half extents, so the box spans -w..w, -h..h and -d..d.
                var w = this.Width * 0.5f;
                var h = this.Height * 0.5f;
                var d = this.Depth * 0.5f;
                yield return new Vector3(-w, -h, -d); //0
                yield return new Vector3(w, -h, -d); //1
                yield return new Vector3(w, h, -d); //2
                yield return new Vector3(-w, h, -d); //3

                // Vertices 4-7 repeat 0-3 on the +d side, so index i+4 sits directly behind index
                // i.
                yield return new Vector3(-w, -h, d); //4
                yield return new Vector3(w, -h, d); //5
                yield return new Vector3(w, h, d); //6
                yield return new Vector3(-w, h, d); //7   
            }
        }

        public IEnumerable<IEnumerable<int>> Indices
        {
            get
            {
                yield return new int[] { 0, 1, 2, 3 };
                yield return new int[] { 7, 6, 5, 4 };
                // The four side faces each pair an edge of the -d face with the matching edge of
                // the +d face.
                yield return new int[] { 1, 0, 4, 5 };
                yield return new int[] { 2, 1, 5, 6 };
                yield return new int[] { 3, 2, 6, 7 };
                yield return new int[] { 0, 3, 7, 4 };
            }
        }

    }
}
