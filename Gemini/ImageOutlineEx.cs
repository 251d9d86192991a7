/*
 * Draws an outline behind a UI graphic by adding copies of its triangle mesh, each shifted by
 * thickness in one of quality evenly spaced directions and tinted with a share of the outline
 * color, then putting the original triangles after the copies.
 */
namespace Gemini
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 文字に多重に枠線を作る
    /// </summary>
    public class ImageOutlineEx : UnityEngine.UI.BaseMeshEffect
    {
        [SerializeField] private float thickness = 1f;
        [SerializeField] private Color color = Color.black;
        [SerializeField] private int quality = 8;
        [SerializeField] private float multiple = 1f;
        //--- Field ---
        private List<UIVertex> vertices = new List<UIVertex>();

        //--- Method ---
        /// <summary>
        /// メッシュ変更時
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
            {
                return;
            }

            vh.GetUIVertexStream(this.vertices);

            // The count is taken before copies are appended, so the loops copy only the original
            // vertices.
            int count = this.vertices.Count;

            for (int i = 0; i < this.quality; i++)
            {
                // With quality 8, the copies are offset every 45 degrees around a circle of radius
                // thickness.
                var radian = 2 * Mathf.PI * i / this.quality;
                var effectPos = this.thickness * new Vector3(Mathf.Cos(radian), Mathf.Sin(radian), 0);

                for (int vi = 0; vi < count; vi++)
                {
                    var vertex = this.vertices[vi];
                    vertex.position += effectPos;
                    // Each copy gets multiple × color / quality on every channel including alpha;
                    // black at multiple 1 and quality 8 gives alpha 0.125 per copy, which stacks
                    // where copies overlap.
                    vertex.color = this.multiple * color / quality;
                    this.vertices.Add(vertex);
                }
            }

            // The original vertices are moved behind the copies, so the outline copies are drawn
            // first and the original is drawn over them.
            this.vertices.AddRange(this.vertices.GetRange(0, count));
            this.vertices.RemoveRange(0, count);
            vh.Clear();
            vh.AddUIVertexTriangleStream(this.vertices);
        }
    }
}
