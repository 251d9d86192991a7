// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>A shadow in each of the four diagonal directions.</summary>
    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int start = 0;
            int end = verts.Count;
            float x = effectDistance.x, y = effectDistance.y;
            foreach (var offset in new[] { new Vector2(x, y), new Vector2(x, -y), new Vector2(-x, y), new Vector2(-x, -y) })
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, end, offset.x, offset.y);
                start = end;
                end = verts.Count;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
