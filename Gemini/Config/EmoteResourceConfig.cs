/*
 * Builds the bundle name that holds a unit's emote animations and the name of one variation inside
 * it. Example: unit 1001, variation 3 and the default quality give 1001_03_mid.
 */
namespace Gemini.Config
{
    public static class EmoteResourceConfig
    {
        public static int EmoteCapacity = 1;
        
        public static string GetEmoteType2AssetBundleName(long unitId)
        {
            return string.Format("animation/emote396/{0}.ab", unitId);
        }

        public static string GetEmoteType2AssetName(long unitId, int variationNo, string quality = "mid")
        {
            return string.Format("{0}_{1}_{2}", unitId, variationNo.ToString("00"), quality.ToLower());
        }
    }
}
