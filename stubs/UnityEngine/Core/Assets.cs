// Stand-in for Unity's asset types (Texture, Texture2D, Sprite, Material, Shader, AudioClip,
// TextAsset): placeholders that keep what is set on them. Nothing is drawn or played; image bytes are kept
// and their size read from the PNG/JPEG header.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        int m_Width, m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
    }

    public partial class Texture2D : Texture
    {
        Color32[] m_Pixels;
        byte[] m_Encoded;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 : 0;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public bool isReadable => true;

        /// <summary>A blank placeholder texture (for assets the project does not ship).</summary>
        internal static Texture2D Placeholder(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        public Color[] GetPixels()
        {
            var p = Pixels;
            var r = new Color[p.Length];
            for (int i = 0; i < p.Length; i++) r[i] = p[i];
            return r;
        }

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            var p = Pixels;
            Array.Copy(colors, p, Math.Min(p.Length, colors.Length));
        }

        Color32[] Pixels
        {
            get
            {
                int n = Math.Max(0, width) * Math.Max(0, height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color32[n];
                return m_Pixels;
            }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return true;
        }

        /// <summary>Keeps the image bytes and takes the size from the PNG or JPEG header.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageHeader.TryReadSize(data, out int w, out int h)) return false;
            m_Encoded = (byte[])data.Clone();
            width = w;
            height = h;
            return true;
        }

        /// <summary>The bytes last loaded with LoadImage (the stand-in does not re-encode pixels).</summary>
        public byte[] EncodeToPNG() => m_Encoded != null ? (byte[])m_Encoded.Clone() : Array.Empty<byte>();

        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture => new Texture2D(4, 4) { name = "UnityBlack" };
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
    }

    /// <summary>Reads an image's size from its PNG or JPEG header.</summary>
    static class ImageHeader
    {
        public static bool TryReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public partial class Sprite : Object
    {
        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
            this.border = border;
            name = texture != null ? texture.name : "";
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        /// <summary>In pixels from the rect's bottom-left corner, as Unity's.</summary>
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
        public Vector4 border { get; }
        public bool packed => false;

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            return new Sprite(texture, rect, pivot, pixelsPerUnit > 0f ? pixelsPerUnit : 100f, border);
        }

        /// <summary>A blank placeholder sprite over a 1x1 texture (for assets the project does not ship).</summary>
        internal static Sprite Placeholder(string name)
        {
            var s = Create(Texture2D.Placeholder(name), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly HashSet<string> s_keywords = new HashSet<string>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        Shader() { }

        /// <summary>One shader object per name, as the engine keeps them.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static void EnableKeyword(string keyword) { lock (s_keywords) s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_keywords) s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_keywords) return s_keywords.Contains(keyword); }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (s_ids)
                foreach (var pair in s_ids)
                    if (pair.Value == id) return pair.Key;
            return "#" + id;
        }

        public bool isSupported => true;
        public int renderQueue => 2000;
    }

    public partial class Material : Object
    {
        Dictionary<string, object> m_Values = new Dictionary<string, object>();
        HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Values = new Dictionary<string, object>(source.m_Values);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        internal override void OnCloned()
        {
            m_Values = new Dictionary<string, object>(m_Values);
            m_Keywords = new HashSet<string>(m_Keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public string[] shaderKeywords { get => new List<string>(m_Keywords).ToArray(); set => m_Keywords = new HashSet<string>(value ?? Array.Empty<string>()); }
        public int passCount => 1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string name, T fallback) => m_Values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public bool HasProperty(string name) => m_Values.ContainsKey(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOfID(nameID));

        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOfID(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.NameOfID(nameID));
        public void SetInt(string name, int value) => m_Values[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.NameOfID(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => GetInt(Shader.NameOfID(nameID));
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOfID(nameID), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
        public Color GetColor(int nameID) => GetColor(Shader.NameOfID(nameID));
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOfID(nameID), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.NameOfID(nameID));
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOfID(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOfID(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + "_ST.offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
        public void SetMatrix(string name, Matrix4x4 value) => m_Values[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Values = new Dictionary<string, object>(mat.m_Values);
            m_Keywords = new HashSet<string>(mat.m_Keywords);
        }
    }

    public partial class AudioClip : Object
    {
        float[] m_Data;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool preloadAudioData => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;

        /// <summary>A clip of lengthSamples samples per channel, silent until SetData fills it.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                m_Data = new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)],
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, m_Data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, m_Data, start, n);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, m_Data.Length - start);
            if (n <= 0) return false;
            Array.Copy(m_Data, start, data, 0, n);
            return true;
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? Array.Empty<byte>();
        }

        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14,
        ETC_RGB4 = 34,
        ETC2_RGBA8 = 47,
        ASTC_4x4 = 48,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        IT = 10,
        MOD = 12,
        MPEG = 13,
        OGGVORBIS = 14,
        S3M = 17,
        WAV = 20,
        XM = 21,
        XMA = 22,
        VAG = 23,
        AUDIOQUEUE = 24,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }
}
