using System.Collections;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using GeServerAgent.Utility;
using UniRx;

namespace Gemini.Resource.Sound
{
    public class Mp3FileLoader : SoundFileLoader
    {
        public Mp3FileLoader(string url) : base(url) { }

        public async override Task<ISoundResource> LoadAsync()
        {
            // This is null when no cache file exists or the local read fails, and either case
            // falls through to a download.
            var localCache = await LoadLocalCache(url);
            if (localCache != null)
            {
                return new AudioClipResource(Key, localCache);
            }

            var clip = await DownloadAsync();
            if (clip != null)
            {
                return new AudioClipResource(Key, clip);
            }

            return null;
        }

        public override IEnumerator LoadOnFrame()
        {
            yield return DownloadOnFrame();
        }

        public async override Task DownloadToLocalCacheAsync()
        {
            // With getContent false the response is only saved to disk and no AudioClip is
            // decoded.
            await DownloadAsync(getContent: false);
        }

        /// <summary>
        /// Unlike DownloadOnFrame, a failure here throws rather than being logged.
        /// </summary>
        private async Task<AudioClip> DownloadAsync(bool getContent = true)
        {
            using (var www = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
            {
                await www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    throw new Exception(www.error + " " + url);
                }

                SaveLocalCache(www.downloadHandler.data);
                return getContent ? DownloadHandlerAudioClip.GetContent(www) : null;
            }
        }

        /// <summary>
        /// Failures are logged and end the coroutine, leaving Resource unchanged. On success the
        /// clip is stored in the resource field rather than returned, and callers read it through
        /// Resource afterwards.
        /// </summary>
        private IEnumerator DownloadOnFrame()
        {
            using (var www = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.MPEG))
            {
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    GeLogger.Error(www.error + " " + url);
                    yield break;
                }
                SaveLocalCache(www.downloadHandler.data);
                resource = new AudioClipResource(Key, DownloadHandlerAudioClip.GetContent(www));
            }
        }


        private async Task<AudioClip> LoadLocalCache(string url)
        {
            var path = GetLocalCachePath;
            if (!File.Exists(path))
            {
                return null;
            }
            string localUrl = "file://" + path;
            using (var www = UnityWebRequestMultimedia.GetAudioClip(localUrl, AudioType.MPEG))
            {
                // A failed local read returns null so the caller falls back to a download.
                await www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    return null;
                }
                return DownloadHandlerAudioClip.GetContent(www);
            }
        }
    }
}
