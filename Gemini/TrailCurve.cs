/*
 * Builds a ribbon mesh that trails behind two moving points, head and tail, each given as a local
 * offset on its own transform. Each frame, Tick converts both points to world space and feeds head
 * into the left curve and tail into the right curve of the active edge. StripMesh stitches the two
 * curves into a strip of quads whose vertices are mapped back into this object's local space. When
 * emittable turns off, the active edge moves to flyingEdges, where it keeps updating with the end
 * color's alpha forced to zero until its left curve reports a Count of zero. StripMesh gathers
 * several strips and pushes them to one Mesh, so each frame runs Clear, then AddStrip, then
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gemini
{
    public class StripMesh
    {
        private List<Vector3> vertices;
        private List<Vector2> uv;
        private List<Color> colors;
        private List<int> triangles;

        public Mesh mesh { get; private set; }

        public StripMesh()
        {
            mesh = new Mesh();
            vertices = new List<Vector3>();
            colors = new List<Color>();
            uv = new List<Vector2>();
            triangles = new List<int>();
        }

        public void Clear()
        {
            vertices.Clear();
            uv.Clear();
            colors.Clear();
            triangles.Clear();
        }

        public void Update()
        {
            // Triangles are cleared before new vertices are set, since Unity rejects a vertex list
            // shorter than the indices the old triangles still reference.
            mesh.triangles = null;
            mesh.SetVertices(vertices);
            mesh.SetColors(colors);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(triangles, 0);
        }

        public delegate Vector3 CurvePos(float s);
        public delegate Color CurveColor(float s);

        /// <summary>
        /// Samples both curves at splits + 1 evenly spaced parameters from 0 to 1, adding a left
        /// and right vertex per row; UV x is 0 on the left and 1 on the right, and UV y is the
        /// parameter. With splits of 0, the single row uses 0/0, which is NaN, and no triangles are
        /// added.
        /// </summary>
        public void AddStrip(CurvePos lCurve, CurvePos rCurve, CurveColor lColorCurve, CurveColor rColorCurve, int splits)
        {
            // Indices start at the current vertex count, so each strip forms its own quads within
            // the shared mesh without connecting to earlier strips.
            var pos = vertices.Count;
            for (var s = 0; s <= splits; s++)
            {
                var a = s / (float)splits;
                vertices.Add(lCurve(a));
                vertices.Add(rCurve(a));
                colors.Add(lColorCurve(a));
                colors.Add(rColorCurve(a));
                uv.Add(new Vector2(0, a));
                uv.Add(new Vector2(1, a));
            }
            for (var i = 0; i < splits; i++)
            {
                // Each segment adds two triangles over rows k and k+1: (L0, R0, L1) and (R0, R1,
                // L1). For example, splits = 2 gives 6 vertices and 12 indices.
                triangles.Add(pos);
                triangles.Add(pos + 1);
                triangles.Add(pos + 2);
                triangles.Add(pos + 1);
                triangles.Add(pos + 3);
                triangles.Add(pos + 2);
                pos += 2;
            }
        }
    }

    public class TrailCurve : MonoBehaviour
    {

        private StripMesh mesh;

        public float lifeTime = 0.25f;
        public int splits;
        public Color tailColor;
        public Color headColor;
        public Color startColor;
        public Color endColor;
        public float speed = 0.1f;
        public bool emittable = true;

        public Transform headRoot;
        public Transform tailRoot;
        public Vector3 head;
        public Vector3 tail;
        /// <summary>
        /// Null until the first Tick, which makes velocity zero on that frame.
        /// </summary>
        private Vector3? lastHeadPos;
        private Vector3? lastTailPos;

        public void Initialize()
        {
            if ((headRoot == null) && (tailRoot == null)) { return; }
            mesh = new StripMesh();

            var filter = gameObject.GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            // The StripMesh's Mesh is bound once here, and Tick then rewrites its contents every
            // frame.
            filter.sharedMesh = mesh.mesh;
        }

        void Start()
        {
            // Tick also initializes lazily, so Initialize may already have run before Start.
            if (mesh == null) { Initialize(); }
        }

        void LateUpdate()
        {
            Tick(Time.deltaTime);
        }

        private StripEdge activeEdge;
        private List<StripEdge> flyingEdges = new List<StripEdge>();

        public void Tick(float deltaTime)
        {
            if ((headRoot == null) || (tailRoot == null)) { return; }
            if (mesh == null) { Initialize(); }

            const float MaxDeltaTime = 1f / 30f;
            // A long frame, such as 0.1 s, is counted as at most about 0.033 s.
            deltaTime = Mathf.Min(deltaTime, MaxDeltaTime);

            // Turning emittable on starts a fresh edge; turning it off hands the current edge to
            // flyingEdges so it can finish without new points.
            if (emittable && (activeEdge == null))
            {
                activeEdge = new StripEdge();
            }
            else if (!emittable && (activeEdge != null))
            {
                this.flyingEdges.Add(activeEdge);
                activeEdge = null;
            }

            mesh.Clear();

            // Both roots are dereferenced here, so a trail with only one root set returns above.
            var headPos = headRoot.transform.TransformPoint(head);
            var tailPos = tailRoot.transform.TransformPoint(tail);

            if (activeEdge != null)
            {
                // Velocity is the world-space displacement since the last Tick, divided by the
                // clamped deltaTime; with no previous position or a zero delta it is zero.
                var headVelocity = (lastHeadPos != null && deltaTime > 0f) ? (headPos - lastHeadPos.Value) / deltaTime : Vector3.zero;
                var tailVelocity = (lastTailPos != null && deltaTime > 0f) ? (tailPos - lastTailPos.Value) / deltaTime : Vector3.zero;

                // speed scales velocity into the movement passed with each new point; for example,
                // speed 0.1 and a velocity of (0, 5, 0) give (0, 0.5, 0).
                var headMove = speed * headVelocity;
                var tailMove = speed * tailVelocity;

                activeEdge.edgeL.Update(deltaTime, true);
                activeEdge.edgeR.Update(deltaTime, true);

                activeEdge.edgeL.PushPoint(headPos, headMove, lifeTime);
                activeEdge.edgeR.PushPoint(tailPos, tailMove, lifeTime);

                // Both color functions use the right curve's lifetime divided by lifeTime: a ratio
                // of 1 gives startColor and 0 gives endColor. The result is tinted by headColor on
                // the left and tailColor on the right. The strip gets splits rows per point of the
                // left curve.
                mesh.AddStrip(
                    s => transform.InverseTransformPoint(activeEdge.edgeL.GetValue(s)),
                    s => transform.InverseTransformPoint(activeEdge.edgeR.GetValue(s)),
                    s => this.headColor * Color.Lerp(endColor, startColor,
                        activeEdge.edgeR.GetLifetime(s) / lifeTime),
                    s => this.tailColor * Color.Lerp(endColor, startColor,
                        activeEdge.edgeR.GetLifetime(s) / lifeTime),
                    splits * activeEdge.edgeL.Count);
            }

            foreach (var edge in flyingEdges)
            {
                edge.edgeL.Update(deltaTime, true);
                edge.edgeR.Update(deltaTime, true);
                mesh.AddStrip(
                    s => transform.InverseTransformPoint(edge.edgeL.GetValue(s)),
                    s => transform.InverseTransformPoint(edge.edgeR.GetValue(s)),
                    s => this.headColor * Color.Lerp(endColor * new Color(1, 1, 1, 0), startColor, edge.edgeR.GetLifetime(s) / lifeTime),
                    s => this.tailColor * Color.Lerp(endColor * new Color(1, 1, 1, 0), startColor, edge.edgeR.GetLifetime(s) / lifeTime),
                    splits * edge.edgeL.Count);
            }
            // Flying edges are dropped once their left curve has no points.
            flyingEdges.RemoveAll(e => e.edgeL.Count == 0);

            mesh.Update();
            // Last positions are stored even while not emitting, so a new edge's first velocity
            // measures only one frame's movement.
            lastHeadPos = headPos;
            lastTailPos = tailPos;
        }
        class StripEdge
        {
            public ParticleCatmullRomCurve edgeR = new ParticleCatmullRomCurve();
            public ParticleCatmullRomCurve edgeL = new ParticleCatmullRomCurve();
        }

    }

}
