/*
 * UI mesh effect that can draw a soft glow behind a graphic. When blurring is on, ModifyMesh takes
 * the vertex stream and passes it to ApplyBlurred. ApplyBlurred calls itself once per layer, up to
 * blurredMax, and each step has ApplyBlurredZeroAlloc grow the current block of quads outward,
 * recolour it, and append an unchanged copy. The last copy is the graphic itself, and it is drawn
 * last so it sits on top of the glow layers.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion


namespace General
{
    public class ImageHaloController : BaseMeshEffect
    {
        [SerializeField] private Color32 blurredColor = new Color32(255, 255, 255, 255);

        [SerializeField] private float range = 1;

        /// <summary>
        /// Number of glow layers; zero adds no layers even when isBlurred is set.
        /// </summary>
        [SerializeField] [Range(0, 1000)] private int blurredMax;

        [SerializeField] private bool isBlurred;

        /// <summary>
        /// When true, each glow vertex's alpha is scaled by the alpha of the vertex it came from.
        /// </summary>
        [SerializeField] private bool isUseMainImageAlpha = true;

        /// <summary>
        ///     光彩の色
        /// </summary>
        public Color32 BlurredColor
        {
            // get
            get { return blurredColor; }
            // set
            set { blurredColor = value; }
        }

        /// <summary>
        ///     光彩描写の範囲
        /// </summary>
        public float BlurredRange
        {
            // get
            get { return range; }
            // set
            set { range = value; }
        }

        public int BlurredMax
        {
            // get
            get { return blurredMax; }
            // set
            set { blurredMax = value; }
        }

        /// <summary>
        ///     光彩をぼやかすか
        /// </summary>
        public bool IsBlurred
        {
            // get
            get { return isBlurred; }
            // set
            set { isBlurred = value; }
        }

        /// <summary>
        ///     メイン画像のalpha値を継承させるか
        /// </summary>
        public bool IsUseMainImageAlpha
        {
            // get
            get { return isUseMainImageAlpha; }
            // set
            set { isUseMainImageAlpha = value; }
        }

        /// <summary>
        ///     メッシュ変更
        /// </summary>
        /// <param name="vh"></param>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            // The pooled list is filled from the current mesh and must go back to the pool after
            // the mesh is rebuilt.
            var verts = ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(verts);

            // ぼかしの下地追加
            if (isBlurred && verts.Count > 0)
            {
                // The final count is the original N vertices times blurredMax plus one, so
                // capacity is reserved once ahead of time; for example 6 vertices with 3 layers
                // need 24.
                var requiredCapacity = verts.Count + verts.Count * blurredMax;

                if (verts.Capacity < requiredCapacity)
                {
                    verts.Capacity = requiredCapacity;
                }

                var start = 0;
                var end = verts.Count;
                // The first layer grows the original block, indices 0 to N, by range on each axis.
                ApplyBlurred(verts, blurredColor, start, end, range, range, 0);
            }

            // 光彩描写
            vh.Clear();
            // Rebuilds the mesh as a triangle stream in list order, so quads added later are drawn
            // over earlier ones.
            vh.AddUIVertexTriangleStream(verts);
            ListPool<UIVertex>.Release(verts);
        }

        /// <summary>
        ///     光彩（ぼかし）適用
        /// </summary>
        /// <param name="verts"></param>
        /// <param name="color"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="blurredCnt"></param>
        private void ApplyBlurred(
            List<UIVertex> verts,
            Color32 color, int start, int end, float x, float y, int blurredCnt)
        {
            // Stops the recursion after blurredMax layers.
            if (blurredMax > blurredCnt)
            {
                var setColor = color;
                // The colour passed on is already scaled, so the fade compounds: with alpha 255
                // and blurredMax 4, the layers get 255, 191, 95 and 23.
                setColor.a = (byte)(setColor.a * (1f - (float)blurredCnt / blurredMax));

                ApplyBlurredZeroAlloc(verts, setColor, start, end, x, y);

                // The next layer works only on the copies just appended, from the old end to the
                // new count.
                var s = end;
                var e = verts.Count;
                // The offset after layer k is range times (k plus 1), so layers 0 and 1 both use
                // range, and layer 2 uses twice range.
                x = range * (blurredCnt + 1);
                y = range * (blurredCnt + 1);

                ApplyBlurred(verts, setColor, s, e, x, y, ++blurredCnt);
            }
        }

        /// <summary>
        ///     ApplyBluredのzero alloc化
        /// </summary>
        /// <param name="verts"></param>
        /// <param name="color"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void ApplyBlurredZeroAlloc(
            List<UIVertex> verts,
            Color32 color, int start, int end, float x, float y)
        {
            var count = verts.Count * 2;

            if (verts.Capacity < count)
            {
                verts.Capacity = count;
            }

            //左上
            var v1 = verts[0].position;
            //右下
            var v2 = verts[2].position;
            //中心
            Vector3.Lerp(v1, v2, 0.5f);

            UIVertex uiVertex;

            // Each vertex in the block is first appended unchanged, then replaced in place by its
            // grown and recoloured version.
            for (var i = start; i < end; i++)
            {
                uiVertex = verts[i];

                // 拡大前の板ポリゴン追加
                verts.Add(uiVertex);

                // The corner is picked from the vertex's place in its six-vertex quad; this works
                // only while quads come as six consecutive vertices in the order the branches
                // expect.
                var pos = uiVertex.position;

                // 左下
                if (i % 6 == 0 || i % 6 == 5)
                {
                    pos.x -= x;
                    pos.y -= y;
                }
                // 左上
                else if (i % 6 == 1)
                {
                    pos.x -= x;
                    pos.y += y;
                }
                // 右上
                else if (i % 6 == 2 || i % 6 == 3)
                {
                    pos.x += x;
                    pos.y += y;
                }
                // 右下
                else if (i % 6 == 4)
                {
                    pos.x += x;
                    pos.y -= y;
                }

                uiVertex.position = pos;

                var setColor = color;

                if (isUseMainImageAlpha)
                {
                    // Reads the vertex colour before it is overwritten; an alpha of 128 with a
                    // source alpha of 255 stays 128.
                    setColor.a = (byte)(setColor.a * verts[i].color.a / 255);
                }

                uiVertex.color = setColor;

                verts[i] = uiVertex;
            }
        }
    }
}
