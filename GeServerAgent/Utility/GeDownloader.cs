using System;
using System.IO;
using System.Threading.Tasks;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Downloads a file by GET. The game hands in how (DownloaderInjector).
    /// </summary>
    public static class GeDownloader
    {
        public static Func<string, Action<float>, bool, Task<MemoryStream>> DownloadToMemoryImpl { get; set; }

        public static Task<MemoryStream> DownloadToMemory(string url, Action<float> onProgress = null, bool withTimestampParameter = false)
        {
            if (DownloadToMemoryImpl == null)
            {
                throw new InvalidOperationException("GeDownloader.DownloadToMemoryImpl is not set");
            }
            // The implementation wraps the handler in Progress<float>, which refuses null.
            return DownloadToMemoryImpl(url, onProgress ?? (_ => { }), withTimestampParameter);
        }
    }
}
