/*
 * Builds and refines polygon meshes held in MeshDataStructure. AddPrimitive appends a primitive's
 * vertices and faces. Subdivide splits every face into quads around new edge points and face
 * points. CatmullClark runs Subdivide and then moves those points and the original vertices.
 * Subdivide lays out its result so that original vertex i stays at index i, the point for edge e
 * sits at V + e, and the point for face f sits at V + E + f, where V and E are the source vertex
 * and edge counts. CatmullClark reads the result through exactly that arithmetic.
 */
using System.Collections.Generic;
using System.Linq;
namespace Gemini
{
    public static class MeshUtility
    {
        public static void AddPrimitive<V, F, E>(this MeshDataStructure<V, F, E> mds, Primitives.IPrimitive prim, System.Func<UnityEngine.Vector3, V> makeVertexData)
        {
            // Primitive indices count from the primitive's own first vertex, so each is shifted by
            // this offset. For example, with 8 existing vertices, primitive index 2 becomes vertex
            // 10.
            var beg = mds.Vertices.Count;
            foreach (var v in prim.Vertices) mds.MakeVertex(makeVertexData(v));
            foreach (var idxs in prim.Indices)
                mds.MakeFace(idxs.Select(i => beg + i));
        }

        public static MeshDataStructure<V, F, E> Subdivide<V, F, E>(this MeshDataStructure<V, F, E> src, System.Func<V[], V> makeAverage)
        {
            var dest = new MeshDataStructure<V, F, E>();
            // Originals are copied first so their indices are unchanged in dest. The edge loop
            // below relies on this when it joins he.From.Index and he.To.Index.
            foreach (var v in src.Vertices) dest.MakeVertex(v.Data);
            foreach (var he in src.Edges)
            {
                // The edge point starts as the average of the edge's two ends, and the edge is
                // split into two halves that both meet it.
                var v = dest.MakeVertex(makeAverage(new[] { he.From.Data, he.To.Data }));
                dest.MakeEdge(he.From.Index, v.Index);
                dest.MakeEdge(he.To.Index, v.Index);
            }
            foreach (var fa in src.Faces)
            {
                // The face point is the average of all the face's vertices.
                var v = dest.MakeVertex(makeAverage(fa.Vertices.Select(vtx => vtx.Data).ToArray()));
                var lastindex = -1;
                foreach (var fe in fa.Edges)
                {
                    var index = src.Vertices.Count + fe.Edge.Index;
                    // Each quad joins the previous edge point, this edge's start corner, this
                    // edge's point and the face point, so the loop makes n−1 quads for n edges.
                    if (lastindex >= 0)
                        dest.MakeFace(lastindex, fe.From.Index, index, v.Index);
                    lastindex = index;
                }
                // The closing quad uses the last edge point together with the start corner and
                // edge point of the face's FaceEdge, so a four-sided face ends up as four quads.
                dest.MakeFace(lastindex, fa.FaceEdge.From.Index, src.Vertices.Count + fa.FaceEdge.Edge.Index, v.Index);
            }
            return dest;
        }
        public static MeshDataStructure<V, F, E> CatmullClark<V, F, E>(this MeshDataStructure<V, F, E> mds,
            System.Func<V[], V> makeAverage,
            System.Func<V, V[], V[], V> makeCatmullClarkAverage
            )
        {

            var result = mds.Subdivide(makeAverage);

            // 辺の頂点を移動(境界となる辺の場合は、辺の中点を頂点とする)
            foreach (var e in mds.Edges)
            {
                // Only edges with faces on both sides move; boundary edges keep the midpoint
                // Subdivide gave them. The end vertices read from result are still the unmoved
                // originals, because vertices change only in the loop below, so edges must be
                // handled first.
                if (e.HalfEdge.HasFace && e.HalfEdge.Pair.HasFace)
                {
                    var e_vtx = result.Vertices[e.Index + mds.Vertices.Count];
                    var v_vtx = result.Vertices[e.From.Index];
                    var u_vtx = result.Vertices[e.To.Index];
                    // Face points sit after all vertex and edge points in result.
                    var fv_vtx = result.Vertices[e.HalfEdge.FaceEdge.Face.Index + mds.Vertices.Count + mds.Edges.Count];
                    var fu_vtx = result.Vertices[e.HalfEdge.Pair.FaceEdge.Face.Index + mds.Vertices.Count + mds.Edges.Count];
                    e_vtx.Data = makeAverage(new[] { v_vtx.Data, u_vtx.Data, fv_vtx.Data, fu_vtx.Data });
                }
            }
            // Both lists are reused for every vertex and cleared at the start of each pass.
            var cv = new List<V>();
            var srcfaceavrs = new List<V>();
            foreach (var v in mds.Vertices)
            {
                cv.Clear();
                srcfaceavrs.Clear();
                // A vertex with more edges than faces around it lies on a boundary. It becomes the
                // plain average of itself and the midpoints of its boundary edges; a vertex with
                // two boundary edges, for example, averages three values.
                if (v.Edges.Count() != v.Faces.Count())
                {
                    cv.Add(v.Data);
                    foreach (var e in v.Edges.Where(e => !e.HasFace || !e.Pair.HasFace))
                        cv.Add(makeAverage(new[] { e.From.Data, e.To.Data }));
                    result.Vertices[v.Index].Data = makeAverage(cv.ToArray());
                }
                else
                {
                    // Midpoints here use the original edge ends, not the moved edge points. Face
                    // points are read from result, where the edge step left them unchanged, and
                    // the caller's function sets the final weights.
                    foreach (var e in v.Edges.Where(e => e.HasFace))
                        cv.Add(makeAverage(new[] { e.From.Data, e.To.Data }));
                    foreach (var f in v.Faces)
                    {
                        var face = result.Vertices[mds.Vertices.Count + mds.Edges.Count + f.Index];
                        srcfaceavrs.Add(face.Data);
                    }
                    // 元頂点の移動
                    result.Vertices[v.Index].Data = makeCatmullClarkAverage(v.Data, cv.ToArray(), srcfaceavrs.ToArray());
                }
            }
            return result;
        }

    }
}
