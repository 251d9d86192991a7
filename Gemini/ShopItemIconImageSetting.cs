/*
 * Describes a shop item icon by resource id. ShopItemImageConfig turns the id into the bundle and
 * asset names that ImageSettingBase loads.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
	public class ShopItemIconImageSetting : ImageSettingBase 
	{
        /// <summary>
        /// Private and not serialized, so only CreateInstance sets it. No constructor is declared,
        /// so the default public one also exists.
        /// </summary>
        private string resourceId;

        /// <summary>
        /// インスタンス生成.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static ShopItemIconImageSetting CreateInstance(string resourceId)
		{
            ShopItemIconImageSetting setting = ScriptableObject.CreateInstance<ShopItemIconImageSetting>();
			setting.resourceId = resourceId;

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() 
		{
			return ImageManager.TextureType.ShopItem;
		}

		protected override string GetAssetBundleName() 
		{
			return ShopItemImageConfig.GetShopItemBundleName(resourceId);
		}

		protected override string GetAssetName()
		{
			return ShopItemImageConfig.GetShopItemAssetName(resourceId);
        }
	}
}
