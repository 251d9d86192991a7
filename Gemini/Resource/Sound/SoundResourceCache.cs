/*
 * Puts an ObjectCache keyed by loader key in front of ISoundResourceLoader, so each resource is
 * fetched from its loader once while it stays cached. Callers get either the resource or, through
 * LoadAsync, the AudioClip it produces; failures are logged and returned as null. ClipLoader
 * adapts an AudioClip already in memory to the loader interface.
 */
using System;
using System.Collections;
using GeServerAgent.Utility;
using Gemini.Resource;
using UnityEngine;
using System.Threading.Tasks;

namespace Gemini.Resource.Sound
{
    public class SoundResourceCache
    {
        private ObjectCache<string, ISoundResource> cache;

        public SoundResourceCache(int capacity = 0)
        {
            cache = new ObjectCache<string, ISoundResource>(capacity);
        }

        /// <summary>
        /// Null resources are never stored, so a failed load is retried on the next request.
        /// </summary>
        public void Cache(ISoundResource res)
        {
            if (res != null)
            {
                cache.Add(res.Key, res, 1);
            }
        }

        public async Task<AudioClip> LoadAsync(ISoundResourceLoader loader)
        {
            try
            {
                var res = await LoadResourceAsync(loader);
                if (res == null) return null;
                return await res.LoadAudioClipAsync();
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                return null;
            }
        }

        public async Task<ISoundResource> LoadResourceAsync(ISoundResourceLoader loader)
        {
            try
            {
                // A cache hit returns without calling the loader.
                if (cache.TryGetValue(loader.Key, out var res))
                {
                    return res;
                }

                res = await loader.LoadAsync();

                Cache(res);

                return res;
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Coroutine counterpart of LoadResourceAsync. A hit does nothing; a miss runs the loader's
        /// frame-based load and caches the Resource it exposes afterwards, if that is not null.
        /// </summary>
        public IEnumerator LoadResourceOnFrame(ISoundResourceLoader loader)
        {
            if (!cache.TryGetValue(loader.Key, out var res))
            {
                yield return loader.LoadOnFrame();
                if (loader.Resource != null)
                {
                    Cache(loader.Resource);
                }
            }
        }
    }

    public class ClipLoader : ISoundResourceLoader
    {
        private AudioClip clip;
        protected ISoundResource resource;

        public ISoundResource Resource => resource;
        public string Key { get; private set; }

        public ClipLoader(string key, AudioClip clip)
        {
            this.clip = clip;
            this.Key = key;
        }
        /// <summary>
        /// Each call wraps the held clip in a new AudioClipResource under the same key.
        /// </summary>
        public async Task<ISoundResource> LoadAsync() => new AudioClipResource(Key, clip);
        public Task DownloadToLocalCacheAsync() => Task.CompletedTask;
        public IEnumerator LoadOnFrame()
        {
            yield return null;
        }
        public bool HasLocalCache() => false;
    }
}
