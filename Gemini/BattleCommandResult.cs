/*
 * Turns a command result entity into per-unit, per-step results that drive battle animations and
 * number pop-ups. Each StepResult is built either from a CommandStepEffect (the ability path) or
 * from an EndEffectResult (the normal-command path). The results are held in a list ordered by
 * zero-based Step and then OrderNumber. After construction, CommonInit classifies each step into a
 * display number type and sums damage, hits and attacks for the combined total display.
 * Status-effect queries split the ordered list at the first damage or heal step, giving the
 * effects shown before and after the hit.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
    /// <summary>
    /// 指令実行結果データ
    /// </summary>
    public class BattleCommandResult
    {
        /// <summary>
        /// 指令実行後の結果
        /// </summary>
        public enum EffectType
        {
            /// <summary>
            /// Damage covers the four damage medal types mapped in GetEffectType, while Heal and
            /// StatusEffect control IsPlayEffect and the before/after status-effect split.
            /// </summary>
            Damage,
            Heal,
            StatusEffect,
            Other
        }

        /// <summary>
        /// キャラクター個別の実行結果
        /// </summary>
        public class StepResult : IComparable<StepResult>
        {
            /// <summary>
            /// Set only when the ability-path constructor receives a non-null owner, so it is null
            /// for normal-command results.
            /// </summary>
            public BattleCommandResult CommandResult { get; private set; }

            /// <summary>エフェクト種別</summary>
            public EffectType EffectType { get; set; }

            /// <summary>ステップ数</summary>
            public int Step { get; private set; }

            /// <summary>ステップ内順番</summary>
            public int OrderNumber { get; private set; }

            /// <summary>攻撃してきた？攻撃された？キャラクター</summary>
            public BattleUnit Unit { get; private set; }

            /// <summary>ダメージ適用後のHP？</summary>
            public long HP { get; set; }

            /// <summary>HP最大値</summary>
            public long MaxHP { get; set; }

            /// <summary>適用後のバーストゲージ</summary>
            public long BurstGage { get; set; }

            /// <summary>実効ダメージ</summary>
            public long EffectedValue { get; set; }

            /// <summary>指令実行前後のHP差分</summary>
            public long HpDelta { get; set; }

            /// <summary>新規付与されたバフ・デバフ</summary>
            public BattleStatusEffectEntity NewStatusEffect { get; set; }

            /// <summary>カットインやマイナス影響を受けた時の状態</summary>
            public BattleUnitReactions.Type Reaction { get; set; }

            /// <summary>
            /// The ability-path constructor replaces this with the unit status list, so the empty
            /// list remains only on normal-command results.
            /// </summary>
            public List<BattleStatusEffectEntity> StatusEffects = new List<BattleStatusEffectEntity>();

            /// <summary>指令が成功したか</summary>
            public BattleCommandResultState ResultState { get; set; }
            public bool IsSuccess
            {
                get
                {
                    // Every state other than Miss counts as success, so Resisted and
                    // AbsorbedDamage steps still pass the IsSuccess filters in HasStatusEffect and
                    // MakeStatusEffectList.
                    return (int)ResultState != (int)BattleCommandResultState.Miss;
                }
            }

            /// <summary>
            /// CommonInit assigns this from GetNumberType, so results appended later through
            /// AddStepResult keep the default.
            /// </summary>
            public BattleNumberImage.NumberType NumberType { get; set; }

            /// <summary>
            /// Compares Step first and OrderNumber second for List.Sort, e.g. (Step 0, Order 3)
            /// sorts before (Step 1, Order 0).
            /// </summary>
            public int CompareTo(StepResult r)
            {
                var step = Step.CompareTo(r.Step);
                return step == 0 ? OrderNumber.CompareTo(r.OrderNumber) : step;
            }

            /// <summary>
            /// 実行結果の作成（アビリティ発動時）
            /// </summary>
            /// <param name="unit"></param>
            /// <param name="stepEffect"></param>
            public StepResult(BattleUnit unit, BattleCommandResultEntity.CommandStepEffect stepEffect, BattleCommandResult commandResult = null)
            {
                if (commandResult != null)
                {
                    CommandResult = commandResult;
                }
                EffectType = GetEffectType(stepEffect.EffectType);
                // A server step of 1 becomes 0, so GetStepResults(0) returns the first step.
                Step = stepEffect.Step - 1; // ルール発動ステップ数に合わせるためにゼロベースにする
                OrderNumber = stepEffect.OrderNumber;
                Unit = unit;
                HP = stepEffect.StepUnitStatus.CurrentHitPoint.Value;
                MaxHP = stepEffect.StepUnitStatus.MaxHitPoint.Value;
                BurstGage = stepEffect.StepUnitStatus.BurstGage.Value;
                StatusEffects = stepEffect.StepUnitStatus.StatusEffects;
                // Positive for heals and negative for damage: Heal 0 with Damage 250 gives -250,
                // and CommonInit adds that to TotalDamage.
                EffectedValue = stepEffect.Heal - stepEffect.Damage;
                HpDelta = stepEffect.HpDelta;
                // Only the first newly applied effect is kept. MakeStatusEffectList reads its
                // SubType, and a null here excludes the step from those lists.
                NewStatusEffect = stepEffect.StatusEffects.FirstOrDefault();
                // MaxHP has just been copied from the step status, so the BigDamage threshold in
                // GetReactionType uses that reported maximum.
                Reaction = GetReactionType(stepEffect, MaxHP);
                ResultState = stepEffect.CommandState;

                IsPlayEffect();
            }

            /// <summary>
            /// 通常指令発動時
            /// </summary>
            /// <param name="effectType"></param>
            /// <param name="unit"></param>
            /// <param name="effect"></param>
            /// <param name="burstGage"></param>
            /// <param name="reaction"></param>
            public StepResult(EffectType effectType, BattleUnit unit, EndEffectResult effect, long burstGage, BattleUnitReactions.Type reaction)
            {
                EffectType = effectType;
                // Normal-command results carry no step sequence, so both sort keys are zero and
                // they share step 0 with ability steps that also have order 0.
                Step = 0;
                OrderNumber = 0;
                Unit = unit;
                HP = effect.Hp.Value;
                MaxHP = Unit.MaxHp;
                BurstGage = burstGage;
                EffectedValue = effect.EffectedValue.Value;
                HpDelta = effect.HpDelta.Value;
                // Zero or negative HP overrides the passed reaction with Death.
                Reaction = HP <= 0 ? BattleUnitReactions.Type.Death : reaction;

                switch (effectType)
                {
                    case EffectType.Damage:
                        // Damage that lowered HP is a Hit. A zero or positive HpDelta becomes
                        // AbsorbedDamage, which GetNumberType shows as NoDamage and CommonInit
                        // still counts as both a hit and an attack.
                        ResultState = HpDelta < 0 ? BattleCommandResultState.Hit : BattleCommandResultState.AbsorbedDamage;
                        break;
                    case EffectType.Heal:
                        ResultState = BattleCommandResultState.Hit;
                        break;
                    default:
                        // StatusEffect and Other results on this path are marked Miss, so
                        // IsSuccess is false for them.
                        ResultState = BattleCommandResultState.Miss;
                        break;
                }
            }

            /// <summary>
            /// エフェクトを再生するかどうか
            /// </summary>
            /// <returns></returns>
            public bool IsPlayEffect()
            {
                // Damage always returns true, Heal returns true only with a positive
                // EffectedValue, and every other type returns false; a heal of 0 therefore gets
                // NumberType None.
                var effecting = (this.EffectType == EffectType.Heal);
                if(this.EffectType != EffectType.Damage && !effecting)
                {
                    return false;
                }

                if(effecting && this.EffectedValue <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Groups the status-effect subtypes applied to one unit for the before/after status
        /// animation.
        /// </summary>
        public class StatusEffect
        {
            public BattleUnit unit;

            public List<BattleStatusEffectSubType> statusEffects = new List<BattleStatusEffectSubType>();

            public void Add(BattleStatusEffectSubType x)
            {
                // A linear scan skips subtypes already present, so the list keeps first-seen order
                // without duplicates.
                if(statusEffects.All(y => x != y))
                {
                    statusEffects.Add(x);
                }
            }

            public void Add(IEnumerable<BattleStatusEffectSubType> xs)
            {
                foreach(var x in xs)
                {
                    Add(x);
                }
            }
        }

        /// <summary>結果メインターゲット</summary>
        public BattleUnit MainTarget { get; private set; }

        /// <summary>結果表示数値の総合表示フラグ</summary>
        public bool IsShowTotalImage { get; set; }

        /// <summary>結果表示数値の総合済みフラグ</summary>
        public bool IsDisplayedTotalImage { get; set; }

        /// <summary>総合ダメージ</summary>
        public long TotalDamage { get; private set; }

        /// <summary>総合ヒット数</summary>
        public int TotalHit { get; private set; }

        /// <summary>総攻撃数（ミス・レジスト含む）</summary>
        public int AttackCount { get; private set; }

        /// <summary>指令者がキャラクター</summary>
        public bool IsUnitComand { get; private set; }

        /// <summary>使用した指令</summary>
        public MedalEntity UsedMedal { get; private set; }

        /// <summary> 最初に行われたアクションの Step</summary>
        public int FirstStep
        {
            get
            {
                // Returns -1 when empty, which lies outside the zero-based step range, so callers
                // can tell that no steps exist.
                if (!stepResults.Any())
                {
                    return -1;
                }
                return stepResults.Min(s => s.Step);
            }
        }

        /// <summary> 最後に行われたアクションの Step</summary>
        public int LastStep
        {
            get
            {
                if (!stepResults.Any())
                {
                    return -1;
                }
                return stepResults.Max(s => s.Step);
            }
        }

        public StepResult LastDamageStep
        {
            get
            {
                // Depends on sort order: it returns the damage step with the highest Step and
                // OrderNumber, or null when there is none.
                return stepResults.LastOrDefault(x => x.EffectType == EffectType.Damage);
            }
        }

        /// <summary>
        /// The entity constructor sorts this list. The IEnumerable constructor keeps the caller's
        /// order, and AddStepResult re-sorts after each append.
        /// </summary>
        private List<StepResult> stepResults = new List<StepResult>();

        /// <summary>
        /// 該当のステップの実行結果を取得
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public IEnumerable<StepResult> GetStepResults(int step)
        {
            // A lazy filter over the live list, so results added later through AddStepResult
            // appear when the sequence is enumerated again.
            return stepResults.Where(s => s.Step == step);
        }

        public IEnumerable<StepResult> GetAllStepResults()
        {
            // Returns the internal list itself rather than a copy.
            return stepResults;
        }

        public void AddStepResult(StepResult stepResult)
        {
            stepResults.Add(stepResult);
            // Sorting after each append keeps the order that LastDamageStep and the
            // TakeWhile/SkipWhile splits rely on. List.Sort is not stable, so steps with equal
            // Step and OrderNumber may swap places.
            stepResults.Sort();
        }

        /// <summary>
        /// ステータスの変更があったか
        /// 演出を再生しないといけないかどうか判定する為に使用
        /// </summary>
        public bool HasStatusEffect
        {
            // Only StatusEffect steps whose state is not Miss count.
            get { return stepResults.Any(r => r.EffectType == EffectType.StatusEffect && r.IsSuccess); }
        }

        /// <summary>
        /// ステータスの変化の演出のために
        /// 最後のダメージを受けるまでの、付与された効果を抽出する
        /// </summary>
        /// <returns></returns>
        public List<StatusEffect> GetPrevStatusEffects()
        {
            // TakeWhile stops at the first Damage or Heal step in sorted order. If there is none,
            // every step is included here and GetPostStatusEffects returns an empty list.
            return MakeStatusEffectList(stepResults.TakeWhile(r => r.EffectType != EffectType.Damage && r.EffectType != EffectType.Heal));
        }

        //ステータスの変化の演出のために
        //最後のダメージを受けた後に、付与された効果を抽出する
        //即時エフェクトで行動不能になった時などにも使用
        public List<StatusEffect> GetPostStatusEffects()
        {
            // SkipWhile starts at that first Damage or Heal step and keeps everything after it;
            // for [Buff, Damage, Debuff], the previous list gets Buff and this list gets Debuff.
            return MakeStatusEffectList(stepResults.SkipWhile(r => r.EffectType != EffectType.Damage && r.EffectType != EffectType.Heal));
        }

        /// <summary>
        /// 渡されたStepResultのリストから、StatusEffectのリストを抽出する
        /// </summary>
        /// <param name="stepResults"></param>
        /// <returns></returns>
        private List<StatusEffect> MakeStatusEffectList(IEnumerable<StepResult> stepResults)
        {
            var result = new List<StatusEffect>();
            // Only successful StatusEffect steps with a new effect contribute, so damage or heal
            // steps in the input are dropped here.
            foreach (var r in stepResults.Where(r => r.EffectType == EffectType.StatusEffect && r.IsSuccess && r.NewStatusEffect != null))
            {
                // Keeps one entry per unit, matched with ==, in the order each unit first appears.
                var targetInfo = result.FirstOrDefault(x => x.unit == r.Unit);
                if (targetInfo == null)
                {
                    targetInfo = new StatusEffect() { unit = r.Unit };
                    result.Add(targetInfo);
                }
                targetInfo.Add(r.NewStatusEffect.SubType());
            }
            return result;
        }

        public BattleCommandResult(IEnumerable<StepResult> stepResults)
        {
            // The sequence is copied into a new list and is not sorted here.
            this.stepResults = stepResults.ToList();
            CommonInit(this.stepResults);
        }

        /// <summary>
        /// 指令実行結果からバトル実行結果生成
        /// </summary>
        /// <param name="commandResultEntity">指令実行結果エンティティ</param>
        /// <param name="battleModel">バトルモデル</param>
        public BattleCommandResult(BattleCommandResultEntity commandResultEntity, BattleModel battleModel)
        {
            // These early returns leave stepResults empty, leave MainTarget and UsedMedal null and
            // skip CommonInit, so the totals stay zero and IsShowTotalImage stays false.
            if (commandResultEntity.AllyUnitEffects.Count == 0 && commandResultEntity.EnemyUnitEffects.Count == 0)
            {
                GeLogger.Warning("executed effect does not exist");
                return;
            }
            if (commandResultEntity.Command.Medal == null)
            {
                GeLogger.Warning("medal does not exist");
                return;
            }
            // Pairs each unit effect, allies before enemies, with each of its step effects,
            // producing one StepResult per pair.
            this.stepResults = commandResultEntity.AllyUnitEffects.Concat(commandResultEntity.EnemyUnitEffects)
                .SelectMany(e => e.StepEffects, (e, s) => new { effect = e, step = s })
                .Select(x =>
                {
                    //超火力などに依存しないように対象はEntityで判定する
                    var unit = battleModel.Units.FirstOrDefault(u => u.Entity == x.effect.TargetUnit);
                    //総合ダメージを表示するために対象を保持しておく
                    if (x.effect.IsMainTarget) MainTarget = unit;
                    return new StepResult(unit, x.step, this);
                }).ToList();

            // Merges ally and enemy steps into one timeline ordered by Step and then OrderNumber.
            stepResults.Sort();

            //使われた指令情報を取っておく（総合表示のため）
            IsUnitComand = commandResultEntity.Command.CommandUserEntity.IsAlly;
            UsedMedal = commandResultEntity.Command.Medal;

            // Runs last so each NumberType reflects the final EffectType, ResultState and
            // EffectedValue.
            CommonInit(stepResults);
        }

        void CommonInit(List<StepResult> stepResults)
        {
            TotalDamage = 0;
            TotalHit = 0;
            AttackCount = 0;
            IsShowTotalImage = false;
            IsDisplayedTotalImage = false;

            //指令情報一度に集約処理
            foreach (var stepResult in stepResults)
            {
                // Example: steps classed Negative (-300), NegativeWeak (-200) and Miss give
                // TotalDamage -500, TotalHit 2 and AttackCount 3. Positive, Resist and None add
                // nothing.
                stepResult.NumberType = GetNumberType(stepResult);
                switch (stepResult.NumberType)
                {
                    case BattleNumberImage.NumberType.Negative:
                    case BattleNumberImage.NumberType.NegativeWeak:
                        TotalDamage += stepResult.EffectedValue;
                        TotalHit++;
                        AttackCount++;
                        break;
                    case BattleNumberImage.NumberType.NoDamage:
                        //レジストはダメージを与えた扱い
                        TotalHit++;
                        AttackCount++;
                        break;
                    case BattleNumberImage.NumberType.Miss:
                        AttackCount++;
                        break;
                }
            }

            //実際に攻撃したが２回以上になるかを保持しておく
            if (AttackCount > 1)
            {
                // A single attack shows no total. Two or more attacks, misses included, enable it.
                this.IsShowTotalImage = true;
            }
        }

        /// <summary>
        /// Sudden, CharDamage, BurstDamage and PreciousDamage map to Damage, PreciousHeal maps to
        /// Heal, BuffDebuff maps to StatusEffect, and anything else maps to Other.
        /// </summary>
        public static EffectType GetEffectType(BattleMedalEffectType medalEffectType)
        {
            switch (medalEffectType)
            {
                case BattleMedalEffectType.Sudden:
                case BattleMedalEffectType.CharDamage:
                case BattleMedalEffectType.BurstDamage:
                case BattleMedalEffectType.PreciousDamage:
                    return EffectType.Damage;
                case BattleMedalEffectType.PreciousHeal:
                    return EffectType.Heal;
                case BattleMedalEffectType.BuffDebuff:
                    return EffectType.StatusEffect;
                default:
                    return EffectType.Other;
            }
        }

        public static BattleUnitReactions.Type GetReactionType(BattleCommandResultEntity.CommandStepEffect stepEffect, long maxHp)
        {
            // Death takes precedence over Miss and over the heal and damage checks.
            if (stepEffect.IsDiedThisEffect)
            {
                return BattleUnitReactions.Type.Death;
            }
            if (stepEffect.CommandState == BattleCommandResultState.Miss)
            {
                return BattleUnitReactions.Type.Miss;
            }
            var gain = stepEffect.Heal - stepEffect.Damage;
            if (gain > 0)
            {
                return BattleUnitReactions.Type.Heal;
            }
            else if (gain < 0)
            {
                // The long is compared as a float. With maxHp 1000, a loss of 600 exceeds 500 and
                // gives BigDamage, while a loss of exactly 500 gives Damage.
                if (-gain > maxHp * 0.5f)
                {
                    return BattleUnitReactions.Type.BigDamage;
                }
                else
                {
                    return BattleUnitReactions.Type.Damage;
                }
            }
            // Reached when heal equals damage, e.g. both 0.
            return BattleUnitReactions.Type.None;
        }

        /// <summary>
        /// 結果表示数値区分
        /// </summary>
        /// <returns>結果表示数値区分</returns>
        private BattleNumberImage.NumberType GetNumberType(StepResult stepResult)
        {
            // StatusEffect and Other results, and heals with a non-positive value, return None
            // before ResultState is checked.
            if (!stepResult.IsPlayEffect())
            {
                return BattleNumberImage.NumberType.None;
            }

            switch (stepResult.ResultState)
            {
                case BattleCommandResultState.Hit:
                    // ダメージを受けたらマイナス表記
                    if (stepResult.EffectType == EffectType.Damage)
                    {
                        return BattleNumberImage.NumberType.Negative;
                    }
                    // 回復したらプラス表記
                    else if (stepResult.EffectType == EffectType.Heal)
                    {
                        return BattleNumberImage.NumberType.Positive;
                    }
                    // 他要因によるダメージは表記しない
                    else
                    {
                        return BattleNumberImage.NumberType.None;
                    }
                case BattleCommandResultState.Vulnerable:
                    // 弱点を突いたらマイナス表記をサイズ変更
                    if (stepResult.EffectType == EffectType.Damage)
                    {
                        return BattleNumberImage.NumberType.NegativeWeak;
                    }
                    // 回復したらプラス表記
                    else if (stepResult.EffectType == EffectType.Heal)
                    {
                        return BattleNumberImage.NumberType.Positive;
                    }
                    // 他要因によるダメージは表記しない
                    else
                    {
                        return BattleNumberImage.NumberType.None;
                    }
                // Unlike NoDamage, Resist is not added to any CommonInit total.
                case BattleCommandResultState.Resisted:
                    return BattleNumberImage.NumberType.Resist;
                case BattleCommandResultState.AbsorbedDamage:
                    return BattleNumberImage.NumberType.NoDamage;
                case BattleCommandResultState.Miss:
                    return BattleNumberImage.NumberType.Miss;
                default:
                    return BattleNumberImage.NumberType.None;
            }
        }
    }
}
