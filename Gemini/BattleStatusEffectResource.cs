/*
 * Preloads, for every value of the battle status effect subtype enum, a piece of support action
 * effect data and a system sound clip, and keeps them in a dictionary so battle code can fetch
 * both with Find. LoadAsync opens one support-effect asset bundle, awaits each subtype's load one
 * after another in enum order, then unloads the bundle. LoadResourceAsync gets two string ids from
 * parallel switch tables, GetActionEffectId and GetSeId, and loads only the ids that are
 * non-empty. Find returns entries only after LoadAsync has run.
 */
using System.Collections.Generic;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using System.Threading.Tasks;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.Config;

namespace Gemini
{
    public class BattleStatusEffectResource
    {
        /// <summary>
        /// Pair of assets for one subtype; either field stays null when its id table gives an empty
        /// string for that subtype.
        /// </summary>
        public class Resource
        {
            public ActionEffectData data;
            public AudioClip clip;
        }
        /// <summary>
        /// Filled only by LoadResourceAsync, with one entry per enum value once LoadAsync
        /// completes; a second LoadAsync overwrites entries instead of failing on duplicate keys.
        /// </summary>
        Dictionary<BattleStatusEffectSubType, Resource> dict = new Dictionary<BattleStatusEffectSubType, Resource>();

        /// <summary>
        /// TryGetValue leaves res null on a miss, so an unknown or not-yet-loaded subtype yields
        /// null rather than an exception.
        /// </summary>
        public Resource Find(BattleStatusEffectSubType statusEffect)
        {
            Resource res;
            dict.TryGetValue(statusEffect, out res);
            return res;
        }

        /// <summary>
        /// The bundle is loaded before the loop and unloaded only after every subtype has been
        /// awaited, so each effect load runs while the bundle is open.
        /// </summary>
        public async Task LoadAsync()
        {
            // The bundle name depends only on the support effect type, not on any particular
            // effect id, so one bundle serves every subtype.
            var assetBundleName = ActionEffectConfig.GetAssetBundleName("", ActionEffectConfig.EffectType.Support);
            await ActionEffectManager.Instance.LoadAssetBundle(assetBundleName);

            // Enum.GetValues covers every declared value, including ones with no case in either
            // table; those still get an entry whose fields are both null. Each await finishes
            // before the next subtype starts, so loads never overlap.
            foreach (BattleStatusEffectSubType type in System.Enum.GetValues(typeof(BattleStatusEffectSubType)))
            {
                await LoadResourceAsync(type);
            }
            // Runs after the last subtype's effect data has been awaited; moving it into or before
            // the loop would unload the bundle while later loads still need it.
            ActionEffectManager.Instance.UnloadAssetBundle(assetBundleName, true);
        }

        /// <summary>
        /// Builds one Resource and always stores it, even when both ids are empty, so after
        /// LoadAsync Find returns a non-null Resource for every enum value.
        /// </summary>
        async Task LoadResourceAsync(BattleStatusEffectSubType statusEffect)
        {
            var res = new Resource();

            var actionEffectId = GetActionEffectId(statusEffect);
            if (!string.IsNullOrEmpty(actionEffectId))
            {
                // The effect id and the Support type together pick the setting; the awaited result
                // of Load becomes the data field.
                var data = await ActionEffectSetting.CreateInstance(actionEffectId, ActionEffectConfig.EffectType.Support).Load(containEffect: false);
                res.data = data;
            }

            var seId = GetSeId(statusEffect);
            if (!string.IsNullOrEmpty(seId))
            {
                // The sound is fetched synchronously here, unlike the awaited effect load above.
                res.clip = AudioManager.Instance.LoadSystemSe(seId);
            }

            // Indexer assignment adds or replaces, so repeated loads for the same subtype leave
            // one entry.
            dict[statusEffect] = res;
        }

