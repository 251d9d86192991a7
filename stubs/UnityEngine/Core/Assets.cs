// Stand-in for Unity's asset types (Texture, Texture2D, Sprite, Material, Shader, AudioClip,
// TextAsset): placeholders that keep what is set on them. Nothing is drawn or played; an image's size is read
// from its PNG/JPEG header.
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
    }

    public partial class Texture2D : Texture
    {
        Color32[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>A blank placeholder texture (for assets the project does not ship).</summary>
        internal static Texture2D Placeholder(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        /// <summary>
        /// Pixels are never filled from image data, so in-range points give transparent black where
        /// Unity gives the texture's colors, and out-of-range points are always clamped.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Pixels[y * width + x];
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

        /// <summary>Takes the size from the PNG or JPEG header (the pixels are not decoded).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>
        /// markNonReadable is ignored here. In Unity, true frees the readable pixel copy, so
        /// scripts can no longer read the pixels.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageHeader.TryReadSize(data, out int w, out int h)) return false;
            width = w;
            height = h;
            return true;
        }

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
        /// <summary>In pixels from the rect's bottom-left corner, as Unity's.</summary>
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
        public Vector4 border { get; }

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

        Shader() { }

        /// <summary>One shader object per name, as the engine keeps them.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_shaders)
            {
                // Any name gets a shader, made on first request. Unity's Find returns null for a
                // shader it does not have.
                if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static void EnableKeyword(string keyword) { lock (s_keywords) s_keywords.Add(keyword); }
    }

    public partial class Material : Object
    {
        Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        internal override void OnCloned()
        {
            m_Values = new Dictionary<string, object>(m_Values);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string name, T fallback) => m_Values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public void SetFloat(string name, float value) => m_Values[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => m_Values[name] = (float)value;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + "_ST.offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
    }

    public partial class AudioClip : Object
    {
        float[] m_Data;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>
        /// Always Loaded in this stub. In Unity a clip can also report Unloaded, Loading or Failed.
        /// </summary>
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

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
        public override string ToString() => text;
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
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
