/*
 * Turns an icon resource id into a sprite name by removing every ".png". Null or empty input gives
 * an empty string, never null.
 */
namespace Gemini.Config
{
    public static class EnhanceItemImageConfig
    {
        public static string GetSpriteName(string iconResourceId)
        {
            if (string.IsNullOrEmpty(iconResourceId)) { return string.Empty; }
            if (iconResourceId.Contains(".png"))
            {
                return iconResourceId.Replace(".png", string.Empty);
            }
            return iconResourceId;
        }
    }
}
