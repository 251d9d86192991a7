/*
 * Wraps the color of several renderer kinds behind one `IColorProperty`, so a color fade can be
 * built as an `Action<float>` that a player calls with a progress value. It also resolves an
 * effect's `TargetType` into yes/no flags and into a concrete list of participants, and resolves a
 * `LocationType` into a world position. `MakeColorLerp` picks a wrapper through
 * `MakeColorProperty`, then `MakeLerp` reads the current color once and returns a closure that
 * writes `Color.Lerp(from, to, s)` on each call.
 */
using Spine.Unity;
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using static Gemini.ActionEffectData;

namespace Gemini
{
    public static class ActionEffectDataPlayerUtility
    {
        #region Lerp
        public interface IColorProperty
        {
            Color Color { get; set; }
        }
        /// <summary>
        /// The start color is read here, when the lerp is built, not when it first runs. Any color
        /// change made between building and running the action is overwritten by the first call.
        /// </summary>
        public static Action<float> MakeLerp(this IColorProperty p, Color to)
        {
            return p.MakeLerp(p.Color, to);
        }
        public static Action<float> MakeLerp(this IColorProperty p, Color from, Color to)
        {
            // `Color.Lerp` clamps `s` to 0..1. For example, from (0,0,0,1) to (1,1,1,1) with s =
            // 0.5 sets (0.5,0.5,0.5,1), and s = 2 acts like 1.
            return s => p.Color = Color.Lerp(from, to, s);
        }
        public class SkeletonAnimationColorProperty : IColorProperty
        {
            SkeletonAnimation skeletonAnimation;
            public SkeletonAnimationColorProperty(SkeletonAnimation skeletonAnimation)
            {
                this.skeletonAnimation = skeletonAnimation;
            }

            public Color Color {
                get {
                    // Unity's `==` also treats a destroyed component as null. A missing target
                    // reads as transparent black, so a lerp built on it starts from (0,0,0,0), and
                    // the setter then does nothing.
                    if (skeletonAnimation == null) return new Color(0, 0, 0, 0);
                    return skeletonAnimation.skeleton.GetColor();
                }
                set {
                    if (skeletonAnimation != null) skeletonAnimation.skeleton.SetColor(value);
                }
            }
        }
        public class SpriteRendererColorProperty : IColorProperty
        {
            SpriteRenderer spriteRenderer;
            public SpriteRendererColorProperty(SpriteRenderer spriteRenderer)
            {
                this.spriteRenderer = spriteRenderer;
            }

            public Color Color {
                get {
                    if (spriteRenderer == null) return new Color(0, 0, 0, 0);
                    return spriteRenderer.color;
                }
                set {
                    if (spriteRenderer != null) spriteRenderer.color = value;
                }
            }
        }
        public class MeshRendererColorProperty : IColorProperty
        {
            MeshRenderer meshRenderer;
            public MeshRendererColorProperty(MeshRenderer meshRenderer)
            {
                this.meshRenderer = meshRenderer;
            }

            public Color Color {
                get {
                    if (meshRenderer == null) return new Color(0, 0, 0, 0);
                    // Reads and writes `sharedMaterial`, so a change applies to the material asset
                    // itself. Every renderer that uses that material changes along with this one.
                    return meshRenderer.sharedMaterial.color;
                }
                set {
                    if (meshRenderer != null) meshRenderer.sharedMaterial.color = value;
                }
            }
        }
        public class ParticleSystemColorProperty : IColorProperty
        {
            ParticleSystem particleSystem;
            public ParticleSystemColorProperty(ParticleSystem particleSystem)
            {
                this.particleSystem = particleSystem;
            }

            public Color Color {
                get {
                    if (particleSystem == null) return new Color(0, 0, 0, 0);
                    // Reads only the single-color value of `startColor`, whatever its current mode
                    // is.
                    return particleSystem.main.startColor.color;
                }
                set {
                    if(particleSystem == null) return;

                    // `MainModule` and `MinMaxGradient` are structs. The gradient is edited as a
                    // copy and must be assigned back to `main.startColor`, or the change is lost.
                    // Forcing the mode to `Color` makes the single color apply even if a gradient
                    // or random mode was set before.
                    ParticleSystem.MainModule main = particleSystem.main;
                    ParticleSystem.MinMaxGradient startColor = main.startColor;
                    startColor.color = value;
                    startColor.mode = ParticleSystemGradientMode.Color;
                    main.startColor = startColor;

                    // `startColor` only affects newly emitted particles, so live particles are
                    // recolored by hand. The buffer is sized to `maxParticles` and allocated on
                    // every set. `GetParticles` returns how many were filled, and only that many
                    // are written back.
                    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
                    int particlesCount = particleSystem.GetParticles(particles);

                    for(int i = 0; i < particlesCount; i++)
                        particles[i].startColor = value;

                    particleSystem.SetParticles(particles, particlesCount);
                }
            }
        }
        /// <summary>
        /// Passes reads and writes straight to the given delegates, with no null handling, for
        /// colors that no built-in wrapper covers.
        /// </summary>
        public class FuncColorProperty : IColorProperty
        {
            Func<Color> getter;
            Action<Color> setter;
            public FuncColorProperty(Func<Color> getter, Action<Color> setter)
            {
                this.getter = getter;
                this.setter = setter;
            }

            public Color Color {
                get {
                    return getter();
                }
                set {
                    setter(value);
                }
            }
        }
        
