/*
 * Maps an action effect resource id and its effect type to the asset bundle and asset names used
 * to load it. Support and Exploration effects each share one common bundle, and the asset name
 * picks the effect inside it. General, and any other value, gets a bundle per resource id.
 */
using System;

namespace Gemini.Config
{
    public static class ActionEffectConfig
    {
        public enum EffectType
        {
            General,     // 戦闘時の演出
            Support,     // サポート戦闘時の演出
            Exploration, // 探索時の演出
        }

        public static int ActionEffectCacheCapacity = 20;

        public static string GetAssetBundleName(string resourceId, EffectType effectType)
        {
            switch (effectType)
            {
                case EffectType.Support: return "action_effect_data/common_support.ab";
                case EffectType.Exploration: return "action_effect_data/common_exploration.ab";
                // Only this bundle name is lowercased; GetAssetName keeps the id's case. A null
                // resourceId throws on ToLower here.
                default: return "action_effect_data/" + resourceId.ToLower() + ".asset.ab";
            }
        }

        public static string GetAssetName(string resourceId, EffectType effectType)
        {
            switch (effectType)
            {
                case EffectType.Support: return "assets/action/actioneffectdata/common_support/" + resourceId + ".asset";
                case EffectType.Exploration: return "assets/action/actioneffectdata/common_exploration/" + resourceId + ".asset";
                default: return "assets/action/actioneffectdata/" + resourceId + ".asset";
            }
        }
    }
}
