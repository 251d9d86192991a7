/*
 * Describes a quest map icon by resource id. QuestMapImageConfig turns the id into the bundle and
 * asset names that ImageSettingBase loads.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
    public class QuestMapIconImageSetting : ImageSettingBase 
    {
        /// <summary>
        /// Private and not serialized, so CreateInstance is the only place it is set.
        /// </summary>
        private string resourceId;

        /// <summary>
        /// インスタンス生成.
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static QuestMapIconImageSetting CreateInstance(string resourceId)
        {
            // Builds a fresh instance on each call and stores the id as given.
            QuestMapIconImageSetting setting = ScriptableObject.CreateInstance<QuestMapIconImageSetting>();
            setting.resourceId = resourceId;

            return setting;
        }

        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.QuestMapIcon;
        }

        protected override string GetAssetBundleName()
        {
            return QuestMapImageConfig.GetQuestMapBundleName(resourceId);
        }

        protected override string GetAssetName()
        {
            return QuestMapImageConfig.GetQuestMapAssetName(resourceId);
        }
    }
}