        /// <summary>
        /// Maps a subtype to its support effect id; several subtypes share one id, e.g. all eight
        /// StatusUp_ values give "support_buff_05", and HpDrain and GoodStatus_HealByDamage both
        /// give "support_buff_02".
        /// </summary>
        string GetActionEffectId(BattleStatusEffectSubType statusEffect)
        {
            switch (statusEffect)
            {
                //BattleAppearance 1
                case BattleStatusEffectSubType.GoodStatus_Fast: return "support_state_02";
                case BattleStatusEffectSubType.GoodStatus_StatusEffect: return "support_other_03";
                case BattleStatusEffectSubType.GoodStatus_AllDown: return "support_state_01";
                case BattleStatusEffectSubType.GoodStatus_AutoRestore: return "support_other_02";
                case BattleStatusEffectSubType.GoodStatus_DamageDrainHp: return "support_other_01";
                case BattleStatusEffectSubType.GoodStatus_OwnSideAllDeath: return "support_buff_06";
                case BattleStatusEffectSubType.GoodStatus_OppositeSideAllDeath: return "support_buff_07";
                case BattleStatusEffectSubType.AbnormalStatus_Slow: return "support_state_20";

                //BattleAppearance 2
                case BattleStatusEffectSubType.StatusUp_ATK:
                case BattleStatusEffectSubType.StatusUp_DEF:
                case BattleStatusEffectSubType.StatusUp_MAT:
                case BattleStatusEffectSubType.StatusUp_MDF:
                case BattleStatusEffectSubType.StatusUp_ResElmFire:
                case BattleStatusEffectSubType.StatusUp_ResElmIce:
                case BattleStatusEffectSubType.StatusUp_ResElmLightning:
                case BattleStatusEffectSubType.StatusUp_ResElmWind:
                    return "support_buff_05";

                //BattleAppearance 3
                case BattleStatusEffectSubType.AbnormalStatus_Fired_State:
                case BattleStatusEffectSubType.AbnormalStatus_Frozen_State:
                case BattleStatusEffectSubType.AbnormalStatus_Paralysis_State:
                case BattleStatusEffectSubType.AbnormalStatus_Wind_State:
                    return "support_state_04_01";

                //BattleAppearance 4
                case BattleStatusEffectSubType.Shield:
                case BattleStatusEffectSubType.Invincible:
                case BattleStatusEffectSubType.CheerTillEndBattle_ability:
                case BattleStatusEffectSubType.AbilityUpByBattleScene:
                    return "support_state_11";

                case BattleStatusEffectSubType.UpCheerByStage_ability:
                    return "support_state_14";

                //BattleAppearance 5
                case BattleStatusEffectSubType.Confusion_Status:
                    return "support_state_03";

                //BattleAppearance 6
                case BattleStatusEffectSubType.HpDrain:
                    return "support_buff_02";

                case BattleStatusEffectSubType.HpDrain_debuff:
                    return "support_debuff_02";

                case BattleStatusEffectSubType.Berserk:
                    return "support_buff_03";

                case BattleStatusEffectSubType.Berserk_debuff:
                    return "support_debuff_03";

                case BattleStatusEffectSubType.GoodStatus_HealByDamage:
                    return "support_buff_02";

                case BattleStatusEffectSubType.GoodStatus_HealByDamage_debuff:
                    return "support_debuff_02";

                case BattleStatusEffectSubType.ChangeToAbilityGenre_drink: return "support_buff_09";
                case BattleStatusEffectSubType.ChangeToAbilityGenre_poison: return "support_buff_10";

                //Turn
                case BattleStatusEffectSubType.Turn_HpContinuousRecovery:
                case BattleStatusEffectSubType.Turn_MpContinuousRecovery:
                    // The two continuous-recovery subtypes get no effect data but still get a
                    // sound from GetSeId, so their Resource has a null data and a non-null clip.
                    return "";

                //BattleAppearance 8
                //ability_up
                case BattleStatusEffectSubType.Ability_ATK_UP:
                case BattleStatusEffectSubType.Ability_DEF_UP:
                case BattleStatusEffectSubType.Ability_MAT_UP:
                case BattleStatusEffectSubType.Ability_MDF_UP:
                case BattleStatusEffectSubType.Ability_ResElmFire_UP:
                case BattleStatusEffectSubType.Ability_ResElmIce_UP:
                case BattleStatusEffectSubType.Ability_ResElmLightning_UP:
                case BattleStatusEffectSubType.Ability_ResElmWind_UP:
                    return "support_buff_04";

                case BattleStatusEffectSubType.Ability_ResAblTypeA_UP: return "support_state_05";
                case BattleStatusEffectSubType.Ability_ResAblTypeB_UP: return "support_state_06";
                case BattleStatusEffectSubType.Ability_ResAblTypeC_UP: return "support_state_07";
                case BattleStatusEffectSubType.Ability_ResAblTypeD_UP: return "support_state_08";
                case BattleStatusEffectSubType.Ability_ResAblTypeE_UP: return "support_state_09";
                case BattleStatusEffectSubType.Ability_ResAblTypeF_UP: return "support_state_10";
            }
            // Any subtype without a case falls through here, which leaves data null for it.
            return "";
        }

