using System;
using System.IO;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Config
{
    /// <summary>
    /// Which client this is and which server environment it talks to. The server's address is a
    /// setting of this machine: the environment variable GEMINI_SERVER_URL, or else the line
    /// "server_url=..." in a file GeServerAgent.settings in the working or the program's folder.
    /// </summary>
    public class EnvironmentConfig
    {
        public enum Environment
        {
            DEVELOPMENT,
            Production,
        }

        public const string ServerUrlVariable = "GEMINI_SERVER_URL";

        public const string SettingsFileName = "GeServerAgent.settings";

        public static EnvironmentConfig Instance { get; } = new EnvironmentConfig();

        public static ClientType CurrentClientType { get; private set; }

        public static int CurrentVersionCode { get; private set; }

        /// <summary>Whether the adult edition's texts and images are shown.</summary>
        public static bool IsR18 { get; set; }

        /// <summary>Scenarios are fetched as JSON from the server only in development.</summary>
        public static bool UseScenarioJson => Instance.CurrentEnvironment == Environment.DEVELOPMENT;

        public static void SetCurrentClientType(ClientType clientType)
        {
            CurrentClientType = clientType;
        }

        public static void SetCurrentVersionCode(int versionCode)
        {
            CurrentVersionCode = versionCode;
        }

        public Environment CurrentEnvironment { get; private set; } = Environment.Production;

        public void SelectEnvironment(Environment environment)
        {
            CurrentEnvironment = environment;
        }

        /// <summary>The server's address from the setting, without a trailing slash.</summary>
        public string ServerUrl
        {
            get
            {
                var url = System.Environment.GetEnvironmentVariable(ServerUrlVariable);
                if (string.IsNullOrEmpty(url))
                {
                    url = ReadSettingsFile();
                }
                if (string.IsNullOrEmpty(url))
                {
                    throw new InvalidOperationException("The server address is not set: set " + ServerUrlVariable + " or server_url in " + SettingsFileName);
                }
                return url.Trim().TrimEnd('/');
            }
        }

        static string ReadSettingsFile()
        {
            foreach (var folder in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                var path = Path.Combine(folder, SettingsFileName);
                if (!File.Exists(path))
                {
                    continue;
                }
                foreach (var line in File.ReadAllLines(path))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0 && line.Substring(0, separator).Trim() == "server_url")
                    {
                        return line.Substring(separator + 1);
                    }
                }
            }
            return null;
        }
    }
}
