/*
 * Builds the asset bundle path and the asset path of an emotion icon from the icon name that
 * FaceTypeEx gives for a face type.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Config
{
    public class EmotionImageConfig
    {
        /// <summary>
        /// Has no initializer, so it is 0 until something assigns it.
        /// </summary>
        public static int EmotionTextureCacheCapacity;

        /// <summary>
        /// For an icon name of smile, the bundle is image/emotionicon/smile.png.ab and the asset is
        /// assets/image/emotionicon/smile.png.
        /// </summary>
        public static string GetAssetBundleName(EmoteFaceType type)
        {
            return "image/emotionicon/" + FaceTypeEx.GetEmotionIconName(type) + ".png.ab";
        }

        public static string GetAssetName(EmoteFaceType type)
        {
            return "assets/image/emotionicon/" + FaceTypeEx.GetEmotionIconName(type) + ".png";
        }
    }
}
