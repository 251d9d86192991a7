/*
 * Particle helpers. PlayOnce clones a prefab effect, sets the speed of its particle systems,
 * Animators and Animations, plays it, and destroys the clone from a per-frame callback once no
 * particles are alive. Without a TimeNode the speed is set once; with one it follows the node's
 * TotalScale every frame. SetSimulationSpeed keeps child-to-parent speed ratios, and the color
 * helpers rewrite or multiply start colors.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using UniRx.Triggers;

using GeServerAgent.Model.Service;

namespace Gemini
{
    public static class ParticleSystemExtensions
    {
        public static ParticleSystem PlayOnce(this ParticleSystem ps, Vector3 position, float timeScale = 1, TimeNode timer = null, Action<ParticleSystem> onEnd = null)
            => PlayOnce(ps, position, null, timeScale, timer, onEnd);
        public static ParticleSystem PlayOnce(this ParticleSystem ps, Vector3 localPosition, Transform parent, float speed = 1, TimeNode timer = null, Action<ParticleSystem> onEnd = null)
        {
            // With particles off in options, onEnd still runs, with null, so anything waiting on
            // it carries on; callers must handle the null return.
            if (false == OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                onEnd?.Invoke(null);
                return null;
            }

            // Without a parent the position is world space; with a parent the clone keeps the
            // prefab's local transform and the position is applied as a local offset below.
            var go = null != parent ?
                UnityEngine.Object.Instantiate(ps.gameObject, parent)
                : UnityEngine.Object.Instantiate(ps.gameObject, localPosition, ps.gameObject.transform.rotation);
            if (null == go)
            {
                return null;
            }

            var pcl = go.GetComponent<ParticleSystem>();

            if (null != parent)
            {
                go.transform.localPosition = localPosition;
            }

            // GetComponentsInChildren includes the root system itself, so every per-system loop
            // also covers pcl.
            var psChildren = pcl.GetComponentsInChildren<ParticleSystem>();
            // Each system's starting speed, read before any speed change, so the prefab's ratios can be restored.
            var psBaseSpeeds = psChildren.Select(c => null != c ? c.main.simulationSpeed : 0f).ToArray();
            var animatorChildren = pcl.GetComponentsInChildren<Animator>();
            var animationChildren = pcl.GetComponentsInChildren<Animation>();
            // Prefab speed times the multiplier: prefab 2 with speed 0.5 gives 1, and
            // SetSimulationSpeed then halves each child too.
            var pclSpeed = ps.main.simulationSpeed * speed;

            if (null == timer)
            {
                SetSimulationSpeed(pcl, psChildren, pclSpeed);
                foreach (var p in animatorChildren.Where(a => null != a))
                { 
                    p.speed = speed; 
                }
                foreach (var o in animationChildren.Where(a => null != a))
                {
                    foreach (AnimationState s in o)
                    {
                        s.speed = speed;
                    }
                }
            }
            
            pcl.Play();

            // Runs every frame for the clone's lifetime; with a timer, speeds follow the TimeNode,
            // so a TotalScale of 0 freezes the effect.
            go.UpdateAsObservable().Subscribe(_ =>
            {
                if (null != timer)
                {
                    for (var i = 0; i < psChildren.Length; ++i)
                    {
                        if (null != psChildren[i])
                        {
                            var cm = psChildren[i].main;
                            // Recomputed from the stored base rather than multiplied in place, so
                            // scale changes never accumulate: base 2, speed 0.5, TotalScale 3
                            // always gives 3.
                            cm.simulationSpeed = psBaseSpeeds[i] * speed * timer.TotalScale;
                        }
                    }
                    var scaledSpeed = speed * timer.TotalScale;
                    foreach (var p in animatorChildren.Where(f => null != f))
                    { 
                        p.speed = scaledSpeed; 
                    }
                    foreach (var o in animationChildren.Where(g => null != g))
                    {
                        foreach (AnimationState s in o)
                        {
                            s.speed = scaledSpeed;
                        }
                    }
                }

                // onEnd receives the instance before it is destroyed.
                if (false == pcl.IsAlive())
                {
                    onEnd?.Invoke(pcl);
                    UnityEngine.Object.Destroy(go);
                }
            });

            return pcl;
        }

        public static void SetSimulationSpeed(this ParticleSystem ps, float speed)
        {
            if (null == ps)
            {
                return;
            }

            SetSimulationSpeed(ps, ps.GetComponentsInChildren<ParticleSystem>(true), speed);
        }

        /// <summary>
        /// Sets the parent to speed and scales every child by the same factor, so a parent at 2 set
        /// to 1 turns a child at 4 into 2.
        /// </summary>
        private static void SetSimulationSpeed(ParticleSystem parent, IEnumerable<ParticleSystem> children, float speed)
        {
            if (null == parent) 
            { 
                return; 
            }

            var main = parent.main;

            // Equal speed means nothing to do; a parent at 0 or below gives no usable ratio, so
            // that case sets every child to speed directly.
            if (main.simulationSpeed == speed)
            {
                return;
            }
            else if (0 < main.simulationSpeed)
            {
                var multiple = speed / main.simulationSpeed;
                foreach (var c in children.Where(c => null != c))
                {
                    var cm = c.main;
                    cm.simulationSpeed *= multiple;
                }
                // Assigned after the loop, so the parent ends at exactly speed even when children
                // also holds it.
                main.simulationSpeed = speed;
            }
            else
            {
                foreach (var c in children.Where(c => null != c))
                {
                    var cm = c.main;
                    cm.simulationSpeed = speed;
                }
                main.simulationSpeed = speed;
            }
        }

        /// <summary>
        /// Switches start color to a single constant, which affects only particles emitted
        /// afterwards.
        /// </summary>
        public static void SetStartColor(this ParticleSystem ps, Color color)
        {
            var main = ps.main;
            var startColor = main.startColor;
            startColor.color = color;
            startColor.mode = ParticleSystemGradientMode.Color;
            main.startColor = startColor;
        }

        public static void SetGradientMode(this ParticleSystem ps, ParticleSystemGradientMode mode)
        {
            var main = ps.main;
            var startColor = main.startColor;
            startColor.mode = mode;
            main.startColor = startColor;
        }

        public static void SetColor(this ParticleSystem ps, Color color)
        {
            ps.SetStartColor(color);

            // Sized to maxParticles so GetParticles can return every live particle; only the first
            // alive entries are written back.
            var particles = new ParticleSystem.Particle[ps.main.maxParticles];
            int alive = ps.GetParticles(particles);

            for (int i = 0; i < alive; i++)
            {
                particles[i].startColor = color;
            }

            ps.SetParticles(particles, alive);
        }

        /// <summary>
        /// ColorKeys 들도 다 곱해버립니다
        /// </summary>
        public static void Multiple(this ParticleSystem ps, Color color)
        {
            // Multiplies component-wise, alpha included, across the constant, min/max and gradient
            // forms; the changed value must be assigned back to main to take effect.
            var main = ps.main;
            var start = main.startColor;
            start.color *= color;
            start.colorMin *= color;
            start.colorMax *= color;

            var gradient = start.gradient;
            if (null != gradient)
            {
                gradient.Multiple(color);
            }

            var gradientMin = start.gradientMin;
            if (null != gradientMin)
            {
                gradientMin.Multiple(color);
            }

            var gradientMax = start.gradientMax;
            if (null != gradientMax)
            {
                gradientMax.Multiple(color);
            }

            main.startColor = start;
        }

        /// <summary>
        /// The key arrays are edited copies, stored back with SetKeys; gradients keep alpha in
        /// separate keys, so color.a is applied there.
        /// </summary>
        public static void Multiple(this Gradient g, Color color)
        {
            var colorKeys = g.colorKeys;
            for (var i = 0; i < colorKeys.Length; ++i)
            {
                colorKeys[i].color *= color;
            }
            var alphaKeys = g.alphaKeys;
            for (var i = 0; i < alphaKeys.Length; ++i)
            {
                alphaKeys[i].alpha *= color.a;
            }
            g.SetKeys(colorKeys, alphaKeys);
        }
    }
}
