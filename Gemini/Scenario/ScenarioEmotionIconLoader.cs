/*
 * Resolves a face name to an EmoteFaceType and builds a UI Image showing that emotion's sprite.
 * The sprite comes from the command loader cache when a loader was set and holds one. Otherwise it
 * is loaded through EmotionImageSetting, which also backs Preload.
 */
using GeServerAgent.Model.Entity.Define;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioEmotionIconLoader
    {
        private EmoteFaceType faceType;

        private CommandLoader _commandLoader;

        public ScenarioEmotionIconLoader(string faceName)
        {
            SetFaceType(faceName);
        }

        /// <summary>
        /// Optional; without it, CreateEmotionIcon skips the cache and always loads.
        /// </summary>
        public ScenarioEmotionIconLoader SetCommandLoader(CommandLoader commandLoader)
        {
            _commandLoader = commandLoader;
            return this;
        }

        private void SetFaceType(string faceName)
        {
            // Scans every enum value for a matching face name; with no match, faceType stays at
            // the enum's default value.
            var types = typeof(EmoteFaceType).GetEnumValues();
            foreach (EmoteFaceType type in types)
            {
                if (FaceTypeEx.GetFaceName(type) == faceName)
                {
                    faceType = type;
                    break;
                }
            }
        }

        public EmotionImageSetting GetEmotionImageSetting()
        {
            return EmotionImageSetting.Instance(faceType);
        }

        public async Task Preload()
        {
            await EmotionImageSetting.Instance(faceType).Preload();
        }
        
        public EmoteFaceType GetFaceType()
        {
            return faceType;
        }

        public async Task<Image> CreateEmotionIcon(RectTransform parent, Vector2 sizeDelta)
        {
            Sprite spriteData = null;
            EmotionImageSetting setting = EmotionImageSetting.Instance(faceType);
            if(_commandLoader != null)
            {
                var cache = _commandLoader.GetCacheData(setting.GetAssetNamePath(), false);
                if (cache != null && cache.Data != null && cache.Data.SpriteData != null)
                {
                    spriteData = cache.Data.SpriteData;
                }
            }
            if(spriteData == null)
            {
                // A sprite loaded here is not written back to the cache.
                spriteData = await setting.Load(true);
            }

            var iconObject = new GameObject("Emotion : " + FaceTypeEx.GetEmotionIconName(faceType)){ layer = 5 }; // UILayer
            var rect = iconObject.AddComponent<RectTransform>();
            // Passing false for worldPositionStays keeps the new rect in the parent's local space,
            // so sizeDelta applies as given.
            rect.SetParent(parent, false);
            rect.sizeDelta = sizeDelta;

            iconObject.AddComponent<CanvasRenderer>();
            var img = iconObject.AddComponent<Image>();
            img.sprite = spriteData;

            return img;
        }
    }

}
