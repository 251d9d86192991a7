/*
 * Builds a sprite-textured grid mesh and animates it by averaging deformation and colour loops
 * sampled at each vertex. QuadMesh lays out (Partitions+1) squared vertices over normalized uv. It
 * asks each QuadMeshLoop for a pivot-relative position and each QuadMeshColorLoop for a colour,
 * and averages the results. It then scales positions to the sprite's world size and maps uv onto
 * the sprite's texture rect. Every loop turns its own Time into an eased value that cycles through
 * a list of patterns. Update advances all loop times and rebuilds the mesh, and no mesh is
 * produced until a sprite with a texture is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    public class QuadMesh
    {
        private Mesh mesh;
        private Sprite sprite;
        /// <summary>
        /// Number of grid cells along each side; assumed to be at least 1, since the uv steps
        /// divide by it.
        /// </summary>
        public int Partitions { get; set; } = 8;
        public float TimeScale { get; set; } = 1.0f;

        public Mesh Mesh
        {
            get
            {
                if (mesh == null)
                {
                    mesh = new Mesh();
                }
                return mesh;
            }
        }
        public Sprite Sprite
        {
            get
            {
                return sprite;
            }
            set
            {
                SetSprite(value);
            }
        }

        private List<QuadMeshLoop> loops = new List<QuadMeshLoop>();
        private List<QuadMeshColorLoop> colorLoops = new List<QuadMeshColorLoop>();

        public void ClearLoop()
        {
            loops.Clear();
            colorLoops.Clear();
        }

        public void AddLoops(IEnumerable<QuadMeshLoop> loops)
        {
            foreach (var loop in loops)
            {
                AddLoop(loop);
            }
        }

        public void AddLoop(QuadMeshLoop loop)
        {
            // A loop added while no sprite is set keeps its current Pivot until the Sprite setter
            // runs.
            SetSpriteToLoop(loop, sprite);
            loops.Add(loop);
        }

        public void AddColorLoop(QuadMeshColorLoop colorLoop)
        {
            colorLoops.Add(colorLoop);
        }

        public void AddColorLoops(IEnumerable<QuadMeshColorLoop> loops)
        {
            foreach (var loop in loops)
            {
                AddColorLoop(loop);
            }
        }

        private void SetSprite(Sprite sprite)
        {
            this.sprite = sprite;
            // Setting null leaves the existing loop pivots as they were.
            if (sprite == null)
            {
                return;
            }

            foreach (var loop in loops)
            {
                SetSpriteToLoop(loop, sprite);
            }
        }

        private void SetSpriteToLoop(QuadMeshLoop loop, Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }
            // Sprite.pivot is in pixels inside the texture rect, so dividing by the rect size
            // gives a 0..1 pivot in the loops' uv space; for example, a 64x32 rect with pivot
            // (32,0) gives (0.5,0).
            loop.Pivot = new Vector2(sprite.pivot.x / sprite.textureRect.size.x, sprite.pivot.y / sprite.textureRect.size.y);
        }

        /// <summary>
        /// Called only from UpdateMesh, which has already checked the sprite. With no loops, a
        /// fresh QuadMeshLoop supplies the undeformed pivot-relative rectangle.
        /// </summary>
        private Vector3 GetVertex(float u, float v)
        {
            var scale = Vector3.zero;
            if (loops.Count == 0)
            {
                var defaultLoop = new QuadMeshLoop();
                SetSpriteToLoop(defaultLoop, sprite);
                scale = defaultLoop.Calculate(u, v);
            }
            else
            {
                foreach (var loop in loops)
                {
                    scale += loop.Calculate(u, v);
                }
                // Equal-weight average, so adding a loop dilutes the deformation of the others.
                scale /= loops.Count;
            }
            // Converts the normalized offset to world units; for example, a 64-pixel-wide rect at
            // 32 pixels per unit spans 2 units.
            return Vector3.Scale(scale, new Vector3(sprite.textureRect.width / sprite.pixelsPerUnit, sprite.textureRect.height / sprite.pixelsPerUnit, 1.0f));
        }

        private Color GetColor(float u, float v)
        {
            if (colorLoops.Count == 0)
            {
                return Color.white;
            }

            // Colours are summed from transparent black and divided by the count, giving a
            // per-channel average that includes alpha.
            var color = new Color(0, 0, 0, 0);
            foreach (var colorLoop in colorLoops)
            {
                color += colorLoop.Calculate(u, v);
            }
            return color / colorLoops.Count;
        }

        public void UpdateMesh()
        {
            if (sprite == null || sprite.texture == null)
            {
                return;
            }

            List<Vector3> vertices = new List<Vector3>();
            List<Color> colors = new List<Color>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            // Vertices are added row by row, v outer and u inner, so vertex (i, j) sits at index i
            // + (Partitions+1)*j, which the triangle loop relies on.
            for (int j = 0; j <= Partitions; j++)
            {
                var v = (float)j / Partitions;
                for (int i = 0; i <= Partitions; i++)
                {
                    var u = (float)i / Partitions;
                    vertices.Add(GetVertex(u, v));
                    colors.Add(GetColor(u, v));
                    // Maps the 0..1 grid onto the sprite's pixel rect within its texture, so an
                    // atlas-packed sprite samples only its own region.
                    var x = Mathf.Lerp(sprite.textureRect.xMin, sprite.textureRect.xMax, u) / sprite.texture.width;
                    var y = Mathf.Lerp(sprite.textureRect.yMin, sprite.textureRect.yMax, v) / sprite.texture.height;
                    uv.Add(new Vector2(x, y));
                }
            }

            for (int j = 0; j < Partitions; j++)
            {
                for (int i = 0; i < Partitions; i++)
                {
                    // p is the lower-left corner of cell (i, j), and each cell yields two
                    // triangles. For example, with Partitions 8 the first cell gives 0,10,1 and
                    // 0,9,10.
                    int p = i + (Partitions + 1) * j;
                    triangles.Add(p);
                    triangles.Add(p + 1 + (Partitions + 1));
                    triangles.Add(p + 1);
                    triangles.Add(p);
                    triangles.Add(p + (Partitions + 1));
                    triangles.Add(p + 1 + (Partitions + 1));
                }
            }

            // Clearing the indices first keeps old triangles from pointing past the new vertex
            // count when Partitions has changed.
            Mesh.triangles = null;
            Mesh.SetVertices(vertices);
            Mesh.SetColors(colors);
            Mesh.SetUVs(0, uv);
            Mesh.SetTriangles(triangles, 0);
        }

        /// <summary>
        /// Sets an absolute time on every loop, bypassing this mesh's TimeScale.
        /// </summary>
        public void ResetTime(float time)
        {
            foreach (var loop in loops)
            {
                loop.Time = time;
            }
            foreach (var colorLoop in colorLoops)
            {
                colorLoop.Time = time;
            }
        }

        public void Update(float deltaTime)
        {
            // This scale multiplies with each loop's own TimeScale inside LoopCurrent.
            deltaTime *= TimeScale;
            foreach (var loop in loops)
            {
                loop.Time += deltaTime;
            }
            foreach (var colorLoop in colorLoops)
            {
                colorLoop.Time += deltaTime;
            }
            // Rebuilds the whole mesh on every call, so the cost grows with the square of
            // Partitions.
            UpdateMesh();
        }
    }

    /// <summary>
    /// Colour counterpart of QuadMeshLoop: yields a colour for each uv, and white unless a subclass
    /// overrides CalculateImpl.
    /// </summary>
    public class QuadMeshColorLoop : BaseQuadMeshLoop
    {
        public Color Calculate(float u, float v)
        {
            return Calculate(new Vector2(u, v));
        }

        public Color Calculate(Vector2 uv)
        {
            if (!IsFixed)
            {
                return CalculateImpl(uv);
            }

            // In fixed mode the band below FixedHeight stays white and the rest of the height is
            // remapped to 0..1; for example, FixedHeight 0.25 and v 0.625 give v 0.5. A
            // FixedHeight of 1 or more keeps everything white and avoids dividing by zero.
            if(uv.y <= FixedHeight || 1.0f <= FixedHeight)
            {
                return Color.white;
            }

            uv = new Vector2(uv.x, (uv.y - FixedHeight) / (1.0f - FixedHeight));
            return CalculateImpl(uv);
        }

        public Color CalcColor(Color[] colors, Vector2 uv)
        {
            // Bilinear blend of four corners: indices 0 and 1 form the v=0 edge from u=0 to u=1,
            // and indices 2 and 3 form the v=1 edge.
            return Color.LerpUnclamped(Color.LerpUnclamped(colors[0], colors[1], uv.x), Color.LerpUnclamped(colors[2], colors[3], uv.x), uv.y);
        }

        public Color[] LerpColors(Color[] colors0, Color[] colors1, float t)
        {
            // The blend is unclamped, so a t outside 0..1, such as the default loop value -1,
            // extrapolates to 2*colors0 - colors1.
            return new Color[] { Color.LerpUnclamped(colors0[0], colors1[0], t), Color.LerpUnclamped(colors0[1], colors1[1], t), Color.LerpUnclamped(colors0[2], colors1[2], t), Color.LerpUnclamped(colors0[3], colors1[3], t) };
        }

        protected virtual Color CalculateImpl(Vector2 uv)
        {
            return Color.white;
        }
    }

    public class QuadMeshColorLoop_Lerp : QuadMeshColorLoop
    {
        /// <summary>
        /// Four corner colours in CalcColor order; the loop value blends from this set toward
        /// cornerColors1.
        /// </summary>
        public Color[] cornerColors0;
        public Color[] cornerColors1;

        protected override Color CalculateImpl(Vector2 uv)
        {
            var color = CalcColor(LerpColors(cornerColors0, cornerColors1, LoopCurrent()), uv);
            if (!IsFixed)
            {
                return color;
            }
            // In fixed mode the colour fades in from white at the band edge, so it joins the white
            // band below it.
            return Color.LerpUnclamped(Color.white, color, uv.y);
        }
    }

    /// <summary>
    /// Base for all loops. It holds a time and a cyclic list of patterns, which LoopCurrent turns
    /// into the animated value.
    /// </summary>
    public class BaseQuadMeshLoop
    {
        /// <summary>
        /// One keyframe of the cycle: Value holds at the start of the segment, and Length is how
        /// long the segment takes to reach the next pattern's Value.
        /// </summary>
        public class LoopPattern
        {
            public float Value { get; private set; }
            public float Length { get; private set; }

            public LoopPattern(float value, float length)
            {
                Value = value;
                Length = length;
            }
        }

        public float Time { get; set; }
        /// <summary>
        /// Sum of all pattern lengths, written only by AddPattern and ClearPattern.
        /// </summary>
        public float LoopLength { get; private set; }
        public float TimeScale { get; set; } = 1.0f;
        public IEnumerable<LoopPattern> LoopPatterns
        {
            get
            {
                return loopPatterns;
            }
        }
        /// <summary>
        /// Easing applied to the fraction of the current segment; the default is a cosine ease.
        /// </summary>
        public Func<float, float> LerpFunction { get; set; } = t => SinLerp(t, 1);

        private List<LoopPattern> loopPatterns = new List<LoopPattern>();
        public bool IsFixed { get; set; }
        /// <summary>
        /// Fraction of the height, measured from the bottom, that fixed mode leaves undeformed.
        /// </summary>
        public float FixedHeight { get; set; } = 0.25f;

        public BaseQuadMeshLoop()
        {
            // The default cycle eases from 1 to -1 over one time unit and back over the next,
            // giving a period of 2.
            AddPattern(1.0f, 1.0f);
            AddPattern(-1.0f, 1.0f);
        }

        public void ClearPattern()
        {
            loopPatterns.Clear();
            LoopLength = 0.0f;
        }

        public void AddPattern(float value, float length)
        {
            loopPatterns.Add(new LoopPattern(value, length));
            LoopLength += length;
        }

        protected float LoopCurrent(float dt = 0.0f)
        {
            if (loopPatterns.Count == 0)
            {
                return 0.0f;
            }
            // Wraps the scaled time into one cycle, then walks the segments, subtracting their
            // lengths. For example, Time 1.5 with the defaults passes the first segment and leaves
            // 0.5 in the second, which eases from -1 toward 1; SinLerp(0.5)=0.5 then yields 0. dt
            // shifts the phase before scaling, and the wave loops use it to give each vertex its
            // own phase.
            var time = (TimeScale * (Time + dt)) % LoopLength;
            for (int i = 0; i < loopPatterns.Count; i++)
            {
                var p0 = loopPatterns[i];
                if(time <= p0.Length)
                {
                    // The last segment eases toward the first pattern, which closes the cycle.
                    var p1 = loopPatterns[(i + 1) % loopPatterns.Count];
                    // Equal endpoints skip the easing, which makes a hold segment.
                    if (p0.Value == p1.Value)
                    {
                        return p0.Value;
                    }
                    return Mathf.Lerp(p0.Value, p1.Value, LerpFunction(time / p0.Length));
                }
                time -= p0.Length;
            }
            return 0.0f;
        }

        public static float Lerp(float t, int level)
        {
            if (level != 1)
            {
                // Plain power ease-in; level 1 is linear.
                return Mathf.Pow(t, level);
            }
            return t;
        }

        public static float PowLerp(float t, int level)
        {
            if (t < 0.5f)
            {
                // Symmetric ease-in-out whose halves meet at 0.5; for example, level 2 at t 0.75
                // gives 1 - 2*0.0625 = 0.875. The sign term keeps the second half rising for odd
                // levels, where (t-1)^level is negative.
                return Mathf.Pow(2.0f, level - 1) * Mathf.Pow(t, level);
            }
            else
            {
                return 1.0f + (level % 2 == 0 ? -1 : 1) * Mathf.Pow(2.0f, level - 1) * Mathf.Pow(t - 1.0f, level);
            }
        }

        public static float SinLerp(float t, int level)
        {
            // Cosine ease from 0 at t=0 through 0.5 at t=0.5 to 1 at t=1, then raised to level.
            var lt = 0.5f * (1.0f - Mathf.Cos(Mathf.PI * t));
            if (level != 1)
            {
                return Mathf.Pow(lt, level);
            }
            return lt;
        }
    }

    /// <summary>
    /// Deforming loop: maps a grid uv to a position relative to Pivot, and each effect overrides
    /// CalculateImpl.
    /// </summary>
    public class QuadMeshLoop : BaseQuadMeshLoop
    {
        /// <summary>
        /// Normalized sprite pivot, set by QuadMesh from its sprite.
        /// </summary>
        public Vector2 Pivot { get; set; } = new Vector2(0.0f, 0.0f);

        public Vector2 Rectangle(Vector2 uv)
        {
            return uv - Pivot;
        }

        public Vector3 Calculate(float u, float v)
        {
            return Calculate(new Vector2(u, v));
        }

        public Vector3 Calculate(Vector2 uv)
        {
            if(!IsFixed)
            {
                return CalculateImpl(uv);
            }            

            // The band below FixedHeight keeps its rectangle position. Above it, uv is remapped
            // and the result is shifted up by FixedHeight - Pivot.y. With CalcRect's height
            // scaling, an undeformed result lines up with Rectangle: FixedHeight 0.25 and v 0.625
            // remap to 0.5, scale to 0.375, then add 0.25 - Pivot.y to give 0.625 - Pivot.y.
            if(uv.y <= FixedHeight || 1.0f <= FixedHeight)
            {
                return Rectangle(uv);
            }

            uv = new Vector2(uv.x, (uv.y - FixedHeight) / (1.0f - FixedHeight));
            return new Vector3(0.0f, FixedHeight - Pivot.y, 0.0f) + CalculateImpl(uv);
        }

        /// <summary>
        /// In fixed mode the vertical origin is the band edge, because the shift in Calculate
        /// already includes Pivot.y.
        /// </summary>
        protected Vector2 CalcPivot
        {
            get
            {
                if(!IsFixed)
                {
                    return Pivot;
                }

                return new Vector2(Pivot.x, 0.0f);
            }
        }

        protected Vector2 CalcRect(Vector2 uv)
        {
            if(!IsFixed)
            {
                return Rectangle(uv);
            }

            // Shrinks the remapped height back to the 1 - FixedHeight span, so the deformed part
            // keeps its original size.
            return Vector2.Scale(uv - CalcPivot, new Vector2(1.0f, 1.0f - FixedHeight));
        }

        protected virtual Vector3 CalculateImpl(Vector2 uv)
        {
            return Rectangle(uv);
        }

        protected Vector2 Rotated(Vector2 v, float radian)
        {
            var r_cos = Mathf.Cos(radian);
            var r_sin = Mathf.Sin(radian);
            // Counterclockwise rotation by radian.
            return new Vector2(r_cos * v.x - r_sin * v.y, r_sin * v.x + r_cos * v.y);
        }

        protected Vector2 Rotated90(Vector2 v)
        {
            return new Vector2(-v.y, v.x);
        }
    }

    public class QuadMeshLoop_Move : QuadMeshLoop
    {
        /// <summary>
        /// Per-corner offsets in the same order as QuadMeshColorLoop.CalcColor. The loop value
        /// blends from deltas0 toward deltas1 and extrapolates for values outside 0..1.
        /// </summary>
        public Vector2[] deltas0 = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
        public Vector2[] deltas1 = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var lerp = LoopCurrent();
            var diff0 = Vector2.LerpUnclamped(deltas0[0], deltas1[0], lerp);
            var diff1 = Vector2.LerpUnclamped(deltas0[1], deltas1[1], lerp);
            var diff2 = Vector2.LerpUnclamped(deltas0[2], deltas1[2], lerp);
            var diff3 = Vector2.LerpUnclamped(deltas0[3], deltas1[3], lerp);
            var diff = Vector2.LerpUnclamped(Vector2.LerpUnclamped(diff0, diff1, uv.x), Vector2.LerpUnclamped(diff2, diff3, uv.x), uv.y);
            if(IsFixed)
            {
                // Scaling by the remapped v keeps the offset at zero along the band edge, so the
                // mesh stays joined there.
                diff *= uv.y;
            }
            return CalcRect(uv) + diff;
        }
    }

    public class QuadMeshLoop_Rotate : QuadMeshLoop
    {
        public float Angle { get; set; } = (float)Math.PI / 6.0f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var v = CalcRect(uv);
            // Rotates about the pivot by up to Angle each way, 30 degrees by default. In fixed
            // mode the angle grows with height, so the bottom stays put.
            var angle = LoopCurrent() * (IsFixed ? Angle * uv.y : Angle);
            return Rotated(v, angle);
        }
    }

    public class QuadMeshLoop_Spiral : QuadMeshLoop
    {
        public float Angle { get; set; } = (float)Math.PI / 6.0f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var v = CalcRect(uv);
            // The rotation grows with distance from the pivot, so outer points twist further.
            var angle = v.magnitude * Angle;
            var r = LoopCurrent() * (IsFixed ? angle * uv.y : angle);
            return Rotated(v, r);
        }
    }

    public class QuadMeshLoop_Scale : QuadMeshLoop
    {
        public Vector2 Scale { get; set; } = new Vector2(0.1f, 0.1f);
        public Vector2 Center { get; set; } = Vector2.zero;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            // Center is an offset from the pivot in uv, and mapping it through CalcRect puts it in
            // the same space as the vertices.
            var center = CalcRect(CalcPivot + Center);
            var scale = (IsFixed ? Scale * uv.y : Scale);
            // With the defaults the scale factor swings between 0.9 and 1.1.
            return Vector2.Scale(CalcRect(uv) - center, Vector2.one + scale * LoopCurrent()) + center;
        }
    }

    public class QuadMeshLoop_WaveScale : QuadMeshLoop
    {
        public Vector2 Scale { get; set; } = new Vector2(0.05f, 0.05f);
        public Vector2 Center { get; set; } = Vector2.zero;
        public float DistanceFactor = 0.05f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var pos = CalcRect(uv);
            var center = CalcRect(Center + Pivot);
            var distance = Vector2.Distance(pos, center);
            // Distance becomes a phase offset for LoopCurrent, so rings at different distances
            // pulse out of step and form a ripple.
            var time = Mathf.PI * 2.0f * distance * DistanceFactor;
            var scale = (IsFixed ? Scale * uv.y : Scale);
            return Vector2.Scale(pos - center, Vector2.one + scale * LoopCurrent(time)) + center;
        }
    }

    public class QuadMeshLoop_WaveV : QuadMeshLoop
    {
        public float Scale { get; set; } = 0.05f;

        public float DistanceFactor = 0.05f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var pos = CalcRect(uv);
            var scale = IsFixed ? Scale * uv.y : Scale;
            // The phase depends on x, so the vertical offset travels across the sprite as a wave.
            var time = Mathf.PI * 2.0f * pos.x * DistanceFactor;
            return new Vector2(pos.x, pos.y + scale * LoopCurrent(time));
        }
    }

    public class QuadMeshLoop_WaveH : QuadMeshLoop
    {
        public float Scale { get; set; } = 0.05f;
        public float DistanceFactor = 0.05f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            var pos = CalcRect(uv);
            var scale = IsFixed ? Scale * uv.y : Scale;
            // The phase also depends on x here, so columns sway sideways at staggered times.
            var time = Mathf.PI * 2.0f * pos.x * DistanceFactor;
            return new Vector2(pos.x + scale * LoopCurrent(time), pos.y);
        }
    }

    public class QuadMeshLoop_Bend : QuadMeshLoop
    {
        public float Angle { get; set; } = (float)Math.PI / 6.0f;

        protected override Vector3 CalculateImpl(Vector2 uv)
        {
            uv -= CalcPivot;
            // The bend angle grows linearly with height above the pivot, which curves the centre
            // line into an arc.
            var angle = LoopCurrent() * Angle * uv.y;
            var cos = Mathf.Cos(angle);
            var sin = Mathf.Sin(angle);
            // The height (1-FixedHeight in fixed mode, otherwise 1) is laid out along the direction
            // (sin, cos), which starts pointing straight up when the angle is 0.
            var pos = (IsFixed ? 1.0f - FixedHeight : 1.0f) * uv.y * new Vector2(sin, cos);
            // The bracketed vector is the derivative of the centre line y*(sin, cos) when the
            // angle is proportional to y, so diff is the unit normal there. At angle 0 it is (-1,
            // 0), and pos - diff*uv.x returns the plain (x, y).
            var diff = Rotated90(new Vector2(sin, cos) + angle * new Vector2(cos, -sin)).normalized;
            return pos - diff * uv.x;
        }
    }
}
