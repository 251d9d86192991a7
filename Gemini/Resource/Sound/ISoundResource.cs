/*
 * Names a sound by Key and loads its AudioClip asynchronously as a Task.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    /// <summary>
    /// 音声ファイルをロードするリソース
    /// </summary>
    public interface ISoundResource
    {
        string Key { get; }

        Task<AudioClip> LoadAudioClipAsync();
    }
}
