/*
 * Loads an ISoundResource for a key, either as a Task or as a coroutine enumerator, and downloads
 * or checks a local cache copy.
 */
using System.Collections;
using System.Threading.Tasks;

namespace Gemini.Resource.Sound
{
    public interface ISoundResourceLoader
    {
        string Key { get; }
        ISoundResource Resource { get; }

        Task<ISoundResource> LoadAsync();
        Task DownloadToLocalCacheAsync();
        bool HasLocalCache();
        IEnumerator LoadOnFrame();
    }
}
