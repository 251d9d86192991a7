/*
 * Holds an editable list of animation loop settings and turns them into runtime loop objects for a
 * quad mesh. Each Loop keeps a type, a flat list of float parameters whose length and meaning
 * depend on that type, a list of pattern pairs, and timing and easing settings. InitType resets
 * the parameter list to a type's defaults. MakeLoop or MakeColorLoop reads that list back by fixed
 * index into a new loop object, and SetBaseProperty copies the shared settings onto it. A Color
 * entry yields only a color loop, every other type except None yields only a shape loop, and
 * MakeLoops and MakeColorLoops keep just the enabled entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/SpriteLoopAnimation")]
    public class QuadMeshLoopData : ScriptableObject
    {
        /// <summary>
        /// Order is kept: MakeLoops and MakeColorLoops yield loops in list order, skipping disabled
        /// entries and entries whose type yields nothing.
        /// </summary>
        public List<Loop> loops = new List<Loop>();

        public enum LoopType
        {
            None,
            Move,
            Rotate,
            Spiral,
            Scale,
            WaveScale,
            WaveV,
            WaveH,
            Bend,
            Color,
        }

        public enum LerpType
        {
            Linear,
            Sin,
            Pow,
        }

        /// <summary>
        /// Serializable so the list of loops is stored inside the asset.
        /// </summary>
        [Serializable]
        public class Loop
        {
            public bool isEnabled = true;
            public bool isFolded;
            public LoopType loopType;
            /// <summary>
            /// Each pair is passed to AddPattern as (x, y) in list order; the default holds two
            /// pairs.
            /// </summary>
            public List<Vector2> patterns = new List<Vector2>() { new Vector2(0, 1), new Vector2(1, 1), };
            public float timeScale = 1f;
            public LerpType lerpType = LerpType.Sin;
            public int lerpLevel = 1;
            public bool isFixed;
            /// <summary>
            /// Stored in hundredths: SetBaseProperty multiplies it by 0.01, so the default 25
            /// becomes 0.25.
            /// </summary>
            public float fixedHeight = 25;
            /// <summary>
            /// Must hold at least as many entries as MakeLoop or MakeColorLoop reads for loopType:
            /// 16 for Move, 32 for Color, and 1 to 5 for the others. A shorter list makes the
            /// indexer throw when the loop is made.
            /// </summary>
            public List<float> values = new List<float>();

            public void InitType(LoopType type)
            {
                // Choosing the type the loop already has returns without touching values, so
                // edited parameters survive; any real change replaces values with that type's
                // defaults.
                if (loopType == type) { return; }

                loopType = type;
                switch (type)
                {
                    case LoopType.None:
                        values.Clear();
                        break;
                    case LoopType.Move:
                        // Sixteen zeros: two sets of four corner offsets stored as x,y pairs, read
                        // back in MakeLoop.
                        values = Enumerable.Repeat(0f, 16).ToList();
                        break;
                    case LoopType.Rotate:
                        InitValues(30f);
                        break;
                    case LoopType.Spiral:
                        InitValues(30f);
                        break;
                    case LoopType.Scale:
                        InitValues(10f, 10f, 0f, 0f);
                        break;
                    case LoopType.WaveScale:
                        InitValues(5f, 5f, 0f, 0f, 0.05f);
                        break;
                    case LoopType.WaveV:
                        InitValues(5f, 0.05f);
                        break;
                    case LoopType.WaveH:
                        InitValues(5f, 0.05f);
                        break;
                    case LoopType.Bend:
                        InitValues(30f);
                        break;
                    case LoopType.Color:
                        // Thirty-two ones: two sets of four RGBA corner colors, so both sets start
                        // as opaque white.
                        values = Enumerable.Repeat(1f, 32).ToList();
                        break;
                }
            }

            /// <summary>
            /// Replaces the list with a copy of the arguments in order; the parameter name shadows
            /// the field, hence this.values.
            /// </summary>
            public void InitValues(params float[] values)
            {
                this.values = values.ToList();
            }

            public QuadMeshLoop MakeLoop()
            {
                QuadMeshLoop loop = null;

                switch (loopType)
                {
                    case LoopType.Move:
                        // Indices 0 to 7 become the four deltas0 vectors and 8 to 15 the four
                        // deltas1 vectors, each scaled by 0.01. For example, values[2] = 50 and
                        // values[3] = -20 give deltas0[1] = (0.5, -0.2).
                        loop = new QuadMeshLoop_Move()
                        {
                            deltas0 = Enumerable.Range(0, 4).Select(i => new Vector2(values[2 * i], values[2 * i + 1]) * 0.01f).ToArray(),
                            deltas1 = Enumerable.Range(4, 4).Select(i => new Vector2(values[2 * i], values[2 * i + 1]) * 0.01f).ToArray(),
                        };
                        break;

                    // Angles are stored in degrees and converted to radians, so the default 30
                    // becomes about 0.524.
                    case LoopType.Rotate:
                        loop = new QuadMeshLoop_Rotate()
                        {
                            Angle = values[0] * Mathf.Deg2Rad,
                        };
                        break;

                    case LoopType.Spiral:
                        loop = new QuadMeshLoop_Spiral()
                        {
                            Angle = values[0] * Mathf.Deg2Rad,
                        };
                        break;

                    // Scale and Center are stored in hundredths, so the default Scale (10, 10)
                    // becomes (0.1, 0.1).
                    case LoopType.Scale:
                        loop = new QuadMeshLoop_Scale()
                        {
                            Scale = new Vector2(values[0], values[1]) * 0.01f,
                            Center = new Vector2(values[2], values[3]) * 0.01f,
                        };
                        break;

                    // Uses the same hundredths layout as Scale, plus a fifth entry,
                    // DistanceFactor, which is passed through unscaled (default 0.05).
                    case LoopType.WaveScale:
                        loop = new QuadMeshLoop_WaveScale()
                        {
                            Scale = new Vector2(values[0], values[1]) * 0.01f,
                            Center = new Vector2(values[2], values[3]) * 0.01f,
                            DistanceFactor = values[4],
                        };
                        break;

                    case LoopType.WaveV:
                        loop = new QuadMeshLoop_WaveV()
                        {
                            Scale = values[0] * 0.01f,
                            DistanceFactor = values[1],
                        };
                        break;

                    case LoopType.WaveH:
                        loop = new QuadMeshLoop_WaveH()
                        {
                            Scale = values[0] * 0.01f,
                            DistanceFactor = values[1],
                        };
                        break;

                    case LoopType.Bend:
                        loop = new QuadMeshLoop_Bend()
                        {
                            Angle = values[0] * Mathf.Deg2Rad,
                        };
                        break;

                    // None and Color produce no shape loop; returning here also skips
                    // SetBaseProperty, which dereferences the loop.
                    default:
                        return null;
                }

                SetBaseProperty(loop);
                return loop;
            }

            public QuadMeshColorLoop MakeColorLoop()
            {
                QuadMeshColorLoop loop = null;

                switch (loopType)
                {
                    case LoopType.Color:
                        // Color i (i = 0..7) reads values[4i] to values[4i+3] as r, g, b, a.
                        // Colors 0 to 3 form cornerColors0 and 4 to 7 form cornerColors1, so
                        // values[16] starts the second set.
                        loop = new QuadMeshColorLoop_Lerp()
                        {
                            cornerColors0 = Enumerable.Range(0, 4).Select(i => new Color(values[4 * i], values[4 * i + 1], values[4 * i + 2], values[4 * i + 3])).ToArray(),
                            cornerColors1 = Enumerable.Range(4, 4).Select(i => new Color(values[4 * i], values[4 * i + 1], values[4 * i + 2], values[4 * i + 3])).ToArray(),
                        };
                        break;

                    default:
                        return null;
                }

                SetBaseProperty(loop);
                return loop;
            }

            /// <summary>
            /// Shared by both factories. Existing patterns are cleared before this entry's pairs
            /// are added, so a loop never carries leftover patterns.
            /// </summary>
            public void SetBaseProperty(BaseQuadMeshLoop loop)
            {
                loop.TimeScale = timeScale;
                loop.LerpFunction = GetLerpFunction();
                loop.ClearPattern();
                foreach (var pt in patterns)
                {
                    loop.AddPattern(pt.x, pt.y);
                }
                loop.IsFixed = isFixed;
                loop.FixedHeight = fixedHeight * 0.01f;
            }

            private Func<float, float> GetLerpFunction()
            {
                // lerpLevel is copied into a local so the returned function keeps the level in
                // effect when the loop was made, even if the field is edited later.
                var level = lerpLevel;
                switch (lerpType)
                {
                    case LerpType.Linear:
                        return t => BaseQuadMeshLoop.Lerp(t, level);
                    case LerpType.Sin:
                        return t => BaseQuadMeshLoop.SinLerp(t, level);
                    case LerpType.Pow:
                        return t => BaseQuadMeshLoop.PowLerp(t, level);
                    // Not reached for the three defined LerpType values; falls back to identity
                    // easing.
                    default:
                        return t => t;
                }
            }
        }

        /// <summary>
        /// Deferred query: each enumeration calls MakeLoop again and builds new loop objects.
        /// </summary>
        public IEnumerable<QuadMeshLoop> MakeLoops()
        {
            return loops
                .Where(l => l.isEnabled)
                .Select(l => l.MakeLoop())
                .Where(l => l != null);
        }

        public IEnumerable<QuadMeshColorLoop> MakeColorLoops()
        {
            return loops
                .Where(l => l.isEnabled)
                .Select(l => l.MakeColorLoop())
                .Where(l => l != null);
        }
    }
}
