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

        /// <summary>
        /// Always true in this stub, while Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Always WindowsPlayer here, whatever machine runs the code, while Unity reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Raised for every line written through Debug.</summary>
        public static event LogCallback logMessageReceived;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        /// <summary>The stand-in opens no browser: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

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
}
