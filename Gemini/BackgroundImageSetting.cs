/*
 * Points a UI background image at its asset bundle and asset, both derived from imagePath by the
 * background image config through the ImageSettingBase overrides. CreateInstance builds a new
 * ScriptableObject on each call, and the type can also be authored as an asset from the Create
 * menu.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 背景画像専用のセッティング(UI)
    /// </summary>
    [CreateAssetMenu(menuName = "Gemini/Background Image")]
    public class BackgroundImageSetting : ImageSettingBase
    {
        public string imagePath;

        protected BackgroundImageSetting() { }

        public static BackgroundImageSetting CreateInstance(string imagePath)
        {
            var instance = ScriptableObject.CreateInstance<BackgroundImageSetting>();
            instance.imagePath = imagePath;
            return instance;
        }

        /// <summary>
        /// Tags loads from this setting as background textures for the image manager.
        /// </summary>
        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.Background;
        }

        protected override string GetAssetBundleName()
        {
            return BackgroundImageConfig.GetAssetBundleName(imagePath);
        }

        protected override string GetAssetName()
        {
            return BackgroundImageConfig.GetAssetName(imagePath);
        }
    }
}
