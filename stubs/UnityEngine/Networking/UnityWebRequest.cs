// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient (file:// URLs
// read the file). The transfer runs in the background; the request is seen as done on the frame thread,
// at the next frame, as in Unity. Like a device's hosts file, the setting UNITY_HOST_MAP
// ("https://a.example=http://127.0.0.1:8080;...") sends requests for a URL prefix to another address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Done;
        long m_Downloaded, m_Expected = -1;

        public UnityWebRequest() { }

        public const string HostMapVariable = "UNITY_HOST_MAP";

        static string MapHost(string url)
        {
            foreach (var entry in (Environment.GetEnvironmentVariable(HostMapVariable) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split('=', 2);
                if (pair.Length == 2 && url.StartsWith(pair[0], StringComparison.OrdinalIgnoreCase))
                {
                    return pair[1] + url.Substring(pair[0].Length);
                }
            }
            return url;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public float downloadProgress => m_Done ? 1f : m_Expected > 0 ? Mathf.Clamp01((float)m_Downloaded / m_Expected) : 0f;

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        public void SetRequestHeader(string name, string value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out var v) ? v : null;

        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var context = EngineLoop.SynchronizationContext;
            Task.Run(() => Transfer(m_Cancel.Token)).ContinueWith(_ => context.Post(s => Finish(), null));
            return m_Operation;
        }

        public void Abort()
        {
            if (m_Operation == null || m_Done) return;
            m_Cancel?.Cancel();
            m_Aborted = true;
        }

        volatile bool m_Aborted;
        byte[] m_Body;
        Result m_Result;
        string m_Error;
        long m_Code;

        async Task Transfer(CancellationToken token)
        {
            try
            {
                if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    string path = new Uri(url).LocalPath;
                    if (!File.Exists(path)) { m_Result = Result.ConnectionError; m_Error = "Cannot connect to destination host"; return; }
                    m_Body = await File.ReadAllBytesAsync(path, token);
                    m_Code = 0;
                    m_Result = Result.Success;
                    return;
                }
                using (var message = new HttpRequestMessage(new HttpMethod(method), MapHost(url)))
                {
                    if (uploadHandler?.data != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                        string contentType = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                        if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    foreach (var h in m_RequestHeaders)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var response = await s_client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        m_Code = (long)response.StatusCode;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        m_ResponseHeaders = headers;
                        m_Expected = response.Content.Headers.ContentLength ?? -1;
                        using (var stream = await response.Content.ReadAsStreamAsync(token))
                        using (var buffer = new MemoryStream())
                        {
                            var chunk = new byte[16384];
                            int n;
                            while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, token)) > 0)
                            {
                                buffer.Write(chunk, 0, n);
                                Interlocked.Add(ref m_Downloaded, n);
                            }
                            m_Body = buffer.ToArray();
                        }
                        if (m_Code >= 400)
                        {
                            m_Result = Result.ProtocolError;
                            m_Error = "HTTP/1.1 " + m_Code + " " + response.ReasonPhrase;
                        }
                        else m_Result = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_Result = Result.ConnectionError;
                m_Error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                m_Result = Result.ConnectionError;
                m_Error = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                m_Result = Result.ConnectionError;
                m_Error = e.Message;
            }
        }

        /// <summary>Publishes the transfer's outcome on the frame thread.</summary>
        void Finish()
        {
            responseCode = m_Code;
            error = m_Error;
            result = m_Result;
            // The body is kept for every answer; the content (texture, bundle, ...) is built only from a success.
            downloadHandler?.Receive(result == Result.ConnectionError ? null : m_Body, result == Result.Success);
            m_Done = true;
            m_Operation.Complete();
        }

        public void Dispose()
        {
            if (!m_Done) Abort();
            m_Cancel?.Dispose();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override float progress => isDone ? 1f : webRequest.downloadProgress * 0.9f;
    }

    public abstract partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
            contentType = "application/octet-stream";
        }
    }

    public abstract partial class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        bool m_Done;

        public bool isDone => m_Done;
        public byte[] data => m_Data;
        /// <summary>
        /// The body is always decoded as UTF-8 in this stub, whereas Unity takes the encoding from
        /// a charset in the Content-Type response header and falls back to UTF-8 only when none is
        /// given.
        /// </summary>
        public string text => m_Data == null ? null : System.Text.Encoding.UTF8.GetString(m_Data);
        public string error { get; protected set; }

        /// <summary>Takes the response body (null when the transfer failed) and builds the content from it.</summary>
        internal void Receive(byte[] body, bool build)
        {
            m_Data = body;
            if (body != null && build) OnReceived(body);
            m_Done = true;
        }

        protected virtual void OnReceived(byte[] body) { }

        public virtual void Dispose() { }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed partial class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable)
        {
            // The readable flag is stored but not applied to the texture in this stub, whereas in
            // Unity a texture built by a handler made with readable false cannot be read from
            // script.
            m_Readable = readable;
        }

        public Texture2D texture => m_Texture;

        protected override void OnReceived(byte[] body)
        {
            var tex = new Texture2D(2, 2);
            // A failed decode only sets this handler's error in this stub and the request still
            // reports Success, whereas Unity reports such a failure as a DataProcessingError
            // result.
            if (tex.LoadImage(body)) m_Texture = tex;
            else error = "Failed to decode texture";
        }
    }

    public sealed partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_Url;
        AssetBundle m_Bundle;

        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            // The crc is ignored in this stub, whereas Unity compares a nonzero crc with the
            // checksum of the downloaded bundle and does not load the bundle when they differ.
            m_Url = url;
        }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            m_Url = url;
        }

        public AssetBundle assetBundle => m_Bundle;

        internal string m_CachePath;

        protected override void OnReceived(byte[] body)
        {
            if (m_CachePath != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_CachePath));
                File.WriteAllBytes(m_CachePath, body);
            }
            m_Bundle = AssetBundle.LoadFromMemory(body);
            if (m_Bundle != null && string.IsNullOrEmpty(m_Bundle.name))
                m_Bundle.name = Path.GetFileNameWithoutExtension(new Uri(m_Url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(m_Url).AbsolutePath : m_Url);
        }
    }

    public sealed partial class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType m_Type;
        AudioClip m_Clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            // The audio type is kept but never read in this stub, whereas Unity decodes the
            // downloaded bytes as that format into a playable clip.
            m_Type = audioType;
        }

        /// <summary>A silent clip; the sound bytes stay in data (nothing is decoded or played).</summary>
        public AudioClip audioClip => m_Clip;

        protected override void OnReceived(byte[] body)
        {
            m_Clip = AudioClip.Create("", 0, 2, 44100, false);
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    public static partial class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0u);

        public static UnityWebRequest GetAssetBundle(string uri, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);

        /// <summary>With a hash, a bundle cached under that hash is read from the cache instead of the network,
        /// and a downloaded one is stored there.</summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0u)
        {
            string cached = Caching.PathFor(uri, hash);
            var handler = new DownloadHandlerAssetBundle(uri, hash, crc);
            if (File.Exists(cached)) return new UnityWebRequest(new Uri(cached).AbsoluteUri, UnityWebRequest.kHttpVerbGET, handler, null);
            handler.m_CachePath = cached;
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, handler, null);
        }
    }

    public static partial class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
