/*
 * Turns a server-computed battle turn into an ordered list of playable BattleCommands and picks
 * the next battle logic state. InitAsync stores the ComputedResult, then adds commands for player
 * results followed by enemy results. It then projects each unit's HP, burst gauge and status
 * effects past those results through UnitStatus to learn whether either side has been wiped out.
 * Only when no command has a guardian and both sides still have a living unit does it append
 * turn-end heal and poison commands, then status-triggered ally and enemy commands. Next comes
 * from the battle context's win and lose checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using static GeServerAgent.Model.Service.BattleService;

namespace Gemini
{
    public class BattleComputedResult
    {
        /// <summary>
        /// Mutable per-unit snapshot, seeded from a BattleUnit and replayed over command results
        /// and turn-end effects to predict the unit's state.
        /// </summary>
        class UnitStatus
        {
            public BattleUnit Unit;

            public long Hp;

            public long BurstGage;

            public List<BattleStatusEffectEntity> StatusEffects = new();

            public IEnumerable<BattleStatusEffectEntity> FindStatusEffects(
                BattleStatusEffect e) => StatusEffects.Where(s => s.Status == e);

            /// <summary>
            /// Adds the effect's HpDelta to Hp and clamps to 0..MaxHp, keeping the new Hp on the
            /// snapshot so several effects on one unit accumulate. Example: Hp 30 with delta -50
            /// becomes 0, so the step's reaction is Death instead of the one passed in.
            /// </summary>
            public BattleCommandResult.StepResult MakeStep(BattleCommandResult.EffectType effectType, EndEffectResult eResust, BattleUnitReactions.Type reaction)
            {
                Hp += eResust.HpDelta.Value;
                if (Hp < 0)
                    Hp = 0;
                else if (Hp > Unit.MaxHp)
                    Hp = Unit.MaxHp;

                return new BattleCommandResult.StepResult(
                    effectType,
                    Unit,
                    eResust,
                    BurstGage,
                    Hp > 0 ? reaction : BattleUnitReactions.Type.Death
                    );
            }

            /// <summary>
            /// A null result list leaves the snapshot unchanged, so a side with no command results
            /// does not affect the projection.
            /// </summary>
            public UnitStatus Apply(IEnumerable<BattleCommandResultEntity> es)
            {
                if (es is null)
                    return this;

                foreach (var e in es)
                    Apply(e);

                return this;
            }

            public UnitStatus Apply(BattleCommandResultEntity e)
            {
                // Takes the first effect aimed at this unit from the ally list, then the enemy
                // list, and keeps only its last step's status. That status replaces the snapshot's
                // values rather than adding to them, so a later command result overrides an
                // earlier one.
                var effect = e.AllyUnitEffects.Concat(e.EnemyUnitEffects)
                    .FirstOrDefault(x => x.TargetUnit == Unit.Entity);
                var damage = effect?.StepEffects.LastOrDefault()?.StepUnitStatus;
                if (damage != null)
                {
                    Hp = damage.CurrentHitPoint.Value;
                    BurstGage = damage.BurstGage.Value;
                    StatusEffects = damage.StatusEffects;
                }

                return this;
            }
        }

        public BattleLogicState Next { get; private set; }

        public List<BattleCommand> Commands { get; private set; } = new();

        private ComputedResult result;

        public ComputedResult Result => result;

        public BattleLinkType LinkType => result.LinkType;

        public IEnumerable<StageUnitEntity> SubstituteUnits => result.SubstituteUnits;

        public BattleFormationEntity NewFormation => result.NewFormation;

        /// <summary>
        /// False as soon as any command has a guardian; turn-end effects are then skipped.
        /// </summary>
        public bool GoToNextTurn => !Commands.Any(c => c.Guardian != null);

        /// <summary>
        /// Must be awaited before Commands or Next are read, since both are filled here.
        /// </summary>
        public async Task InitAsync(BattleModel battleModel, ComputedResult computedResult)
        {
            result = computedResult;

            if (computedResult.PlayerCommandResults != null)
            {
                foreach (var resultEntity in computedResult.PlayerCommandResults)
                {
                    var battleCommand = new BattleCommand(battleModel, resultEntity);
                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.EffectResourceId, false, false);

                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.SubEffectResourceId, true, false);

                    // Only player commands load the short effect; enemy commands load just the
                    // main and sub effects.
                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.ShortEffectResourceId, false, true);

                    Commands.Add(battleCommand);
                }
            }

            if (computedResult.EnemyCommandResults != null)
            {
                foreach (var resultEntity in computedResult.EnemyCommandResults)
                {
                    var battleCommand = new BattleCommand(battleModel, resultEntity);
                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.EffectResourceId, false, false);

                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.SubEffectResourceId, true, false);

                    Commands.Add(battleCommand);
                }
            }

            // Starts from the model's current unit values, then applies player results before
            // enemy results, matching the order the commands were queued.
            var afterFactStatuses = battleModel.Units.Select(u =>
                    new UnitStatus {Unit = u, Hp = u.HP, BurstGage = u.BurstGage, StatusEffects = u.StatusEffects})
                .Select(u => u.Apply(computedResult.PlayerCommandResults))
                .Select(u => u.Apply(computedResult.EnemyCommandResults)).ToList();

            // Allies are ignored, so this is true when every enemy has Hp 0 or less, and also when
            // there are no enemy units. The next line does the same for allies.
            var enemyAllDie = afterFactStatuses.All(u => u.Unit.Index.IsEnemy || u.Hp <= 0);
            var playerAllDie = afterFactStatuses.All(u => u.Unit.Index.IsAlly || u.Hp <= 0);

            if (GoToNextTurn && (!playerAllDie && !enemyAllDie))
            {
                {
                    var endEffects = computedResult.EndEffects;
                    // The query is deferred, so MakeStep, which changes the snapshot's Hp, runs
                    // only when the sequence is enumerated. The heal block is built before the
                    // poison block, so heal steps that are enumerated first are counted before
                    // poison damage.
                    var stepResults = afterFactStatuses.Where(
                            u => endEffects.Any(e => e.StageUnit.Key == u.Unit.Entity.Key))
                        .SelectMany(u =>
                            endEffects.First(e => e.StageUnit.Key == u.Unit.Entity.Key).Result
                                .Where(se => se.Effect.Status == BattleStatusEffect.Heal)
                                .Select(se => new {u, se}))
                        .Select(x => x.u.MakeStep(BattleCommandResult.EffectType.Heal, x.se,
                            BattleUnitReactions.Type.Heal));
                    // All heal steps for every unit are grouped into one turn-end command that
                    // uses the shared TurnEndAction resource.
                    var battleCommand = new BattleCommand(BattleStatusEffectSubType.HealTurnEnd,
                        new BattleCommandResult(stepResults), battleModel.Resource.TurnEndAction);
                    Commands.Add(battleCommand);
                }

                {
                    var endEffects = computedResult.EndEffects;
                    // Same projection as the heal block, but keeps only Poison effects and reports
                    // them as damage steps.
                    var stepResults = afterFactStatuses.Where(
                            u => endEffects.Any(e => e.StageUnit.Key == u.Unit.Entity.Key))
                        .SelectMany(u =>
                            endEffects.First(e => e.StageUnit.Key == u.Unit.Entity.Key).Result
                                .Where(se => se.Effect.Status == BattleStatusEffect.Poison)
                                .Select(se => new {u, se}))
                        .Select(x => x.u.MakeStep(BattleCommandResult.EffectType.Damage, x.se,
                            BattleUnitReactions.Type.Damage));
                    var battleCommand = new BattleCommand(BattleStatusEffectSubType.PoisonAndBurningTurnEnd,
                        new BattleCommandResult(stepResults), battleModel.Resource.TurnEndAction);
                    Commands.Add(battleCommand);
                }

                // Status-triggered commands are queued with all ally commands first, then all
                // enemy commands, each loading its main and sub effects.
                foreach (var resultEntity in computedResult.StatusCommandResultsAlly)
                {
                    var battleCommand =
                        new BattleCommand(BattleStatusEffectSubType.EntryTurnEndActionAtTurnStart, battleModel, resultEntity);
                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.EffectResourceId, false, false);

                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.SubEffectResourceId, true, false);

                    Commands.Add(battleCommand);
                }

                foreach (var resultEntity in computedResult.StatusCommandResultsEnemy)
                {
                    var battleCommand =
                        new BattleCommand(BattleStatusEffectSubType.EntryTurnEndActionAtTurnStart, battleModel, resultEntity);
                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.EffectResourceId, false, false);

                    await battleCommand.LoadEffect(
                        resultEntity.Command.Medal.SubEffectResourceId, true, false);

                    Commands.Add(battleCommand);
                }
            }

            
            // The next state is read from the battle context and not from the projected statuses
            // above; win is checked before lose, and the fallback TurnStartAnim continues the
            // battle.
            if (battleModel.Context.IsWin())
            {
                Next = BattleLogicState.Win;
            }
            else if (battleModel.Context.IsLose())
            {
                Next = BattleLogicState.Lose;
            }
            else
            {
                Next = BattleLogicState.TurnStartAnim;
            }
        }
    }
}
