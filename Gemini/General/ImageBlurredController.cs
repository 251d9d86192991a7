/*
 * Adds blurredMax tinted, offset copies of a UI graphic's triangles before its original triangles
 * when isBlurred is set. ModifyMesh reads the triangle stream into a pooled list, and ApplyBlurred
 * recursively calls ApplyBlurredZeroAlloc once per layer. Each call appends an untouched copy of
 * the current range and rewrites the range itself as the offset, tinted layer, so the untouched
 * original ends up last in the stream.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace General
{
    /// <summary>
    /// BaseMeshEffectを改変。効果の変更に機能追加しました
    /// </summary>
    public class ImageBlurredController : BaseMeshEffect
    {
        /// <summary>
        /// Tint for every added layer; its alpha is the starting value that later layers reduce.
        /// </summary>
        [SerializeField]
        Color32 blurredColor = new Color32(255, 255, 255, 255);
        /// <summary>
        /// Offset step in mesh units: the first two layers move by range, and later layers by range
        /// times their layer number.
        /// </summary>
        [SerializeField]
        float range = 1f;
        /// <summary>
        /// Number of added layers; 0 leaves the vertex stream as it was.
        /// </summary>
        [SerializeField]
        [Range(0, 1000)]
        int blurredMax = 0;
        /// <summary>
        /// When set, each layer's alpha is also scaled by the alpha of the vertex it copies.
        /// </summary>
        [SerializeField]
        bool isUseMainImageAlpha = true;

        [SerializeField]
        bool isBlurred = false;

        public Color32 BlurredColor { get { return blurredColor; } set { blurredColor = value; } }
        public float BlurredRange { get { return range; } set { range = value; } }
        public int BlurredMax { get { return blurredMax; } set { blurredMax = value; } }
        public bool IsBlurred { get { return isBlurred; } set { isBlurred = value; } }
        public bool IsUseMainImageAlpha { get { return isUseMainImageAlpha; } set { isUseMainImageAlpha = value; } }


        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            var verts = ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(verts);

            if (isBlurred)
            {
                if (verts.Count >= 1)
                {
                    // Reserves room for the original plus blurredMax copies up front, for example
                    // 6 vertices with blurredMax 3 give 24.
                    var count = verts.Count + verts.Count * blurredMax;
                    if (verts.Capacity < count)
                    {
                        verts.Capacity = count;
                    }

                    var start = 0;
                    var end = verts.Count;
                    ApplyBlurred(verts, blurredColor, start, end, range, range, 0);
                }
            }
            // The stream is rebuilt even when nothing was added, and the pooled list is released
            // only after AddUIVertexTriangleStream has read it.
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
            ListPool<UIVertex>.Release(verts);
        }

        private void ApplyBlurred(List<UIVertex> verts, Color32 color, int start, int end, float x, float y, int blurredCnt)
        {
            // Each level reduces the alpha it was given, so the factors compound: with blurredMax
            // 2 and alpha 255, layer 0 keeps 255 and layer 1 gets 127, which is 255 × 0.5
            // truncated to a byte.
            if (blurredMax > blurredCnt)
            {
                Color32 c = color;
                c.a = (byte)(c.a * (1 - (float)blurredCnt / (float)blurredMax));

                ApplyBlurredZeroAlloc(verts, c, start, end, x, y);

                // The next level works on the range just appended, which holds the untouched
                // vertices, and moves it by range × (level + 1).
                start = end; end = verts.Count; x = range * (blurredCnt + 1); y = range * (blurredCnt + 1); ApplyBlurred(verts, c, start, end, x, y, ++blurredCnt);
            }
        }

        /// <summary>
        /// 元コードにTopLeft/TopRightを使うことがエラー とのことで、必要な情報を取得するように修正
        /// </summary>
        void ApplyBlurredZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            UIVertex tmpVtx;

            var count = verts.Count * 2;
            if (verts.Capacity < count)
            {
                verts.Capacity = count;
            }

            var tl = verts[0].position;
            var br = verts[2].position;
            var middle = Vector3.Lerp(tl, br, 0.5f);

            for (int i = start; i < end; ++i)
            {
                tmpVtx = verts[i];
                // The unmodified vertex is appended before the slot at i is rewritten, so the
                // appended block stays the original mesh.
                verts.Add(tmpVtx);

                Vector3 position = tmpVtx.position;
                // The direction of the move depends on the vertex's index mod 6 in the triangle
                // stream.
                if (i % 6 == 0 || i % 6 == 5)
                {
                    position.x -= x;
                    position.y += y;
                }
                else if (i % 6 == 1)
                {
                    position.x += x;
                    position.y += y;
                }
                else if (i % 6 == 2 || i % 6 == 3)
                {
                    position.x += x;
                    position.y -= y;
                }
                else if (i % 6 == 4)
                {
                    position.x -= x;
                    position.y -= y;
                }
                tmpVtx.position = position;

                var newColor = color;
                if (IsUseMainImageAlpha)
                {
                    // Worked in int: layer alpha 127 and vertex alpha 128 give 127 × 128 / 255 =
                    // 63.
                    newColor.a = (byte)(newColor.a * verts[i].color.a / 255);
                }
                tmpVtx.color = newColor;
                verts[i] = tmpVtx;
            }
        }
    }
}
