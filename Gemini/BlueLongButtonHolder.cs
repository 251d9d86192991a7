/*
 * Gives the holder the shared BlueLongButton prefab from the common prefab cache.
 */
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BlueLongButtonHolder : ButtonHolderBase<BlueLongButton>
    {
        protected override BlueLongButton GetButtonPrefab()
        {
            return SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.BlueLongButton;
        }
    }
}
