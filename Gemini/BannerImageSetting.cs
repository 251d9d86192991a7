/*
 * Describes one banner image by banner type and resource id, and derives the texture type, asset
 * bundle name, asset name and URI from BannerImageConfig for the base class's loading. Instances
 * come from CreateInstance, which also sets the loading type. SetQuestBannerImage tries the cached
 * quest banner sprite atlas first and loads only when the atlas gives no sprite.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BannerImageSetting : ImageSettingBase
    {
        [SerializeField]
        public string resourceId;
        [SerializeField]
        public BannerImageConfig.BannerType bannerType;

        /// <summary>
        /// Private, so instances are made only through CreateInstance, which uses Unity's
        /// ScriptableObject.CreateInstance.
        /// </summary>
        private BannerImageSetting() { }

        public static BannerImageSetting CreateInstance(BannerImageConfig.BannerType bannerType, string resourceId, LoadingType loadingType = LoadingType.AssetBundle)
        {
            BannerImageSetting setting = ScriptableObject.CreateInstance<BannerImageSetting>();
            setting.bannerType = bannerType;
            setting.resourceId = resourceId;
            setting.Loading = loadingType;
            return setting;
        }

        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.Banner;
        }

        protected override string GetAssetBundleName()
        {
            return BannerImageConfig.GetAssetBundleName(bannerType, resourceId);
        }

        protected override string GetAssetName()
        {
            return BannerImageConfig.GetAssetName(bannerType, resourceId);
        }

        protected override string GetUri()
        {
            return BannerImageConfig.GetUri(bannerType, resourceId);
        }

        public async Task SetQuestBannerImage(Image image)
        {
            var atlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.QuestBannerAtlas;
            if (atlas != null)
            {
                // The atlas is searched without the extension, so "banner01.png" is looked up as
                // "banner01"; Replace removes every ".png", not only a trailing one.
                image.sprite = atlas.GetSprite(resourceId.Replace(".png", string.Empty));
                if (image.sprite != null)
                {
                    return;
                }
            }

            // Reached when there is no atlas or it lacks the sprite. Area banners assign the
            // sprite returned by Load, the other three types pass the Image to LoadTo, and any
            // other type loads nothing.
            switch (bannerType)
            {
                case BannerImageConfig.BannerType.Area:
                    image.sprite = await Load(true);
                    break;
                case BannerImageConfig.BannerType.Weekly:
                case BannerImageConfig.BannerType.Dungeon:
                case BannerImageConfig.BannerType.Raid:
                    await LoadTo(image, true);
                    break;
            }
        }
    }
}
