/*
 * Base class for URL-based sound loaders. It uses the URL as the resource key and maps it to a
 * file under Unity's temporary cache path. Subclasses call SaveLocalCache after a download and
 * read the same path back later.
 */
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    public abstract class SoundFileLoader : ISoundResourceLoader
    {
        protected string url;
        protected ISoundResource resource;

        public abstract Task<ISoundResource> LoadAsync();
        public abstract Task DownloadToLocalCacheAsync();
        public abstract IEnumerator LoadOnFrame();

        public string Key
        {
            get { return url; }
        }

        public ISoundResource Resource { get => resource; }

        public SoundFileLoader(string url)
        {
            this.url = url;
        }

        public bool HasLocalCache()
        {
            return File.Exists(GetLocalCachePath);
        }


        protected void SaveLocalCache(byte[] bytes)
        {
            // FileMode.Create overwrites any file already at the path, so a new download replaces
            // the old cache.
            using (FileStream stream = new FileStream(GetLocalCachePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        protected string GetLocalCachePath
        {
            get
            {
                var pathPops = url
                    .Replace(":", "_")
                    .Replace("/", "_")
                    .Replace(".mp3.bytes", "");
                return Application.temporaryCachePath + "/" + pathPops;
            }
        }
    }
}
