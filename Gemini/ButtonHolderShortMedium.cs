/*
 * Hands the holder base the short-by-medium button prefab from CommonComponentPrefabCache, which
 * the base then instantiates and initializes in Deploy.
 */
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// 縦:短 横:中のボタンコンポーネントを格納するホルダー
    /// </summary>
    public class ButtonHolderShortMedium : ButtonHolderBase<ShortMediumButton>
    {
        protected override ShortMediumButton GetButtonPrefab()
        {
            return CommonComponentPrefabCache.Instance.ShortMediumButton;
        }
    }
}