        public static IColorProperty MakeColorProperty(SkeletonAnimation p)
        {
            return new SkeletonAnimationColorProperty(p);
        }
        public static IColorProperty MakeColorProperty(SpriteRenderer p)
        {
            return new SpriteRendererColorProperty(p);
        }
        public static IColorProperty MakeColorProperty(MeshRenderer p)
        {
            return new MeshRendererColorProperty(p);
        }
        public static IColorProperty MakeColorProperty(ParticleSystem p)
        {
            return new ParticleSystemColorProperty(p);
        }
        public static IColorProperty MakeColorProperty(Func<Color> getter, Action<Color> setter)
        {
            return new FuncColorProperty(getter, setter);
        }

        /// <summary>
        /// Like the other `MakeColorLerp` overloads, this fades from the component's color at the
        /// time of this call to `to`.
        /// </summary>
        public static Action<float> MakeColorLerp(this SkeletonAnimation p, Color to)
        {
            return MakeColorProperty(p).MakeLerp(to);
        }
        public static Action<float> MakeColorLerp(this SpriteRenderer p, Color to)
        {
            return MakeColorProperty(p).MakeLerp(to);
        }
        public static Action<float> MakeColorLerp(this MeshRenderer p, Color to)
        {
            return MakeColorProperty(p).MakeLerp(to);
        }
        public static Action<float> MakeColorLerp(this ParticleSystem p, Color to)
        {
            return MakeColorProperty(p).MakeLerp(to);
        }
        public static Action<float> MakeColorLerp(Func<Color> getter, Action<Color> setter, Color to)
        {
            return MakeColorProperty(getter, setter).MakeLerp(to);
        }

        #endregion

        /// <summary>
        /// True for `Background` and for the four `All` variants. The three `IsTargeted` checks
        /// answer independently of `GetTargetList`, which builds the actual participant list.
        /// </summary>
        public static bool IsTargetedBackground(this TargetType targetType)
        {
            return targetType == TargetType.Background || targetType == TargetType.All || targetType == TargetType.AllWithoutUser || targetType == TargetType.AllWithoutTarget || targetType == TargetType.AllWithoutUserAndTarget;
        }
        /// <summary>
        /// True only for `GroupWithoutTarget`, `Group`, `AllWithoutTarget` and `All`.
        /// </summary>
        public static bool IsTargetedUser(this TargetType targetType)
        {
            return targetType == TargetType.GroupWithoutTarget || targetType == TargetType.Group || targetType == TargetType.AllWithoutTarget || targetType == TargetType.All;
        }
        public static bool IsTargetedTarget(this TargetType targetType)
        {
            return targetType == TargetType.Target || targetType == TargetType.EnemyGroup || targetType == TargetType.AllWithoutUser || targetType == TargetType.All;
        }
        /// <summary>
        /// Because `T` is only constrained to `class`, the `!=` tests here compare references and
        /// ignore any overloaded operator. Types that have no case, such as `Background`, return an
        /// empty list. `Target` adds `target` even if it is null. Under `All`, an object present in
        /// both `allies` and `enemies` appears twice.
        /// </summary>
        public static List<T> GetTargetList<T>(TargetType targetType, T user, T target, IEnumerable<T> allies, IEnumerable<T> enemies) where T : class
        {
            List<T> dest = new List<T>();
            switch(targetType)
            {
                case TargetType.Target:
                    dest.Add(target);
                    break;
                case TargetType.Group:
                    dest.AddRange(allies);
                    break;
                case TargetType.GroupWithoutUser:
                    dest.AddRange(allies.Where(t => t != user));
                    break;
                case TargetType.GroupWithoutTarget:
                    dest.AddRange(allies.Where(t => t != target));
                    break;
                case TargetType.EnemyGroup:
                    dest.AddRange(enemies);
                    break;
                case TargetType.EnemyGroupWithoutTarget:
                    dest.AddRange(enemies.Where(t => t != target));
                    break;
                case TargetType.All:
                    dest.AddRange(allies);
                    dest.AddRange(enemies);
                    break;
                case TargetType.AllWithoutUser:
                    dest.AddRange(allies.Where(t => t != user));
                    dest.AddRange(enemies);
                    break;
                case TargetType.AllWithoutTarget:
                    dest.AddRange(allies.Where(t => t != target));
                    dest.AddRange(enemies.Where(t => t != target));
                    break;
                case TargetType.AllWithoutUserAndTarget:
                    // The user is removed only from `allies`, while the target is removed from
                    // both sequences.
                    dest.AddRange(allies.Where(t => t != target && t != user));
                    dest.AddRange(enemies.Where(t => t != target));
                    break;
            }
            return dest;
        }

        /// <summary>
        /// The result is the chosen anchor plus `offset`. For example, with `UserCenter`, user
        /// (1,0,0), `userCenterOffset` (0,1,0) and offset (0,0.5,0), the result is (1,1.5,0).
        /// `UserLocal` returns `offset` alone.
        /// </summary>
        public static Vector3 GetLocation(LocationType locType, Vector3 origin, Vector3 user, Vector3 userCenterOffset, Vector3 target, Vector3 targetCenterOffset, Vector3 groupCenter, Vector3 enemyGroupCenter, Vector3 center, Vector3 offset)
        {
            switch(locType)
            {
                case LocationType.Origin:
                    return origin + offset;
                case LocationType.UserLocal:
                    return offset;
                case LocationType.User:
                    return user + offset;
                case LocationType.UserCenter:
                    return user + userCenterOffset + offset;
                case LocationType.Target:
                    return target + offset;
                case LocationType.TargetCenter:
                    return target + targetCenterOffset + offset;
                case LocationType.GroupCenter:
                    return groupCenter + offset;
                case LocationType.EnemyGroupCenter:
                    return enemyGroupCenter + offset;
                case LocationType.Center:
                    return center + offset;
            }
            // Any unhandled `LocationType` falls through to here, and `Vector2.zero` converts
            // implicitly to (0,0,0).
            return Vector2.zero;
        }
    }
}
