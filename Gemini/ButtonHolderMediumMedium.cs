/*
 * Hands the holder base the medium-by-medium button prefab from CommonComponentPrefabCache, which
 * the base then instantiates and initializes in Deploy.
 */
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:中のボタンコンポーネントを格納するホルダー
    /// </summary>
    public class ButtonHolderMediumMedium : ButtonHolderBase<MediumMediumButton>
    {
        protected override MediumMediumButton GetButtonPrefab()
        {
            return CommonComponentPrefabCache.Instance.MediumMediumButton;
        }
    }
}
