/*
 * Puts a sprite into an Image later with an optional callback, or gives it as an awaited Sprite;
 * caching is on by default.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 画像の読み込み先を持つ設定
    /// </summary>
    public interface IImageSetting
    {
        void LazyLoadTo(Image image, bool enableCache = true, System.Action<Image> callback = null);

        Task<Sprite> Load(bool enableCache = true);
    }
}
