// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>A graphic's mesh while it is built: vertices and triangle indices.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        /// <summary>One vertex per triangle corner, in triangle order.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in m_Indices) stream.Add(m_Vertices[index]);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (var vert in verts)
            {
                m_Indices.Add(m_Vertices.Count);
                m_Vertices.Add(vert);
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
