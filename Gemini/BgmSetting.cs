/*
 * Holds one music setting, either an inspector-assigned clip or a resource path plus a jingle
 * flag, and hands it to AudioManager to play or preload. A non-empty path wins over the clip, and
 * the flag picks the jingle calls at volume 1f or the BGM calls at volume 0.5f.
 */
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource.Sound;
using UnityEngine;

namespace Gemini
{
[CreateAssetMenu(menuName = "Gemini/BGM")]
public class BgmSetting : ScriptableObject
{
    [SerializeField] public AudioClip bgm;
    [SerializeField] public string bgmPath;
    [SerializeField] public bool isJingle;

    /// <summary>
    /// Only the path and flag are set and the clip stays unassigned, so this instance plays from
    /// the path.
    /// </summary>
    public static BgmSetting CreateInstance(string bgmPath, bool isJingle = false)
    {
        var instance = CreateInstance<BgmSetting>();
        instance.bgmPath  = bgmPath;
        instance.isJingle = isJingle;
        return instance;
    }

    /// <summary>
    /// loop and force reach only PlayBgm; a jingle ignores both.
    /// </summary>
    public void Play(bool loop = true, bool force = false)
    {
        if (isJingle)
        {
            if (string.IsNullOrEmpty(bgmPath))
            {
                AudioManager.Instance.PlayJingle(bgm, 1f);
            }
            else
            {
                AudioManager.Instance.PlayJingle(bgmPath, 1f);
            }
        }
        else
        {
            if (string.IsNullOrEmpty(bgmPath))
            {
                AudioManager.Instance.PlayBgm(bgm, 0.5f, loop, force);
            }
            else
            {
                AudioManager.Instance.PlayBgm(bgmPath, 0.5f, loop, force);
            }
        }
    }

    /// <summary>
    /// The string parameter hides the AudioClip field bgm, so here bgm is an optional path
    /// override. An empty bgmPath returns null even when an override is given.
    /// </summary>
    public async Task<AudioClip> Preload(string bgm = null)
    {
        if (string.IsNullOrEmpty(bgmPath))
        {
            return null;
        }

        if (string.IsNullOrEmpty(bgm))
        {
            if (isJingle)
            {
                return await AudioManager.Instance.LoadJingle(bgmPath);
            }
            else
            {
                return await AudioManager.Instance.LoadBgm(bgmPath);
            }
        }
        else
        {
            if (isJingle)
            {
                return await AudioManager.Instance.LoadJingle(bgm);
            }
            else
            {
                return await AudioManager.Instance.LoadBgm(bgm);
            }
        }
    }
}
}
