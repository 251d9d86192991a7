// Stand-in for Unity's UnityEngine.Resources: an asset is read from a file under Application.dataPath/Resources
// (the path without extension, as in Unity); one the project does not ship comes back as a blank placeholder of
// the asked type.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        static string Root => Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string key = path + "|" + systemTypeInstance.FullName;
            lock (s_cache)
                if (s_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            Object asset = null;
            string file = FindFile(path);
            if (file != null) asset = AssetLoader.FromBytes(file, File.ReadAllBytes(file), systemTypeInstance);
            else if (systemTypeInstance != typeof(Object)) asset = AssetLoader.Placeholder(Path.GetFileName(path), systemTypeInstance);
            if (asset != null)
                lock (s_cache) s_cache[key] = asset;
            return asset;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            if (File.Exists(full)) return full;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            lock (s_cache)
            {
                var keys = new List<string>();
                foreach (var pair in s_cache)
                    if (ReferenceEquals(pair.Value, assetToUnload)) keys.Add(pair.Key);
                foreach (var k in keys) s_cache.Remove(k);
            }
        }

        /// <summary>Forgets the cached assets; objects still referenced stay alive (the garbage collector frees the rest).</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (s_cache) s_cache.Clear();
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

    }
}
