/*
 * Builds bundle and asset names for skill medal and burst medal images. These sit in separate
 * image folders with one bundle per resource id, and the id is used without lowercasing. Each kind
 * has its own cache capacity.
 */
namespace Gemini.Config
{
    public static class BattleMedalImageConfig
    {
        // スキルメダルの1枚の画像に対するキャッシュの枚数
        public static int SkillMedalTextureCacheCapacity = 30;
        // バーストメダルの1枚の画像に対するキャッシュの枚数
        public static int BurstMedalTextureCacheCapacity = 30;

        public static string GetSkillMedalAssetBundleName(string resourceId)
        {
            return "image/skillmedal/" + resourceId + ".ab";
        }

        public static string GetSkillMedalAssetName(string resourceId)
        {
            return "assets/image/skillmedal/" + resourceId;
        }

        public static string GetBurstMedalAssetBundleName(string resourceId)
        {
            return "image/burstmedal/" + resourceId + ".ab";
        }

        public static string GetBurstMedalAssetName(string resourceId)
        {
            return "assets/image/burstmedal/" + resourceId;
        }
    }
}
