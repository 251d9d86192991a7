/*
 * Hands the holder base the medium-by-wide button prefab from CommonComponentPrefabCache, which
 * the base then instantiates and initializes in Deploy.
 */
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:広のボタンコンポーネントを格納するホルダー
    /// </summary>
    public class ButtonHolderMediumWide : ButtonHolderBase<MediumWideButton>
    {
        protected override MediumWideButton GetButtonPrefab()
        {
            return CommonComponentPrefabCache.Instance.MediumWideButton;
        }
    }
}
