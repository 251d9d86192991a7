using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Gemini
{
    /// <summary>
    /// Paints a vertical two-colour gradient over a UI graphic by recolouring its vertices each
    /// time the mesh is rebuilt.
    /// </summary>
    public class GradationController : BaseMeshEffect
    {
        public Color ColorTop => colorTop;
        [SerializeField] Color colorTop    = Color.white;
        public Color ColorBottom => colorBottom;
        [SerializeField] Color colorBottom = Color.white;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            // The stream form expands each quad into two triangles of six vertices, which the
            // index pattern below relies on.
            List<UIVertex> vertices = new List<UIVertex>();
            vh.GetUIVertexStream(vertices);

            Gradation(vertices);

            // The mesh is rebuilt from the recoloured triangle stream, so the original indexed
            // layout is replaced.
            vh.Clear();
            vh.AddUIVertexTriangleStream(vertices);
        }

        void Gradation(List<UIVertex> vertices)
        {
            for (int index = 0; index < vertices.Count; index++)
            {
                var vertex = vertices[index];
                // Within each six-vertex group, positions 1, 2 and 3 are taken as the top edge of
                // the quad; graphics whose vertices follow another order will show the colours in
                // the wrong places.
                vertex.color = (index % 6 == 1 || index % 6 == 2 || index % 6 == 3) ? colorTop : colorBottom;
                vertices[index] = vertex;
            }
        }
    }
}
