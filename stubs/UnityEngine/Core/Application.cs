// Stand-in for Unity's UnityEngine.Application: the player's paths are folders under this machine's
// local application data (UNITY_STANDIN_DATA overrides the base folder).
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        static string s_base;

        static string Base
        {
            get
            {
                if (s_base != null) return s_base;
                string root = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Gemini");
                s_base = root;
                return s_base;
            }
        }

        static string Dir(string name)
        {
            string d = Path.Combine(Base, name);
            Directory.CreateDirectory(d);
            return d;
        }

        public static string persistentDataPath => Dir("persistent");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Dir("data");
        public static string streamingAssetsPath => Dir("StreamingAssets");

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.Japanese;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version { get; set; } = "1.0.0";
        public static string identifier => "com.gemini.client";
        public static string productName => "Gemini";
        public static string companyName => "Gemini";
        public static string unityVersion => "2020.3.0f1";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Raised for every line written through Debug.</summary>
        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action<bool> focusChanged;

        public static event Action quitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        /// <summary>The stand-in opens no browser: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Set when the game asked to quit; the host stops its frame loop.</summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            quitting?.Invoke();
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Unknown = 43,
    }
}
