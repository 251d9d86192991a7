/*
 * Wraps one battle command result with what replaying it needs: the unit or guardian that acted,
 * its medal, an optional status effect and up to three loaded action effects. The constructors
 * fill these from a server result entity or from a ready result. The classification properties
 * derive the command kind from which of these are set, and LoadEffect fills one effect slot
 * asynchronously.
 */
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class BattleCommand
    {
        public BattleCommandResult Result { get; private set; } = null;

        public ActionEffectData Effect { get; private set; } = null;
        public ActionEffectData SubEffect { get; private set; } = null;

        public ActionEffectData ShortEffect { get; private set; } = null;
        public bool HasShortEffect { get { return (null != this.ShortEffect); } }

        public BattleUnit User { get; private set; } = null;
        public BattleGuardian Guardian { get; private set; } = null;

        public MedalEntity Medal { get; private set; } = null;

        public BattleStatusEffectSubType? StatusEffect { get; private set; } = null;

        /// <summary>
        /// A command counts as a medal command only when it is neither a guardian, status-effect
        /// nor fascination command. Medal must therefore be set whenever this is true, since the
        /// skill and burst checks dereference it.
        /// </summary>
        public bool IsMedalCommand { get { return !IsGuardianCommand && !IsStatusEffectCommand && !IsFascinationCommand; } }
        public bool IsSkillMedalCommand { get { return IsMedalCommand && !Medal.IsBurstMedal; } }
        public bool IsBurstMedalCommand { get { return IsMedalCommand && Medal.IsBurstMedal; } }
        /// <summary>
        /// Fascination overrides the guardian kind even when Guardian is set.
        /// </summary>
        public bool IsGuardianCommand { get { return (null != Guardian) && !IsFascinationCommand; } }
        public bool IsStatusEffectCommand { get { return StatusEffect.HasValue; } }
        public bool IsFascinationCommand { get; set; }

        // 同時に演出の再生を行うか
        public bool CanSync(bool isSkipping, bool isSimpleBurstEffect)
        {
            // A burst medal with a short effect syncs under simple burst effects only if skipping,
            // or if its result has no status effect. A skill medal needs only that second
            // condition.
            return ((IsSkillMedalCommand || (isSimpleBurstEffect && IsBurstMedalCommand && HasShortEffect)) && (isSkipping || !Result.HasStatusEffect));
        }

        // 演出の再生を行えるか
        public bool CanPlay
        {
            get
            {
                if (null == this.Effect)
                {
                    return false;
                }

                if (null == this.Result)
                {
                    return false;
                }
                // A negative LastStep blocks playback even with an effect loaded.
                if (this.Result.LastStep < 0)
                {
                    return false;
                }
                return true;
            }
        }

        private long triggerAbilityBurstValue = 0;
        public long TriggerAbilityBurstValue
        {
            get
            {
                return triggerAbilityBurstValue;
            }
            set
            {
                // Capped at 100, so 130 is stored as 100.
                triggerAbilityBurstValue = Math.Min(100L, value);
            }
        }

        public BattleCommand(BattleModel battle, BattleCommandResultEntity resultEntity)
        {
            // A guardian user brings the guardian's burst medal. A unit user is matched by entity
            // reference, so User stays null if no unit matches.
            if (resultEntity.Command.CommandUserEntity.Guardian != null)
            {
                this.Guardian = battle.Guardian;
                this.Medal = battle.Guardian.Entity.BurstMedal;
            }
            else
            {
                this.User = battle.Units.FirstOrDefault(u => u.Entity == resultEntity.Command.CommandUserEntity);
                this.Medal = resultEntity.Command.Medal;
                // Only unit users record the burst increase.
                this.TriggerAbilityBurstValue = resultEntity.AfterBurstIncreaseValue;
            }
            this.Result = new BattleCommandResult(resultEntity, battle);
        }

        public BattleCommand(BattleStatusEffectSubType statusEffect, BattleCommandResult result, ActionEffectData effect)
        {
            // Used with a prebuilt result and effect. No user or medal is set, so the command is a
            // status-effect command.
            this.StatusEffect = statusEffect;
            this.Result = result;
            this.Effect = effect;
        }

        public BattleCommand(BattleStatusEffectSubType statusEffect, BattleModel battle, BattleCommandResultEntity resultEntity)
        {
            this.StatusEffect = statusEffect;
            if (resultEntity.Command.CommandUserEntity.Guardian != null)
            {
                this.Guardian = battle.Guardian;
                this.Medal = battle.Guardian.Entity.BurstMedal;
            }
            else
            {
                this.User = battle.Units.FirstOrDefault(u => u.Entity == resultEntity.Command.CommandUserEntity);
                // Unlike the unit branch of the first constructor, no burst increase is recorded
                // here.
                this.Medal = resultEntity.Command.Medal;
            }
            this.IsFascinationCommand = (statusEffect == BattleStatusEffectSubType.Fascination);
            this.Result = new BattleCommandResult(resultEntity, battle);
        }

        public async Task LoadEffect(string effectResourceId, bool isSub = false, bool isSimple = false)
        {
            // An empty id returns early and leaves every effect slot unchanged.
            if (string.IsNullOrEmpty(effectResourceId) == true)
            {
                return;
            }

            ActionEffectData actionEffectData = await ActionEffectSetting.CreateInstance(effectResourceId, Config.ActionEffectConfig.EffectType.General).Load(true);

            // A failed load only logs. Null is still stored below, replacing any earlier effect in
            // that slot.
            if (actionEffectData == null)
            {
                GeServerAgent.Utility.GeLogger.Warning("actionEffectData does not exist");
            }

            // isSub wins over isSimple when both are set.
            if (isSub)
            {
                this.SubEffect = actionEffectData;
            }
            else if (isSimple)
            {
                this.ShortEffect = actionEffectData;
            }
            else
            {
                this.Effect = actionEffectData;
            }
        }
    }
}
