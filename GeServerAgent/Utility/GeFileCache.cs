using System;
using System.IO;
using System.Text;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Files the library keeps between runs (downloaded master data), under the root the game
    /// gives (FileInjector). LoadMasterCsvFromUnityResource reads master data shipped with the
    /// game instead of downloading it.
    /// </summary>
    public static class GeFileCache
    {
        static string _pathRoot;

        public static Func<bool> IsFileCacheAvailable { get; set; } = () => false;

        public static Func<string, string> LoadMasterCsvFromUnityResource { get; set; }

        public static void SetPathRoot(string pathRoot)
        {
            _pathRoot = pathRoot;
        }

        static string GetPath(string relativePath)
        {
            return Path.Combine(_pathRoot, "GeServerAgent", relativePath);
        }

        static bool CanUse => _pathRoot != null && IsFileCacheAvailable();

        /// <summary>Returns the cached text, or null when the file is not cached.</summary>
        public static string LoadText(string relativePath)
        {
            if (!CanUse)
            {
                return null;
            }
            var path = GetPath(relativePath);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
        }

        public static void SaveText(string relativePath, string text)
        {
            if (!CanUse)
            {
                return;
            }
            var path = GetPath(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, Encoding.UTF8);
        }
    }
}
