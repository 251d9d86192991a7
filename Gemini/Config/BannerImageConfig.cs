/*
 * Turns a banner type and a resource id into the asset bundle name, asset name and CDN URL for a
 * banner image. All three go through GetFilePath, which looks up the type's directory in
 * bannerTypeDirectoryMap and joins it under image/Banner. Bundle and asset names are lowercased,
 * while the URL keeps the original case, so the mixed-case directory names matter only there.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Config
{
    public static class BannerImageConfig
    {
        public enum BannerType
        {
            Gacha,
            Home,
            PanelMission,
            Popup,
            GachaTicket,
            Event,
            Weekly,
            Dungeon,
            Shop,
            Area,
            Raid,
            OfficeEvent,
            Loading,
            Exchange,
            Fishing,
            UiScene,
            Expedition
        }

        /// <summary>
        /// The initializer gives every BannerType member an entry. A member added to the enum
        /// without an entry here makes GetFilePath throw for it.
        /// </summary>
        public static Dictionary<BannerType, string> bannerTypeDirectoryMap = new Dictionary<BannerType, string>()
            {
                { BannerType.Area, "Area" },
                { BannerType.Dungeon, "Dungeon" },
                { BannerType.Fishing, "Fishing" },
                { BannerType.Gacha, "Gacha" },
                { BannerType.Home, "Home" },
                { BannerType.Loading, "Loading" },
                { BannerType.PanelMission, "Panel_mission" },
                { BannerType.Raid, "Raid" },
                { BannerType.Event, "event" },
                { BannerType.Weekly, "Weekly" },
                { BannerType.OfficeEvent, "OfficeEvent" },
                { BannerType.Exchange, "exchange" },
                { BannerType.Popup, "popup" },
                { BannerType.Shop, "shop" },
                { BannerType.GachaTicket, "ticket" },
                { BannerType.UiScene, "uiscene" },
                { BannerType.Expedition, "Expedition" }
            };

        // 1枚の画像に対するキャッシュの枚数
        public static int BannerTextureCacheCapacity = 30;

        public static string GetAssetBundleName(BannerType bannerType, string resourceId)
        {
            return GetFilePath(bannerType, resourceId).ToLower() + ".ab";
        }

        public static string GetAssetName(BannerType bannerType, string resourceId)
        {
            return "assets/" + GetFilePath(bannerType, resourceId).ToLower();
        }

        public static string GetUri(BannerType bannerType, string resourceId)
        {
            // The result is the CDN root, then /public/original_assets/, then the path exactly as
            // GetFilePath built it, without lowercasing.
            return AssetBundleConfig.GetCdnRoot() + "/public/original_assets/" + GetFilePath(bannerType, resourceId);
        }

        private static string GetFilePath(BannerType bannerType, string resourceId)
        {
            // A null or empty id yields an empty path instead of throwing, so GetAssetBundleName
            // returns just ".ab" and GetAssetName just "assets/".
            if (string.IsNullOrEmpty(resourceId))
            {
                return string.Empty;
            }

            string path = string.Empty;
            if (!bannerTypeDirectoryMap.TryGetValue(bannerType, out path))
            {
                // 事前に登録していないパスを使った時は例外にする
                throw new System.ArgumentException(string.Format("unknown BannerType:{0}", bannerType));
            }

            // Example: Gacha with "g001" gives image/Banner/Gacha/g001, and GetAssetBundleName
            // turns it into image/banner/gacha/g001.ab.
            path = "image/Banner/" + path + "/" + resourceId;

            return path;
        }
    }
}
