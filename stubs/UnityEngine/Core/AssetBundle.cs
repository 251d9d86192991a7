// Stand-in for Unity's UnityEngine.AssetBundle, AssetBundleManifest, Hash128 and Caching. Unity's own bundle
// format is not read: a bundle here is a ZIP archive whose entries are its assets (images, text, sounds, JSON
// for ScriptableObjects; an entry "AssetBundleManifest" holds the manifest as JSON). Bytes in any other form
// make a bundle with no assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle() { }

        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0u);

        /// <summary>
        /// The crc argument is never checked in this stub. Unity refuses to load a bundle whose
        /// data does not match a nonzero crc.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null) return null;
            var bundle = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(binary, false), ZipArchiveMode.Read))
                    foreach (var entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (var s = entry.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.m_Entries[entry.FullName.Replace('\\', '/').ToLowerInvariant()] = m.ToArray();
                        }
                    }
            }
            catch (InvalidDataException)
            {
                // Not an archive: a bundle without assets.
            }
            // The same bytes can be loaded any number of times here. Unity refuses a second load
            // of a bundle that is still loaded.
            lock (s_loaded) s_loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => LoadFromMemoryAsync(binary, 0u);

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary, crc) };
            // The request is finished before it is returned, so the bundle is ready at once. In
            // Unity such a request completes over later frames.
            request.Complete();
            return request;
        }

        public string[] GetAllAssetNames() => new List<string>(m_Entries.Keys).ToArray();

        public bool Contains(string name) => FindEntry(name) != null;

        /// <summary>Unity's lookup: the full asset path, or the file name with or without extension, any case.</summary>
        string FindEntry(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (m_Entries.ContainsKey(name)) return name.ToLowerInvariant();
            foreach (var key in m_Entries.Keys)
            {
                string file = Path.GetFileName(key);
                if (string.Equals(file, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    return key;
            }
            return null;
        }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed) return null;
            string key = FindEntry(name);
            if (key == null) return null;
            string cacheKey = key + "|" + type.FullName;
            if (m_Loaded.TryGetValue(cacheKey, out var loaded) && loaded != null) return loaded;
            var asset = AssetLoader.FromBytes(key, m_Entries[key], type);
            if (asset != null) m_Loaded[cacheKey] = asset;
            return asset;
        }

        /// <summary>Releases the bundle; with unloadAllObjects, the assets taken from it are destroyed too.</summary>
        public void Unload(bool unloadAllObjects)
        {
            if (unloadAllObjects)
                foreach (var o in m_Loaded.Values) DestroyImmediate(o);
            m_Loaded.Clear();
            m_Entries.Clear();
            lock (s_loaded) s_loaded.Remove(this);
            m_Destroyed = true;
        }
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>The bundles' hashes and dependencies, read from JSON:
    /// {"bundles":[{"name":"a","hash":"0123...","dependencies":["b"]}]}.</summary>
    public partial class AssetBundleManifest : Object
    {
        [Serializable]
        internal class Entry
        {
            public string name;
            public string hash;
            public string[] dependencies;
        }

        [Serializable]
        internal class Data
        {
            public Entry[] bundles;
        }

        Data m_Data = new Data { bundles = Array.Empty<Entry>() };

        AssetBundleManifest() { }

        internal static AssetBundleManifest FromJson(string json)
        {
            var m = new AssetBundleManifest { name = "AssetBundleManifest" };
            var data = JsonUtility.FromJson<Data>(json);
            if (data?.bundles != null) m.m_Data = data;
            return m;
        }

        Entry Find(string assetBundleName)
        {
            foreach (var e in m_Data.bundles)
                if (e.name == assetBundleName) return e;
            return null;
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            var e = Find(assetBundleName);
            return e != null ? Hash128.Parse(e.hash) : default;
        }

        /// <summary>
        /// The manifest's own array is returned, not a copy, so a caller that changes it changes
        /// later answers.
        /// </summary>
        public string[] GetDirectDependencies(string assetBundleName) => Find(assetBundleName)?.dependencies ?? Array.Empty<string>();

        /// <summary>Every bundle the given one needs, directly or through others.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var stack = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (stack.Count > 0)
            {
                string d = stack.Pop();
                if (d == assetBundleName || result.Contains(d)) continue;
                result.Add(d);
                foreach (var dd in GetDirectDependencies(d)) stack.Push(dd);
            }
            return result.ToArray();
        }
    }

    /// <summary>Turns asset bytes into the object the caller asked for, from the requested type and the file extension;
    /// for a type that has no bytes to read, a blank placeholder.</summary>
    static class AssetLoader
    {
        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg" };
        static readonly string[] SoundExt = { ".mp3", ".wav", ".ogg" };

        static bool Has(string[] exts, string ext) => Array.IndexOf(exts, ext) >= 0;

        public static Object FromBytes(string path, byte[] bytes, Type type)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(path);
            // With no particular type asked for, the type is chosen from the entry's name and
            // extension. Unity returns the asset as the type it was stored with.
            if (type == typeof(Object))
            {
                if (name.Equals("AssetBundleManifest", StringComparison.OrdinalIgnoreCase)) type = typeof(AssetBundleManifest);
                else if (Has(ImageExt, ext)) type = typeof(Texture2D);
                else if (Has(SoundExt, ext)) type = typeof(AudioClip);
                else type = typeof(TextAsset);
            }
            if (type == typeof(AssetBundleManifest)) return AssetBundleManifest.FromJson(Encoding.UTF8.GetString(bytes));
            if (type == typeof(TextAsset)) return new TextAsset(bytes) { name = name };
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var tex = new Texture2D(1, 1) { name = name };
                tex.LoadImage(bytes);
                return tex;
            }
            if (type == typeof(Sprite))
            {
                var tex = new Texture2D(1, 1) { name = name };
                tex.LoadImage(bytes);
                var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                if (ext == ".json") JsonUtility.FromJsonOverwrite(Encoding.UTF8.GetString(bytes), so);
                return so;
            }
            // A type with no reader here, such as GameObject, Material or AudioClip, gets a blank
            // placeholder instead of the stored asset Unity would load.
            return Placeholder(name, type);
        }

        /// <summary>A blank object of the asked type, or null where no placeholder makes sense.</summary>
        public static Object Placeholder(string name, Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Texture2D.Placeholder(name);
            if (type == typeof(Sprite)) return Sprite.Placeholder(name);
            if (type == typeof(TextAsset)) return new TextAsset(string.Empty) { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 0, 2, 44100, false);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(GameObject)) return GameObject.NewAsset(name);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            return null;
        }
    }

    [Serializable]
    public partial struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
    {
        readonly ulong m_U64_0;
        readonly ulong m_U64_1;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            m_U64_0 = u64_0;
            m_U64_1 = u64_1;
        }

        /// <summary>Reads up to 32 hex digits (Unity's text form: each byte's two digits, lowest byte first).</summary>
        public static Hash128 Parse(string hashString)
        {
            if (string.IsNullOrEmpty(hashString)) return default;
            var bytes = new byte[16];
            for (int i = 0; i < 16 && i * 2 + 1 < hashString.Length; i++)
                bytes[i] = Convert.ToByte(hashString.Substring(i * 2, 2), 16);
            return new Hash128(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
        }

        public override string ToString()
        {
            var sb = new StringBuilder(32);
            foreach (var b in BitConverter.GetBytes(m_U64_0)) sb.Append(b.ToString("x2"));
            foreach (var b in BitConverter.GetBytes(m_U64_1)) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static bool operator ==(Hash128 a, Hash128 b) => a.m_U64_0 == b.m_U64_0 && a.m_U64_1 == b.m_U64_1;
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
        public static bool operator <(Hash128 a, Hash128 b) => a.CompareTo(b) < 0;
        public static bool operator >(Hash128 a, Hash128 b) => a.CompareTo(b) > 0;
        public bool Equals(Hash128 other) => this == other;
        public override bool Equals(object obj) => obj is Hash128 h && this == h;
        public override int GetHashCode() => m_U64_0.GetHashCode() ^ m_U64_1.GetHashCode();
        public int CompareTo(Hash128 other) => m_U64_1 != other.m_U64_1 ? m_U64_1.CompareTo(other.m_U64_1) : m_U64_0.CompareTo(other.m_U64_0);
    }

    /// <summary>Stand-in for Unity's bundle cache: bundles fetched with a hash are kept under temporaryCachePath/Bundles.</summary>
    public static partial class Caching
    {
        static string Root => Path.Combine(Application.temporaryCachePath, "Bundles");

        internal static string PathFor(string url, Hash128 hash)
        {
            string file = url;
            int q = file.IndexOf('?');
            if (q >= 0) file = file.Substring(0, q);
            file = Path.GetFileName(file);
            return Path.Combine(Root, file, hash.ToString());
        }

        public static bool ClearCache()
        {
            try
            {
                if (Directory.Exists(Root)) Directory.Delete(Root, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

    }
}
