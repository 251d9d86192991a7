/*
 * Stores a polygon mesh as vertices, edges and faces kept in swap-remove lists, with each edge
 * split into two directed half-edges and each face built as a chain of face-edges. Each vertex
 * heads a singly linked chain of its outgoing half-edges, each half-edge heads a chain of the
 * face-edges of every face that crosses it in that direction, and a face's face-edges link in
 * vertex order and end at null. MakeEdge and MakeFace first look for an existing match and return
 * it, and MakeFace creates any edges it lacks. Removal cascades: a vertex takes its edges with it,
 * and an edge takes the faces on it. Each step unlinks chains before the list moves its last
 * element into the freed slot, so integer indices held by callers can change after any removal.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Gemini
{
    /// <summary>
    /// The three type parameters are opaque payloads stored on vertices, faces and edges; the mesh
    /// never reads them except to pass them through a converter in Copy.
    /// </summary>
    public class MeshDataStructure<VertexData, FaceData, EdgeData>
    {
        public interface IVertex
        {
            int Index { get; }
            IHalfEdge HalfEdge { get; }
            VertexData Data { get; set; }

            IEnumerable<IHalfEdge> Edges { get; }
            IEnumerable<IFace> Faces { get; }

            bool HasEdge { get; }
            bool HasFace { get; }
        }
        /// <summary>
        /// Index always matches the vertex's current slot in the vertices list, because
        /// UnstableList rewrites it when an element is moved.
        /// </summary>
        private class Vertex : IVertex, UnstableListIndex
        {
            public int Index { get; set; }
            /// <summary>
            /// Head of this vertex's outgoing half-edge chain, whose To is the other end. It is
            /// null when no edge touches the vertex, and MakeEdge pushes new half-edges onto the
            /// front.
            /// </summary>
            public HalfEdge halfEdge;
            public IHalfEdge HalfEdge
            {
                get { return halfEdge; }
            }
            public VertexData Data { get; set; }
            /// <summary>
            /// Walks the adjacent links, so edges come out newest first.
            /// </summary>
            public IEnumerable<IHalfEdge> Edges
            {
                get
                {
                    for (var he = halfEdge; he != null; he = he.adjacent)
                    {
                        yield return he;
                    }
                    yield break;
                }
            }
            /// <summary>
            /// A face whose loop starts a face-edge at this vertex is reached through that outgoing
            /// half-edge, so faces are found without scanning the faces list.
            /// </summary>
            public IEnumerable<IFace> Faces
            {
                get
                {
                    foreach (var e in Edges)
                    {
                        foreach (var f in e.Faces)
                        {
                            yield return f;
                        }
                    }
                    yield break;
                }
            }
            public bool HasEdge
            {
                get { return halfEdge != null; }
            }
            /// <summary>
            /// This only looks at the head half-edge, so it can be false even when an older
            /// outgoing half-edge carries a face.
            /// </summary>
            public bool HasFace
            {
                get { return HasEdge && halfEdge.HasFace; }
            }
        }
        public interface IHalfEdge
        {
            IVertex From { get; }
            IVertex To { get; }
            IEdge Edge { get; }
            IHalfEdge Pair { get; }
            IHalfEdge Adjacent { get; }

            IFaceEdge FaceEdge { get; }
            IEnumerable<IFace> Faces { get; }

            bool HasFace { get; }
        }
        private class HalfEdge : IHalfEdge
        {
            /// <summary>
            /// The start vertex is not stored; From derives it from the paired half-edge.
            /// </summary>
            public Vertex to;
            public Edge edge;
            /// <summary>
            /// Next outgoing half-edge from the same start vertex, or null at the end of that
            /// vertex's chain.
            /// </summary>
            public HalfEdge adjacent;

            /// <summary>
            /// Head of the chain of face-edges, one per face, that use this half-edge in this
            /// direction.
            /// </summary>
            public FaceEdge faceEdge;

            public IVertex From
            {
                get { return Pair.To; }
            }
            public IVertex To
            {
                get { return to; }
            }
            public IEdge Edge
            {
                get { return edge; }
            }
            /// <summary>
            /// Picks whichever of the edge's two half-edges is not this one.
            /// </summary>
            public IHalfEdge Pair
            {
                get
                {
                    return edge.halfEdge0 == this ? edge.halfEdge1 : edge.halfEdge0;
                }
            }
            public IHalfEdge Adjacent
            {
                get { return adjacent; }
            }
            public IFaceEdge FaceEdge
            {
                get { return faceEdge; }
            }
            public IEnumerable<IFace> Faces
            {
                get
                {
                    for (var fe = faceEdge; fe != null; fe = fe.adjacent)
                    {
                        yield return fe.Face;
                    }
                    yield break;
                }
            }
            public bool HasFace
            {
                get { return faceEdge != null; }
            }
        }
        public interface IEdge
        {
            int Index { get; }
            IVertex From { get; }
            IVertex To { get; }
            IHalfEdge HalfEdge { get; }
            EdgeData Data { get; set; }
            IEnumerable<IFace> Faces { get; }
            bool HasFace { get; }
        }
        private class Edge : IEdge, UnstableListIndex
        {
            public int Index { get; set; }
            /// <summary>
            /// halfEdge0 runs from the vertex passed first to MakeEdge to the second, and halfEdge1
            /// runs back. From and To below follow that, for example MakeEdge(3, 7) gives From 3
            /// and To 7.
            /// </summary>
            public HalfEdge halfEdge0;
            public HalfEdge halfEdge1;
            public IVertex From
            {
                get { return halfEdge1.To; }
            }
            public IVertex To
            {
                get { return halfEdge0.To; }
            }
            public IHalfEdge HalfEdge
            {
                get { return halfEdge0; }
            }
            public EdgeData Data { get; set; }
            public IEnumerable<IFace> Faces
            {
                get
                {
                    // Faces along both half-edges are listed here, and HasFace below checks the
                    // same half-edges.
                    foreach (var f in halfEdge0.Faces)
                    {
                        yield return f;
                    }
                    foreach (var f in halfEdge1.Faces)
                    {
                        yield return f;
                    }
                    yield break;
                }
            }
            public bool HasFace
            {
                get { return halfEdge0.HasFace || halfEdge1.HasFace; }
            }
        }
        public interface IFaceEdge
        {
            IVertex From { get; }
            IVertex To { get; }
            IFaceEdge Next { get; }
            IFaceEdge Adjacent { get; }
            IHalfEdge HalfEdge { get; }
            IFace Face { get; }
            IEdge Edge { get; }
        }
        private class FaceEdge : IFaceEdge
        {
            /// <summary>
            /// Next face-edge around the same face; the face's last face-edge leaves this null, so
            /// the loop is open and walks stop there.
            /// </summary>
            public FaceEdge next;
            /// <summary>
            /// Next face-edge of another face that lies on the same half-edge; RemoveFace splices
            /// this chain.
            /// </summary>
            public FaceEdge adjacent;
            public HalfEdge halfEdge;
            public Face face;

            public IVertex From
            {
                get { return halfEdge.From; }
            }
            public IVertex To
            {
                get { return halfEdge.To; }
            }
            public IFaceEdge Next
            {
                get { return next; }
            }
            public IFaceEdge Adjacent
            {
                get { return adjacent; }
            }
            public IHalfEdge HalfEdge
            {
                get { return halfEdge; }
            }
            public IFace Face
            {
                get { return face; }
            }
            public IEdge Edge
            {
                get { return halfEdge.Edge; }
            }
        }
        public interface IFace 
        {
            int Index { get; }
            IFaceEdge FaceEdge { get; }
            FaceData Data { get; set; }
            IEnumerable<IVertex> Vertices { get; }
            IEnumerable<IFaceEdge> Edges { get; }

            bool Has(IVertex v);
        }
        /// <summary>
        /// Its face-edges begin at faceEdge and follow the order of the vertex array given to
        /// MakeFace.
        /// </summary>
        private class Face : IFace, UnstableListIndex
        {
            public int Index { get; set; }
            public FaceEdge faceEdge;
            public IFaceEdge FaceEdge
            {
                get { return faceEdge; }
            }
            public FaceData Data { get; set; }
            public IEnumerable<IFaceEdge> Edges
            {
                get
                {
                    for (var fe = faceEdge; fe != null; fe = fe.next)
                    {
                        yield return fe;
                    }
                    yield break;
                }
            }
            /// <summary>
            /// Yields each face-edge's start vertex, so the order matches the array given to
            /// MakeFace; for MakeFace(a, b, c) it yields a, b, c.
            /// </summary>
            public IEnumerable<IVertex> Vertices
            {
                get
                {
                    for (var fe = faceEdge; fe != null; fe = fe.next)
                    {
                        yield return fe.From;
                    }
                    yield break;
                }
            }

            /// <summary>
            /// Compares by reference, which is a linear scan over the face's vertices.
            /// </summary>
            public bool Has(IVertex v)
            {
                return Vertices.Any(x => x == v);
            }
        }

        /// <summary>
        /// Read-only view handed out to callers so they cannot add or remove elements except
        /// through the mesh's Make and Remove methods.
        /// </summary>
        public interface IUnstableList<Base>
        {
            int Count { get; }
            Base this[int i] { get; }

            IEnumerator<Base> GetEnumerator();
        }
        /// <summary>
        /// 要素数が途中で変更できる、途中の要素を削除すると最後の要素が削除箇所に移動するリスト
        /// 途中の要素を削除するとIndexが変更するので注意
        /// </summary>
        private class UnstableList<T, Base> : IUnstableList<Base> where T : Base, UnstableListIndex, new()
        {
            public List<T> values = new List<T>();

            public int Count { get { return values.Count; } }
            public Base this[int i] { get { return values[i]; } }

            public IEnumerator<Base> GetEnumerator()
            {
                foreach (var x in values)
                {
                    yield return x;
                }
            }

            /// <summary>
            /// The new element's Index is the count before adding, which is its slot; for example
            /// with 4 elements it gets 4.
            /// </summary>
            public T Make()
            {
                var x = new T() { Index = Count };                
                values.Add(x);
                return x;
            }
            /// <summary>
            /// Runs in constant time by swapping rather than shifting. With 5 elements, Remove(1)
            /// copies element 4 into slot 1, sets its Index to 1 and drops slot 4. The removed
            /// element keeps its old Index.
            /// </summary>
            public void Remove(int index)
            {
                // When the last element is removed nothing moves and no Index changes.
                if (index != Count - 1)
                {
                    values[index] = values[Count - 1];
                    var x = values[index];
                    x.Index = index;
                }
                values.RemoveAt(Count - 1);
            }
        }
        /// <summary>
        /// Lets UnstableList rewrite an element's Index after moving it.
        /// </summary>
        private interface UnstableListIndex
        {
            int Index { get; set; }
        }

        /// <summary>
        /// The three lists own every vertex, edge and face; half-edges and face-edges exist only as
        /// links from them.
        /// </summary>
        UnstableList<Vertex, IVertex> vertices = new UnstableList<Vertex, IVertex>();
        UnstableList<Edge, IEdge> edges = new UnstableList<Edge, IEdge>();
        UnstableList<Face, IFace> faces = new UnstableList<Face, IFace>();

        public IUnstableList<IVertex> Vertices { get { return vertices; } }
        public IUnstableList<IEdge> Edges { get { return edges; } }
        public IUnstableList<IFace> Faces { get { return faces; } }

        public MeshDataStructure<VertexData, FaceData, EdgeData> Copy()
        {
            return
                Copy<VertexData, FaceData, EdgeData>(
                    v => v, f => f, e => e);
        }
        /// <summary>
        /// Rebuilds the mesh through its public constructors instead of copying links. Each payload
        /// is mapped through the matching converter.
        /// </summary>
        public MeshDataStructure<V, F, E> Copy<V, F, E>(Func<VertexData, V> vCast, Func<FaceData, F> fCast, Func<EdgeData, E> eCast)
        {
            var dst = new MeshDataStructure<V, F, E>();
            dst.Reserve(vertices.values.Capacity, faces.values.Capacity, edges.values.Capacity);
            // Vertices are made in the same order, so each copy gets the same index as its source,
            // and the edge and face steps below rely on that.
            foreach (var v in vertices)
            {
                dst.MakeVertex().Data = vCast(v.Data);
            }
            // Edges are made before faces, so MakeFace finds them instead of creating new ones.
            // Edge indices and directions are kept.
            foreach (var e in edges)
            {
                dst.MakeEdge(e.From.Index, e.To.Index).Data = eCast(e.Data);
            }
            foreach (var f in faces)
            {
                // Passing the face's vertices in loop order rebuilds the same face-edges, and
                // MakeFace's own search returns an existing face instead of a duplicate.
                dst.MakeFace(f.Vertices.Select(v => dst.Vertices[v.Index]).ToArray()).Data = fCast(f.Data);
            }
            return dst;
        }
        /// <summary>
        /// Only the lists are emptied; elements already handed out still hold their links.
        /// </summary>
        public void Clear()
        {
            vertices.values.Clear();
            edges.values.Clear();
            faces.values.Clear();
        }
        /// <summary>
        /// Uses List&lt;T&gt;.Capacity, which throws if set below the current count.
        /// </summary>
        public void Reserve(int verticesCapacity, int edgesCapacity, int facesCapacity)
        {
            vertices.values.Capacity = verticesCapacity;
            faces.values.Capacity = facesCapacity;
            edges.values.Capacity = edgesCapacity;
        }

        /// <summary>
        /// Searches only v0's outgoing chain, which holds a half-edge for every edge touching v0
        /// whatever order the edge was made in, so both argument orders find the edge. Returns null
        /// when the two vertices share no edge.
        /// </summary>
        public IHalfEdge FindHalfEdge(IVertex v0, IVertex v1)
        {
            foreach (var he in v0.Edges)
            {
                if (he.To == v1)
                {
                    return he;
                }
            }
            return null;
        }
        public IHalfEdge FindHalfEdge(int v0, int v1)
        {
            return FindHalfEdge(vertices[v0], vertices[v1]);
        }
        public IEdge FindEdge(IVertex v0, IVertex v1)
        {
            var he = FindHalfEdge(v0, v1);
            return he != null ? he.Edge : null;
        }
        public IEdge FindEdge(int v0, int v1)
        {
            return FindEdge(vertices[v0], vertices[v1]);
        }
        /// <summary>
        /// Needs at least one vertex, because vs[0] is read unconditionally. Candidates come only
        /// from faces reached through the first vertex.
        /// </summary>
        public IFace FindFace(params IVertex[] vs)
        {
            foreach (var f in vs[0].Faces)
            {
                // Counting the vertices first rules out a face that contains all the given
                // vertices and more, such as a quad when a triangle is sought.
                if (f.Vertices.Count() == vs.Length)
                {
                    bool hasAll = true;
                    for (int i = 1; i < vs.Length; ++i)
                    {
                        if (!f.Has(vs[i]))
                        {
                            hasAll = false;
                            break;
                        }
                    }
                    if (hasAll) return f;
                }
            }
            return null;
        }
        public IFace FindFace(params int[] vs)
        {
            return FindFace(vs.Select(i => vertices[i]).ToArray());
        }

        public IVertex MakeVertex()
        {
            return vertices.Make();
        }
        public IVertex MakeVertex(VertexData data)
        {
            var x = vertices.Make();
            x.Data = data;
            return x;
        }
        /// <summary>
        /// Calling MakeEdge(b, a) after MakeEdge(a, b) returns the first edge, because b's chain
        /// already holds its return half-edge.
        /// </summary>
        public IEdge MakeEdge(IVertex v0, IVertex v1)
        {
            var he = FindHalfEdge(v0, v1);
            if (he != null) return he.Edge;

            var e = edges.Make();
            // Each half-edge is pushed onto the front of its start vertex's chain: he0 onto v0's
            // and he1 onto v1's.
            var he0 =  e.halfEdge0 = new HalfEdge();
            var he1 = e.halfEdge1 = new HalfEdge();
            he0.to = (Vertex)v1;
            he0.edge = e;
            he0.adjacent = (HalfEdge)v0.HalfEdge;
            ((Vertex)v0).halfEdge = he0;
            he1.to = (Vertex)v0;
            he1.edge = e;
            he1.adjacent = (HalfEdge)v1.HalfEdge;
            ((Vertex)v1).halfEdge = he1;
            return e;
        }
        public IEdge MakeEdge(int v0, int v1)
        {
            return MakeEdge(vertices[v0], vertices[v1]);
        }
        /// <summary>
        /// Chooses the half-edge from v0 to v1 and creates the edge if none exists. The new
        /// face-edge goes to the front of that half-edge's face-edge chain.
        /// </summary>
        private FaceEdge MakeFaceEdge(Face f, IVertex v0, IVertex v1)
        {
            var fe = new FaceEdge();
            var he = (HalfEdge)FindHalfEdge(v0, v1);
            if (he == null)
            {
                he = (HalfEdge)MakeEdge(v0, v1).HalfEdge;
            }
            fe.halfEdge = he;
            fe.face = f;
            fe.adjacent = he.faceEdge;
            he.faceEdge = fe;
            return fe;
        }
        /// <summary>
        /// Needs at least two vertices, since vs[1] is read; two vertices give a face with two
        /// face-edges over one edge.
        /// </summary>
        public IFace MakeFace(params IVertex[] vs)
        {
            var f = (Face)FindFace(vs);
            if (f != null) return f;

            f = faces.Make();            
            
            // Links face-edges for each consecutive pair; for (a, b, c) these are a to b, then b
            // to c, and the closing step adds c to a.
            var first = f.faceEdge = MakeFaceEdge(f, vs[0], vs[1]);
            var last = first;
            for (int i = 1; i < vs.Length - 1; ++i)
            {
                last = last.next = MakeFaceEdge(f, vs[i], vs[i + 1]);
            }
            // The closing face-edge back to the first vertex is linked in, but its next stays
            // null, so walks over the face end after it.
            last.next = MakeFaceEdge(f, vs[vs.Length - 1], vs[0]);
            return f;
        }
        public IFace MakeFace(params int[] vs)
        {
            return MakeFace(vs.Select(i => vertices[i]).ToArray());
        }
        public IFace MakeFace(IEnumerable<int> vs)
        {
            return MakeFace(vs.Select(i => vertices[i]).ToArray());
        }

        /// <summary>
        /// Each face-edge is spliced out of its half-edge's face-edge chain, either by moving the
        /// head or by fixing its predecessor. Then the face leaves the list, which may move the
        /// last face into its index.
        /// </summary>
        public void RemoveFace(IFace face)
        {
            foreach (FaceEdge fe in face.Edges)
            {
                if (fe.halfEdge.faceEdge == fe)
                {
                    fe.halfEdge.faceEdge = fe.adjacent;
                }
                else
                {
                    // Finds the face-edge whose adjacent is the one being removed and links past
                    // it.
                    for (var fe1 = fe.halfEdge.faceEdge; fe1 != null; fe1 = fe1.adjacent)
                    {
                        if (fe1.adjacent == fe)
                        {
                            fe1.adjacent = fe.adjacent;
                            break;
                        }
                    }
                }
            }
            faces.Remove(face.Index);
        }
        public void RemoveFace(int index)
        {
            RemoveFace(faces[index]);
        }
        /// <summary>
        /// Removing a face advances the half-edge's face-edge head, so each loop ends once no face
        /// uses that half-edge.
        /// </summary>
        public void RemoveEdge(IEdge edge)
        {
            var e = (Edge)edge;
            var he0 = e.halfEdge0;
            var he1 = e.halfEdge1;
            while (he0.faceEdge != null)
            {
                RemoveFace(he0.faceEdge.face);
            }
            while (he1.faceEdge != null)
            {
                RemoveFace(he1.faceEdge.face);
            }
            // he0 starts at the edge's first vertex, so it is unlinked from that vertex's outgoing
            // chain, at the head or after its predecessor.
            if (he0.From.HalfEdge == he0)
            {
                ((Vertex)he0.From).halfEdge = he0.adjacent;
            }            
            else
            {
                for (var he = (HalfEdge)he0.From.HalfEdge; he != null; he = he.adjacent)
                {
                    if (he.adjacent == he0)
                    {
                        he.adjacent = he0.adjacent;
                        break;
                    }
                }
            }
            // Likewise he1 is unlinked from the second vertex's outgoing chain.
            if (he1.From.HalfEdge == he1)
            {
                ((Vertex)he1.From).halfEdge = he1.adjacent;
            }
            else
            {
                for (var he = (HalfEdge)he1.From.HalfEdge; he != null; he = he.adjacent)
                {
                    if (he.adjacent == he1)
                    {
                        he.adjacent = he1.adjacent;
                        break;
                    }
                }
            }
            // May move the last edge into this index.
            edges.Remove(edge.Index);
        }
        public void RemoveEdge(int index)
        {
            RemoveEdge(edges[index]);
        }
        /// <summary>
        /// Every edge touching the vertex has one half-edge in its outgoing chain, and each
        /// RemoveEdge unlinks one of them, so the loop ends when the chain is empty. Faces on those
        /// edges go with them.
        /// </summary>
        public void RemoveVertex(IVertex vertex)
        {
            IHalfEdge he;
            while ((he = vertex.HalfEdge) != null)
            {
                RemoveEdge(he.Edge);
            }
            // May move the last vertex into this index, which shifts the integer indices callers
            // hold.
            vertices.Remove(vertex.Index);
        }
        public void RemoveVertex(int index)
        {
            RemoveVertex(vertices[index]);
        }
    }
}
