/*
 * Formats bundle and asset names for food images from a resource id and turns the same id into a
 * sprite name.
 */
using System;

namespace Gemini.Config
{
    public static class FoodImageConfig
    {
        public static int FoodTextureCacheCapacity = 30; 

        public static string GetFoodBundleName(string resourceId)
        {
            return string.Format("image/food/{0}.ab", resourceId);
        }

        public static string GetFoodAssetName(string resourceId)
        {
            return string.Format("assets/image/food/{0}", resourceId);
        }

        public static string GetSpriteName(string resourceId)
        {
            if (String.IsNullOrEmpty(resourceId)) { return String.Empty; }
            // Null or empty gives an empty string rather than null. "food01.png" gives "food01",
            // and an id without ".png" comes back unchanged.
            if (resourceId.Contains(".png"))
            {
                return resourceId.Replace(".png", String.Empty);
            }
            return resourceId;
        }
    }
}
