/*
 * Plugs a Unity download routine into GeDownloader by assigning its DownloadToMemoryImpl delegate.
 * The routine fetches a URL's bytes through UniRx's ObservableWWW, forwards progress to the
 * caller's callback, and wraps the bytes in a MemoryStream. A flag makes repeated Inject calls do
 * nothing, so the first assignment stays.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine.Networking;

namespace GeServerAgent.Unity.Injector
{
    public static class DownloaderInjector
    {
        static bool _injected;

        public static void Inject()
        {
            if (_injected) return;
            _injected = true;
            GeDownloader.DownloadToMemoryImpl = DownloadToMemory;
        }

        static async Task<MemoryStream> DownloadToMemory(string url, Action<float> onProgress, bool withTimestampParameter)
        {
            if (withTimestampParameter)
            {
                // Picks the separator by whether a query string exists, so "a/b?x=1" becomes
                // "a/b?x=1&t=<ticks>" and "a/b" becomes "a/b?t=<ticks>", giving each call a
                // distinct URL.
                url = url.Contains("?") ? $"{url}&t={DateTime.Now.Ticks}" : $"{url}?t={DateTime.Now.Ticks}";
            }

            var progress   = new Progress<float>(onProgress);
            GeLogger.Debug("ResourceDownloader.DownloadToMemory url:" + url);
            byte[]     data = await ObservableWWW.GetAndGetBytes(url, progress: progress);
            GeLogger.Debug($"   downloaded bytes{data.Length}");
            return new MemoryStream(data);
        }
    }
}
