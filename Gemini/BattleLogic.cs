/*
 * Runs a battle scene as a state machine. Subscriptions on BattleModel.OnState and other streams
 * move the battle from load completion through Standby, Command, Compute and Action, then on to
 * Win, Lose, Return or Exit. A command list can come from the player, from auto battle, or be
 * empty when no one can act. It enters through ComputeCommand, is resolved by the server in
 * ComputeCommandList, and the result is played by the ApplyComputedResult coroutine, which then
 * sets the next state. A cancellation source shared by the Action, Finalize and Exit handlers
 * stops a running playback.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service;
using Gemini.Resource;
using Gemini.Resource.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleLogic : DefaultBinder
    {
        /// <summary>
        /// Registers every battle handler for the scene. In a tutorial it adds BindOnTutorial's
        /// handlers instead of the normal Win-to-Return transition.
        /// </summary>
        public override void Bind(SceneModel model)
        {
            //BattleModel を取ってくる
            var battle = model.FindModel<BattleModel>();

            //バトルシーンにロードが完了した後、バトル開始状態にする
            model.Loader
                .OnLoadCompleted
                .Where((f) => f == SceneFlag.Battle)
                .First()
                .Subscribe((_) => battle.State = BattleLogicState.Start)
                .AddTo(Disposables);

            //ターンの始まりが終わったら、コマンド状態にする さらに一フレーム待つ
            battle.OnState
                .Where((s) => s == BattleLogicState.Standby)
                .DelayFrame(1)
                .Subscribe((_) =>
                {
                    // One less than the squad's remaining turn count is passed to the turn
                    // animation, so 5 remaining turns show as 4.
                    var turnNumber = RaidService.Instance.Raid.SquadRemainingTurn.Value - 1;
                    battle.SelectedMedal.Clear();
                    // With no actionable character, an empty command list is computed at once, so
                    // the turn moves on without waiting for input.
                    if (battle.ActionableCharacterCount == 0)
                    {
                        battle.ComputeCommand(new BattleCommandListEntity());
                    }
                    else if (battle.IsAutoBattle)
                    {
                        // Auto battle builds its commands from the current auto burst and guardian
                        // settings and skips the Command state.
                        battle.ComputeCommand(BattleService.Instance.MakeAutoCommand(battle.CurrentAutoBattleBurst, battle.CurrentAutoBattleGuardian));
                    }
                    else
                    {
                        battle.State = BattleLogicState.Command;
                    }
                    // The turn animation plays on each of the three branches, after the command
                    // path has been chosen.
                    battle.UiTurnAnimation(turnNumber);
                })
                .AddTo(Disposables);

            //コマンド状態に入ったらスキルを選択する
            battle.OnState
                .Where((s) => s == BattleLogicState.Command)
                .Subscribe((_) => battle.SelectedMedal.Clear())
                .AddTo(Disposables);

            //オートにしたらオート用のコマンドで戦闘する
            battle.OnAutoBattle
                .Where(_ => battle.State == BattleLogicState.Command)
                .Subscribe((_) =>
                {
                    // The handler only runs while in Command. Turning auto on computes the auto
                    // command right away; turning it off refreshes the settings and leaves the
                    // battle waiting for player input.
                    battle.UpdateCurrentAuto();
                    if (battle.IsAutoBattle)
                        battle.ComputeCommand(BattleService.Instance.MakeAutoCommand(battle.CurrentAutoBattleBurst, battle.CurrentAutoBattleGuardian));
                })
                .AddTo(Disposables);


            //プレイヤーがスキル発動した時の処理
            var playerCancellation = default(CancellationTokenSource);
            // Each entry into Action makes a fresh token source before SelectMany starts the
            // coroutine, so each playback reads its own token. The current source is also what
            // Finalize and Exit cancel.
            var playerDisposable = battle.OnState
                .Where((s) => s == BattleLogicState.Action)
                .Do((s) => playerCancellation = new CancellationTokenSource())
                .SelectMany((s) =>
                {
                    battle.UpdateCurrentTurn();
                    return ApplyComputedResult(battle.ComputedResult, model, battle, playerCancellation.Token);
                })
                .Subscribe()
                .AddTo(Disposables);

            // Finalize cancels any running playback and disposes the Action subscription, so later
            // Action states start no playback. Nulling both makes the Exit handler's cancel do
            // nothing afterwards.
            battle.OnFinalize
                .Subscribe((_) =>
                {
                    playerCancellation?.Cancel();
                    playerCancellation = null;
                    playerDisposable?.Dispose();
                    playerDisposable = null;
                })
                .AddTo(Disposables);

            //敗北ステートになったらリターンステートに遷移、その後リターンする
            battle.OnState
                .Where((s) => s == BattleLogicState.Lose && !battle.IsLastUnitGroup)
                .Delay(2.0f, TimeNode.UI)
                .Subscribe((_) =>
                {
                    // IsLastUnitGroup is checked again after the 2-second delay, so a lose never
                    // auto-returns once only one squad is alive.
                    if (!battle.IsLastUnitGroup)
                        battle.State = BattleLogicState.Return;
                })
                .AddTo(Disposables);
            //リターンステートになったら周回を止める
            battle.OnState
                .Where((s) => s == BattleLogicState.Return && !battle.IsRaid)
                .Subscribe(async (_) =>
                {
                    // On a non-raid Return, the battle settings are saved before the BattleMap
                    // scene loads.
                    battle.SaveBattleSettings();
                    await model.Loader.Load(SceneFlag.BattleMap, false);
                })
                .AddTo(Disposables);

            // In a raid, ReliefConfirm opens the relief dialog. Non-raid battles never show it.
            battle.OnState
                .Where((s) => s == BattleLogicState.ReliefConfirm && battle.IsRaid)
                .Subscribe((_) => battle.View.ShowReliefDialog())
                .AddTo(Disposables);

            //エグジット　拠点へ帰る
            battle.OnState
                .Where((s) => s == BattleLogicState.Exit)
                .Subscribe(async (_) =>
                {
                    // バトル設定保存
                    battle.SaveBattleSettings();

                    // A tutorial exit cancels playback and puts each character into the Dispose
                    // wait before loading Home. Any other exit loads the quest by the current
                    // quest type.
                    if (TutorialInfo.Instance.IsTutorialActive())
                    {
                        // 進行中のバトル演出の停止
                        playerCancellation?.Cancel();
                        foreach (var c in battle.Characters)
                        {
                            c.Wait(BattleUnit.WaitType.Dispose);
                        }
                        
                        await model.Loader.Load(SceneFlag.Home);
                    }
                    else
                    {
                        await model.Loader.LoadQuestAsync(model, GeServerAgent.ServerProvider.Model.Quest.Context.QuestType);
                    }
                })
                .AddTo(Disposables);

            //バトルコマンドリストが生成された時に演算処理を走らせる
            battle.OnComputeCommand
                .Subscribe(async (commandList) => //async await
                {
                    // The try covers both the server request and handing over the result. On a
                    // failure, the exception goes to ExceptionHandler and the state stays at
                    // Compute.
                    try
                    {
                        // Compute is set before the await, so state handlers see it for the whole
                        // request.
                        battle.State = BattleLogicState.Compute;
                        var computedResult = await ComputeCommandList(battle, commandList);
                        battle.RecieveComputedResult(computedResult);
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }
                })
                .AddTo(Disposables);

            // Pausing freezes the battle TimeNode and pauses sound effects and voices; unpausing
            // resumes all three.
            battle.OnPauseAll.Subscribe(paused =>
            {
                TimeNode.Battle.Paused = paused;
                if (paused)
                {
                    AudioManager.Instance.PauseSe();
                    VoiceManager.Instance.PauseVoice();
                }
                else
                {
                    AudioManager.Instance.UnPauseSe();
                    VoiceManager.Instance.UnPauseVoice();
                }
            }).AddTo(Disposables);

            // 陣形変更処理
            battle.OnChangeFormationEntity
                .SelectMany((f) => ChangeFormation(battle))
                .Subscribe()
                .AddTo(Disposables);

            // Outside the tutorial, Win becomes Return after 3 seconds of UI time. In the
            // tutorial, BindOnTutorial handles Win instead.
            if (battle.IsTutorialActive)
            {
                BindOnTutorial(model, battle);
            }
            else
            {
                //勝利ステートになったらリターンステートに遷移
                battle.OnState
                    .Where((s) => s == BattleLogicState.Win)
                    .Delay(3f, TimeNode.UI)
                    .Subscribe((_) => battle.State = BattleLogicState.Return)
                    .AddTo(Disposables);
            }
        }

        // ロード画面完了イベント時へのバインド処理
        private async Task<bool> OnLoadPlayScenario(BattleModel battle)
        {
            // Returns true after playing the battle-start tutorial scenario. If no tutorial is
            // active, it sets Return and returns false, so a caller can try again later.
            if(TutorialInfo.Instance.IsTutorialActive())
            {
                // 戦闘開始チュートリアル演出再生
                await ScenarioPlayerManager.Instance.PlayTutorial(
                    async () => { await Task.CompletedTask; },
                    async () => { await Task.CompletedTask; },
                    false);
                return true;
            }
            battle.State = BattleLogicState.Return;
            return false;
        }

        // チュートリアルの場合のバインド処理
        public void BindOnTutorial(SceneModel model, BattleModel battle)
        {
            // Held in a local delegate that is set to null after the first true result. This way
            // the scenario plays at most once across the Standby and command-shown triggers.
            Func<BattleModel, Task<bool>> onLoadPlayScenario = OnLoadPlayScenario;

            // ロード画面完了イベント時へのバインド
            battle.OnState
                .Where(_ => TutorialInfo.Instance.IsTutorialActive()) 
                .Where(state => state == BattleLogicState.Standby) 
                .Subscribe(async _ =>
                {
                    // The tutorial-active filter above means this trigger only fires during a
                    // tutorial.
                    if (onLoadPlayScenario != null && await onLoadPlayScenario(battle))
                    {
                        onLoadPlayScenario = null;
                    }
                })
                .AddTo(this);

            battle.Tutorial
                .OnCommandShown
                .Subscribe(async _ =>
                {
                    // This trigger has no tutorial filter. If no tutorial is active,
                    // OnLoadPlayScenario moves the battle to Return.
                    if (onLoadPlayScenario != null && await onLoadPlayScenario(battle))
                    {
                        onLoadPlayScenario = null;
                    }
                });
                
            // 勝利演出を待った後
            battle.OnState
                .Where((s) => s == BattleLogicState.Win)
                .Where(_ => TutorialInfo.Instance.IsTutorialActive())
                .Delay(3f, TimeNode.UI)
                .Subscribe(async (_) =>
                {
                    // Exit is set before the next tutorial scenario plays, so the Exit handler's
                    // scene load starts while the scenario runs.
                    battle.State = BattleLogicState.Exit;
                    if(TutorialInfo.Instance.GetNextTutorial() != null)
                    {
                        await ScenarioPlayerManager.Instance.PlayTutorial(
                            async () => { await Task.CompletedTask; },
                            async () => { await Task.CompletedTask; },
                            false);
                    }
                });
        }

        /// <summary>
        /// Each living unit stops and plays its jump reaction. After 2 seconds of battle time, the
        /// same captured list goes back to the ActionEffect wait; units that die meanwhile are
        /// still included.
        /// </summary>
        private IEnumerator ChangeFormation(BattleModel battle)
        {
            var units = battle.Characters.Where((c) => !c.IsDead).ToList();
            foreach (var u in units)
            {
                u.Wait(BattleUnit.WaitType.Stop);
                BattleActionPlayer.PlayWithoutResult(battle, u, u.Resource.Reactions.GetEffect(BattleUnitReactions.Type.Jump));
            }
            yield return TimeNode.Battle.Wait(2f);
            foreach (var u in units)
            {
                u.Wait(BattleUnit.WaitType.ActionEffect);
            }
        }

        private IEnumerator ApplyComputedResult(BattleComputedResult com, SceneModel model, BattleModel battle, CancellationToken token)
        {
            // The camera trails only at speed 1. Both time scales are derived from the current
            // turn's speed before anything plays.
            battle.Camera.Trailed = battle.CurrentTurnBattleSpeed == 1;
            TimeNode.Battle.Scale = GetBattleTimeScale(battle.CurrentTurnBattleSpeed);
            TimeNode.BattleUI.Scale = GetBattleUITimeScale(battle.CurrentTurnBattleSpeed);

            // Copies HP and max HP from the server result onto characters whose index matches.
            // Indices with no matching character are skipped.
            foreach (var result in com.Result.AbilityAppliedParameters)
            {
                var unit = battle.Characters.FirstOrDefault((u) => u.Entity.Index.Value == result.Index.Value);
                if (unit != null)
                    unit.SetHp(result.Hp.Value, result.MaxHp.Value);
            }

            // A cancelled playback exits here without resetting the camera or changing state.
            var player = new BattleLogicPlayer(com.Commands, battle);
            yield return player.Play(battle, token);
            if (token.IsCancellationRequested)
            {
                yield break;
            }
            battle.Camera.ResetCamera();
            model.FindModel<BattleModel>().View.HideMedalLabel();

            // Substitution and formation changes only happen when the battle goes on, meaning the
            // next state is neither Win nor Lose.
            if (com.Next != BattleLogicState.Win
                && com.Next != BattleLogicState.Lose)
            {
                // Limited raids with substitutes show the change transition between half-second
                // waits. These waits use Unity time, not the battle TimeNode.
                if (RaidService.Instance.IsLimitedRaid() && com.SubstituteUnits.Any())
                {
                    yield return new WaitForSeconds(0.5f);
                    model.FindModel<BattleModel>().View.ShowChangeTransition(true);
                    yield return new WaitForSeconds(0.5f);
                }

                var tasks = new List<Task>();

                foreach (var s in com.SubstituteUnits)
                {
                    // Each unit change starts at once; the tasks are collected and awaited
                    // together after the half-second wait below.
                    tasks.Add(battle.ChangeUnitAsync(s, token));
                    if (token.IsCancellationRequested)
                    {
                        yield break;
                    }
                }

                // In a raid with substitutes, each character not among the substitutes is hidden,
                // and the guardian update joins the pending tasks.
                if (battle.IsRaid && com.SubstituteUnits.Any())
                {
                    // 出撃ユニットのボス以外を撤退
                    foreach (var o in battle.Characters)
                    {
                        if (!com.SubstituteUnits.Any(u => o.Index.Value == u.Index.Value))
                            o.Hide();
                    }
                    tasks.Add(battle.UpdateGuardianAsync());

                    if (RaidService.Instance.IsLimitedRaid())
                    {
                        // A limited raid shows the turn animation for its limitation turn minus
                        // one, then clears the transition after one-second waits.
                        battle.UiTurnAnimation(RaidService.Instance.Raid.RaidQuest.LimitationTurn.Value - 1);
                        yield return new WaitForSeconds(1);
                        battle.View.ShowChangeTransition(false);
                        yield return new WaitForSeconds(1);
                    }
                }

                yield return TimeNode.Battle.Wait(.5f, token);
                if (token.IsCancellationRequested)
                {
                    yield break;
                }
                //タスクリストをすべてエンド（終了？）まで待つ
                yield return CoroutineUtil.Await(tasks, token);
                if (token.IsCancellationRequested)
                {
                    yield break;
                }

                //新しい陣形データがあれば陣形変化
                if (com.NewFormation != null && com.NewFormation != battle.Field.Formation)
                {
                    if (!battle.IsRaid)
                    {
                        AudioManager.Instance.PlaySe("se_568", 1, false);
                        battle.View.ShowMessage("陣形 <color=#ffff5f>" + com.NewFormation.BattleFormationName + "</color> を取得");
                    }

                    battle.ChangeFormation(com.NewFormation);
                    yield return TimeNode.Battle.Wait(2.0f, token);
                    if (token.IsCancellationRequested)
                    {
                        yield break;
                    }
                }
            }
            //バトルアニメーションの事後処理
            foreach (var c in battle.Units)
            {
                // Every unit goes back to the ActionEffect wait and the model data is refreshed
                // before the next state is chosen.
                c.Wait(BattleUnit.WaitType.ActionEffect);
            }
            battle.UpdateData();

            // Waits while the battle is paused, so no new state is set during a pause.
            // Cancellation ends the wait early.
            yield return new WaitWhile(() => TimeNode.Battle.Paused && !token.IsCancellationRequested);
            if (token.IsCancellationRequested)
            {
                yield break;
            }
            // When the turn does not advance and the result asks for TurnStartAnim, the battle
            // goes back to Standby with the last actor cleared and IsTurnCountBlock set. Otherwise
            // the last allied user among the commands is recorded and the result's next state
            // applies.
            if (!com.GoToNextTurn && com.Next == BattleLogicState.TurnStartAnim)
            {
                battle.LastActionUnit = null;
                battle.IsTurnCountBlock = true;
                battle.State = BattleLogicState.Standby;
            }
            else
            {
                var unit = com.Commands.LastOrDefault((c) => c.User != null && c.User.IsAlly);
                battle.LastActionUnit = unit == null ? null : unit.User;
                battle.State = com.Next;
            }

            // The battle time scale resets to 1 only after the next state has been set.
            TimeNode.Battle.Scale = 1f;
            // After a raid substitution, voice subscriptions are disposed and cleared,
            // changeBattleUnits is notified, and unused assets are unloaded.
            if (com.SubstituteUnits.Any() && battle.IsRaid)
            {
                foreach (var item in battle.unitVoiceDisposeList)
                {
                    item.Dispose();
                }
                battle.unitVoiceDisposeList.Clear();
                battle.changeBattleUnits.OnNext(Unit.Default);
                yield return Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Speed 1 gives 1, speeds 2 and 3 give 2, and any other value, such as 4 or 0, gives 3.
        /// </summary>
        private float GetBattleTimeScale(int currentBattleSpeed)
        {
            switch (currentBattleSpeed)
            {
                case 1:
                    return 1f;
                case 2:
                case 3:
                    return 2f;
            }
            return 3f;
        }

        /// <summary>
        /// Speeds 1 to 3 keep the UI at normal rate; 4 and any other value give 2.
        /// </summary>
        private float GetBattleUITimeScale(int currentBattleSpeed)
        {
            switch (currentBattleSpeed)
            {
                case 1:
                case 2:
                case 3:
                    return 1f;
                case 4:
                    return 2f;
            }
            return 2f;
        }

        //アクティブなキャラクターの数だけターンスタートのモーションを再生してから、演算処理を実行する
        private async Task<BattleComputedResult> ComputeCommandList(BattleModel battleModel, BattleCommandListEntity commands)
        {
            // True when exactly one squad is alive; the Lose handler uses this flag.
            battleModel.IsLastUnitGroup = QuestService.Instance.Context.Squads.Count((s) => s.IsAlive) == 1;

            var result = default(BattleService.ComputedResult);
            //誰かが行動する行動なら
            if (commands.Commands.Any((c) => c.CommandUserEntity.Guardian != null))
            {
                // If any command's user has a guardian, the guardian command endpoint is used;
                // otherwise the request goes to TurnStart.
                result = await GeServerAgent.ServerProvider.Model.Battle.ComputeGuardianCommand(commands);
            }
            else
            {
                result = await GeServerAgent.ServerProvider.Model.Battle.TurnStart(commands);
            }

            var computedResult = new BattleComputedResult();
            // The raw server result is turned into the BattleComputedResult that
            // ApplyComputedResult plays.
            await computedResult.InitAsync(battleModel, result);

            // The escape animation needs a raid where the squad changed on the limit; pursuit
            // needs only a raid with a squad change.
            battleModel.ShowEscapeAnim = battleModel.Context.IsRaid && result.IsChangeSquad && result.IsChangeOnLimit;
            battleModel.IsPursuitTarn = battleModel.Context.IsRaid && result.IsChangeSquad;
            battleModel.IsEscape = result.IsEscape;

            return computedResult;
        }
    }
}
