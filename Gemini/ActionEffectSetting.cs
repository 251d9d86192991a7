/*
 * Names an action effect by resource id and effect type, and loads or looks up its
 * ActionEffectData through the ActionEffectManager singleton. CreateInstance fixes both values
 * once. ActionEffectConfig turns them into bundle and asset names each time a load or lookup runs.
 * Load returns null when either name comes back empty and otherwise awaits the manager.
 * GetCachedActionEffect asks the manager by asset name only and loads nothing itself.
 */
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Utility;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class ActionEffectSetting : ScriptableObject
    {
        public string ResourceId { get; private set; }
        public ActionEffectConfig.EffectType EffectType { get; private set; }

        private ActionEffectSetting() { }

        public static ActionEffectSetting CreateInstance(string resourceId, ActionEffectConfig.EffectType effectType = ActionEffectConfig.EffectType.General)
        {
            var instance = ScriptableObject.CreateInstance<ActionEffectSetting>();
            instance.ResourceId = resourceId;
            instance.EffectType = effectType;
            return instance;
        }

        /// <summary>
        /// The lookup key is the asset name alone, so the same resource id with a different effect
        /// type gives a different key.
        /// </summary>
        public ActionEffectData GetCachedActionEffect()
        {
            return SingletonMonoBehaviour<ActionEffectManager>.Instance.GetActionEffect(GetAssetName());
        }

        private string GetAssetBundleName()
        {
            return ActionEffectConfig.GetAssetBundleName(ResourceId, EffectType);
        }

        private string GetAssetName()
        {
            return ActionEffectConfig.GetAssetName(ResourceId, EffectType);
        }

        /// <summary>
        /// unloadAssetBundle is only forwarded on the full-effect path; the settings-only path
        /// always passes false to the manager.
        /// </summary>
        public async Task<ActionEffectData> Load(bool unloadAssetBundle = true, bool containEffect = true)
        {
            try
            {
                var assetBundleName = GetAssetBundleName();
                // Empty names end the load with null instead of an exception, so callers must
                // check the result for null.
                if (string.IsNullOrEmpty(assetBundleName))
                {
                    return null;
                }
                var assetName = GetAssetName();
                if (string.IsNullOrEmpty(assetName))
                {
                    return null;
                }
                // Without its effect only the settings are read: the effect cache and shader fixing
                // are skipped and the bundle stays loaded for the caller, which unloads it.
                if (!containEffect)
                {
                    return await SingletonMonoBehaviour<ActionEffectManager>.Instance.LoadFromAssetBundle<ActionEffectData>(assetBundleName, assetName, false);
                }
                return await SingletonMonoBehaviour<ActionEffectManager>.Instance.LoadActionEffect(assetBundleName, assetName, unloadAssetBundle);
            }
            catch (Exception e)
            {
                // Errors from either manager call are logged here and rethrown to the awaiting
                // caller.
                GeLogger.Error(e);
                throw;
            }
        }
    }
}
