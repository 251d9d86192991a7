// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Keeps its settings and whether it plays; it emits no particles. A played system is alive
    /// until its duration has passed at its simulation speed (for ever when it loops) or it is stopped.</summary>
    public class ParticleSystem : Component
    {
        private float m_SimulationSpeed = 1f;
        /// <summary>
        /// Nothing here sets the duration, so every non-looping system runs five simulated seconds;
        /// Unity lets each system set its own duration.
        /// </summary>
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        private int m_MaxParticles = 1000;
        private MinMaxCurve m_StartLifetime = 5f;
        private bool m_Playing;
        private bool m_Paused;
        private float m_Simulated;
        private float m_LastTime;
        private bool m_TextureSheetAnimation;
        private ParticleSystemAnimationMode m_TextureSheetMode = ParticleSystemAnimationMode.Grid;
        private int m_TextureSheetTilesX = 1;
        private int m_TextureSheetTilesY = 1;
        private bool m_Collision;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public TextureSheetAnimationModule textureSheetAnimation
        {
            get { return new TextureSheetAnimationModule(this); }
        }

        public CollisionModule collision
        {
            get { return new CollisionModule(this); }
        }

        private void Advance()
        {
            float now = Time.time;
            if (m_Playing && !m_Paused) m_Simulated += (now - m_LastTime) * m_SimulationSpeed;
            m_LastTime = now;
        }

        public void Play()
        {
            Advance();
            if (!m_Playing) m_Simulated = 0f;
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        /// <summary>Stops this system (children are not tracked here); how the particles go is not drawn.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            Stop();
        }

        public void Pause()
        {
            Advance();
            if (m_Playing) m_Paused = true;
        }

        /// <summary>
        /// Here a system stops being alive at Stop or when its duration runs out. In Unity it stays
        /// alive while any emitted particle lives, so it outlasts the duration or a StopEmitting
        /// stop by up to the particles' lifetime.
        /// </summary>
        public bool IsAlive()
        {
            Advance();
            if (!m_Playing) return false;
            if (!m_Loop && m_Simulated >= m_Duration) m_Playing = false;
            return m_Playing;
        }

        /// <summary>No particle is ever emitted: none is alive to copy out.</summary>
        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        /// <summary>
        /// The particles are dropped, and GetParticles still gives none. In Unity they become the
        /// system's live particles.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
        }

        /// <summary>A view of the system's main settings: setting a member sets it on the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float simulationSpeed
            {
                get { return m_System.m_SimulationSpeed; }
                set { m_System.Advance(); m_System.m_SimulationSpeed = value; }
            }

            public bool loop
            {
                get { return m_System.m_Loop; }
                set { m_System.m_Loop = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_System.m_StartColor; }
                set { m_System.m_StartColor = value; }
            }

            public int maxParticles
            {
                get { return m_System.m_MaxParticles; }
                set { m_System.m_MaxParticles = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_System.m_StartLifetime; }
                set { m_System.m_StartLifetime = value; }
            }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem m_System;

            internal TextureSheetAnimationModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_TextureSheetAnimation; }
                set { m_System.m_TextureSheetAnimation = value; }
            }

            public ParticleSystemAnimationMode mode
            {
                get { return m_System.m_TextureSheetMode; }
                set { m_System.m_TextureSheetMode = value; }
            }

            public int numTilesX
            {
                get { return m_System.m_TextureSheetTilesX; }
                set { m_System.m_TextureSheetTilesX = value; }
            }

            public int numTilesY
            {
                get { return m_System.m_TextureSheetTilesY; }
                set { m_System.m_TextureSheetTilesY = value; }
            }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem m_System;

            internal CollisionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return m_System.m_Collision; }
                set { m_System.m_Collision = value; }
            }

            /// <summary>
            /// These two values stay in this copy of the module only. A fresh collision getter
            /// reads the defaults again, whereas Unity stores them on the system.
            /// </summary>
            public float minKillSpeed { get; set; }

            public MinMaxCurve lifetimeLoss { get; set; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = color;
                colorMax = color;
                gradient = null;
                gradientMin = null;
                gradientMax = null;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve { mode = ParticleSystemCurveMode.Constant, constant = constant };
            }
        }
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemAnimationMode
    {
        Grid,
        Sprites
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }
}
