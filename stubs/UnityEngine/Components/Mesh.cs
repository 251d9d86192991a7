// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the vertices, colours, UVs and triangles set on it; its bounds enclose the vertices.</summary>
    public class Mesh : Object
    {
        private readonly List<Vector3> m_Vertices = new List<Vector3>();
        private readonly List<Color> m_Colors = new List<Color>();
        private readonly Dictionary<int, List<Vector2>> m_UVs = new Dictionary<int, List<Vector2>>();
        private int[] m_Triangles = new int[0];

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices.Clear();
            m_Vertices.AddRange(inVertices);
        }

        public void SetColors(List<Color> inColors)
        {
            m_Colors.Clear();
            m_Colors.AddRange(inColors);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            m_UVs[channel] = new List<Vector2>(uvs);
        }

        /// <summary>
        /// The submesh is ignored and the list replaces all triangles, with no check on indices;
        /// Unity sets only that submesh and rejects indices past the last vertex.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            m_Triangles = inTriangles.ToArray();
        }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Count == 0) return new Bounds();
                var result = new Bounds(m_Vertices[0], Vector3.zero);
                foreach (var v in m_Vertices) result.Encapsulate(v);
                return result;
            }
        }
    }
}
