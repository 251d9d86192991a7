/*
 * Draws an outline around UI text by adding eight copies of the glyph mesh in the inherited shadow
 * colour and distance, four diagonal and four along the axes. The original glyphs stay last, so
 * they draw on top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// add shadow to the four diagonals and to left, right, bottom and top

[AddComponentMenu("UI/EvriNia Effects/Better Outline", 0)]
[RequireComponent(typeof(Text))]
public class BetterOutline : Shadow
{
    private List<UIVertex> m_Verts = new List<UIVertex>();
    protected BetterOutline() { }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        vh.GetUIVertexStream(m_Verts);

        var start = m_Verts.Count;
        var end = 0;
        var next = 0;

        for (var i = -1; i <= 1; i++)
        {
            for (var j = -1; j <= 1; j++)
            {
                if (i != 0 && j != 0)
                {
                    // Each call recolours and offsets the block from end to the current count and
                    // appends an untouched copy of it, so the next pass starts from that copy.
                    end = next;
                    next = m_Verts.Count;
                    // 0.707 ≈ 1/√2, so a distance of (2, 2) gives a diagonal offset near (1.41,
                    // 1.41), of length 2 like the axis passes.
                    ApplyShadowZeroAlloc(m_Verts, effectColor, end, m_Verts.Count, i * effectDistance.x * 0.707f, j * effectDistance.y * 0.707f);
                }
            }
        }

        end = next;
        next = m_Verts.Count;
        ApplyShadowZeroAlloc(m_Verts, effectColor, end, m_Verts.Count, -effectDistance.x, 0);

        end = next;
        next = m_Verts.Count;
        ApplyShadowZeroAlloc(m_Verts, effectColor, end, m_Verts.Count, effectDistance.x, 0);

        end = next;
        next = m_Verts.Count;
        ApplyShadowZeroAlloc(m_Verts, effectColor, end, m_Verts.Count, 0, -effectDistance.y);

        end = next;
        next = m_Verts.Count;
        ApplyShadowZeroAlloc(m_Verts, effectColor, end, m_Verts.Count, 0, effectDistance.y);

        if (GetComponent<Text>().material.shader == Shader.Find("Text Effects/Fancy Text"))
        {
            // Clears uv1 only on the shadow blocks: with 6 source vertices the list ends at 54 and
            // indices 0 to 47 change.
            for (int i = 0; i < m_Verts.Count - start; ++i)
            {
                UIVertex vt = m_Verts[i];
                vt.uv1 = new Vector2(0, 0);
                m_Verts[i] = vt;
            }
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(m_Verts);
    }
}