        /// <summary>
        /// Parallel table to GetActionEffectId with the same grouping of subtypes; several
        /// unrelated groups share one sound id, e.g. "se_533" serves HpDrain, Berserk,
        /// GoodStatus_HealByDamage and the two Turn_ recoveries.
        /// </summary>
        string GetSeId(BattleStatusEffectSubType statusEffect)
        {
            switch (statusEffect)
            {
                //BattleAppearance 1
                case BattleStatusEffectSubType.GoodStatus_Fast: return "se_538";
                case BattleStatusEffectSubType.GoodStatus_StatusEffect: return "se_535";
                case BattleStatusEffectSubType.GoodStatus_AllDown: return "se_537";
                case BattleStatusEffectSubType.GoodStatus_AutoRestore: return "se_536";
                case BattleStatusEffectSubType.GoodStatus_DamageDrainHp: return "se_535";
                case BattleStatusEffectSubType.GoodStatus_OwnSideAllDeath: return "se_533";
                case BattleStatusEffectSubType.GoodStatus_OppositeSideAllDeath: return "se_533";
                case BattleStatusEffectSubType.AbnormalStatus_Slow: return "se_537";

                //BattleAppearance 2
                case BattleStatusEffectSubType.StatusUp_ATK:
                case BattleStatusEffectSubType.StatusUp_DEF:
                case BattleStatusEffectSubType.StatusUp_MAT:
                case BattleStatusEffectSubType.StatusUp_MDF:
                case BattleStatusEffectSubType.StatusUp_ResElmFire:
                case BattleStatusEffectSubType.StatusUp_ResElmIce:
                case BattleStatusEffectSubType.StatusUp_ResElmLightning:
                case BattleStatusEffectSubType.StatusUp_ResElmWind:
                    return "se_536";

                //BattleAppearance 3
                case BattleStatusEffectSubType.AbnormalStatus_Fired_State:
                case BattleStatusEffectSubType.AbnormalStatus_Frozen_State:
                case BattleStatusEffectSubType.AbnormalStatus_Paralysis_State:
                case BattleStatusEffectSubType.AbnormalStatus_Wind_State:
                    return "se_538";

                //BattleAppearance 4
                case BattleStatusEffectSubType.Shield:
                case BattleStatusEffectSubType.Invincible:
                case BattleStatusEffectSubType.CheerTillEndBattle_ability:
                case BattleStatusEffectSubType.AbilityUpByBattleScene:
                    return "se_540";

                case BattleStatusEffectSubType.UpCheerByStage_ability:
                    return "se_540";

                //BattleAppearance 5
                case BattleStatusEffectSubType.Confusion_Status:
                    return "se_539";

                //BattleAppearance 6
                case BattleStatusEffectSubType.HpDrain:
                    return "se_533";

                case BattleStatusEffectSubType.HpDrain_debuff:
                    return "se_534";

                case BattleStatusEffectSubType.Berserk:
                    return "se_533";

                case BattleStatusEffectSubType.Berserk_debuff:
                    return "se_534";

                case BattleStatusEffectSubType.GoodStatus_HealByDamage:
                    return "se_533";

                case BattleStatusEffectSubType.GoodStatus_HealByDamage_debuff:
                    return "se_534";

                case BattleStatusEffectSubType.ChangeToAbilityGenre_drink: return "se_548";
                case BattleStatusEffectSubType.ChangeToAbilityGenre_poison: return "se_548";

                //Turn
                case BattleStatusEffectSubType.Turn_HpContinuousRecovery:
                case BattleStatusEffectSubType.Turn_MpContinuousRecovery:
                    return "se_533";

                //BattleAppearance 8
                //ability_up
                case BattleStatusEffectSubType.Ability_ATK_UP:
                case BattleStatusEffectSubType.Ability_DEF_UP:
                case BattleStatusEffectSubType.Ability_MAT_UP:
                case BattleStatusEffectSubType.Ability_MDF_UP:
                case BattleStatusEffectSubType.Ability_ResElmFire_UP:
                case BattleStatusEffectSubType.Ability_ResElmIce_UP:
                case BattleStatusEffectSubType.Ability_ResElmLightning_UP:
                case BattleStatusEffectSubType.Ability_ResElmWind_UP:
                    return "support_buff_04";

                case BattleStatusEffectSubType.Ability_ResAblTypeA_UP: return "se_538";
                case BattleStatusEffectSubType.Ability_ResAblTypeB_UP: return "se_538";
                case BattleStatusEffectSubType.Ability_ResAblTypeC_UP: return "se_538";
                case BattleStatusEffectSubType.Ability_ResAblTypeD_UP: return "se_538";
                case BattleStatusEffectSubType.Ability_ResAblTypeE_UP: return "se_538";
                case BattleStatusEffectSubType.Ability_ResAblTypeF_UP: return "se_538";
            }
            // Unlisted subtypes get no sound, so clip stays null in their Resource.
            return "";
        }
    }
}
