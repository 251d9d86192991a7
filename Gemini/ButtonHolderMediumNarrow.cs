/*
 * Hands the holder base the medium-by-narrow button prefab from CommonComponentPrefabCache, which
 * the base then instantiates and initializes in Deploy.
 */
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:狭のボタンコンポーネントを格納するホルダー
    /// </summary>
    public class ButtonHolderMediumNarrow : ButtonHolderBase<MediumNarrowButton>
    {
        protected override MediumNarrowButton GetButtonPrefab()
        {
            return CommonComponentPrefabCache.Instance.MediumNarrowButton;
        }
    }
}
