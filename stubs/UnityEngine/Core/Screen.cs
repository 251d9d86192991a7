// Stand-in for Unity's UnityEngine.Screen: a fixed window of this size (the host may change it).
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        /// <summary>Seconds before the screen dims, or one of SleepTimeout's values.</summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = width, height = height };

    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
