/*
 * Loads an encrypted MP3 for a URL and decrypts it with GeCrypt into an Mp3Resource keyed by that
 * URL. The bytes come from the local cache file if one exists; otherwise they are downloaded and
 * written to that cache. The cache keeps the bytes still encrypted, so decryption runs on every
 * load.
 */
using GeServerAgent.Utility;
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UniRx;
using UnityEngine.Networking;

namespace Gemini.Resource.Sound
{
    public class EncryptedMp3FileLoader : SoundFileLoader
    {

        public EncryptedMp3FileLoader(string url) : base(url) { }

        public override async Task<ISoundResource> LoadAsync()
        {
            var data = await LoadEncryptedDataAsync();
            if (data == null)
            {
                return null;
            }
            // If decryption yields null, LoadAsync returns null rather than throwing.
            var decrypted = GeCrypt.Decrypt(data);
            if (decrypted != null)
            {
                return new Mp3Resource(Key, decrypted);
            }
            return null;
        }

        public async override Task DownloadToLocalCacheAsync()
        {
            await DownloadAsync();
        }

        private async Task<byte[]> LoadEncryptedDataAsync()
        {
            byte[] data = null;
            data = LoadLocalCache();
            if (data != null)
            {
                return data;
            }


            return await DownloadAsync();
        }

        /// <summary>
        /// Frame-based loading does nothing here and never sets Resource; only LoadAsync produces a
        /// resource for this loader.
        /// </summary>
        public override IEnumerator LoadOnFrame()
        {
            yield return null;
        }

        private async Task<byte[]> DownloadAsync()
        {
            using (var www = UnityWebRequest.Get(url))
            {
                await www.SendWebRequest();
                // HTTP and network errors throw, so LoadAsync and DownloadToLocalCacheAsync pass
                // the failure to their callers instead of returning null.
                if (www.isHttpError || www.isNetworkError)
                {
                    throw new Exception(www.error + " " + url);
                }
                byte[] data = www.downloadHandler.data;
                // The raw response is saved before it is returned, so the next load reads it from
                // disk and skips the network.
                SaveLocalCache(data);
                return data;
            }
        }

        private byte[] LoadLocalCache()
        {
            var path = GetLocalCachePath;
            if (!File.Exists(path))
            {
                return null;
            }

            return File.ReadAllBytes(path);
        }
    }
}
