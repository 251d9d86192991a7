/*
 * Describes a skill medal image by icon resource id. BattleMedalImageConfig gives the bundle and
 * asset names that ImageSettingBase loads.
 */
namespace Gemini
{
    using Gemini.Config;
    using Gemini.Resource;
    using System;
    using UnityEngine;

    /// <summary>
    /// Marked Obsolete without a message, so each use produces a compiler warning but still builds.
    /// </summary>
    [Obsolete]
    public class SkillMedalImageSetting : ImageSettingBase
    {
        public string iconResourceId;

        SkillMedalImageSetting()
        {
        }

        /// <summary>
        /// Builds a new instance on each call and stores the id as given.
        /// </summary>
        public static SkillMedalImageSetting CreateInstance(string iconResourceId)
        {
            SkillMedalImageSetting setting = ScriptableObject.CreateInstance<SkillMedalImageSetting>();
            setting.iconResourceId = iconResourceId;

            return setting;
        }

        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.SkillMedal;
        }

        protected override string GetAssetBundleName()
        {
            return BattleMedalImageConfig.GetSkillMedalAssetBundleName(this.iconResourceId);
        }

        protected override string GetAssetName()
        {
            return BattleMedalImageConfig.GetSkillMedalAssetName(this.iconResourceId);
        }
    }
}
