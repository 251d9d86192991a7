// Stand-in for Unity's UnityEngine.Time: advanced by EngineLoop.RunFrame.
namespace UnityEngine
{
    public static partial class Time
    {
        static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
        static float s_levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - s_levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unity caps deltaTime at Time.maximumDeltaTime. This stub scales the whole step,
            // however long it is.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void MarkLevelLoad() => s_levelLoadTime = time;
    }
}
