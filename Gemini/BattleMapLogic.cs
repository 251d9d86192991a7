/*
 * Drives the battle map's state machine by subscribing to loader, scenario-end and state streams
 * of BattleMapModel, all disposed with the binder. On a first load in Initialize it plays the
 * pre-scenario, or skips it when the map is cleared, and the scenario's end moves the map to
 * Ready. Start waits one second and then switches to Run, which starts a coroutine that steps the
 * stage until the units stop, then moves to Confirm or Goal or begins an event. BattleStart loads
 * the battle scene, and returning from it updates the enemy group's HP and ends the event. Pausing
 * is forwarded to map time, the camera, SE and voice.
 */
using System;
using System.Collections;
using System.Linq;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// マップの基本ロジックを管理する
    /// </summary>
    public class BattleMapLogic : DefaultBinder
    {
        public override void Bind(SceneModel model)
        {
            BattleMapModel map = model.FindModel<BattleMapModel>();
            model.World.DisplayedBackground(false);

            // シーンがロードされたらWorldのビューモデルに値をセットする
            model.Loader.OnLoadCompleted
                .Where(f => f == SceneFlag.BattleMap)
                .Subscribe(_ =>
                {
                    // Initialize means the map scene has just been entered; the early return skips
                    // the progress layer, because the Ready layer is set when the pre-scenario
                    // ends.
                    if (map.State == BattleMapState.Initialize)
                    {
                        if (map.IsCleared)
                        {
                            // マップクリア済み。最初のシナリオの再生をスキップする。
                            map.EndScenario();
                        }
                        else
                        {
                            // マップ準備状態へ移行する。ゴール到着時のシナリオがあれば再生する。
                            map.PlayScenario(map.Stage.CurrentState.Entity.PreScenarioResourceId);
                        }
                        return;
                    }
                    else if (map.State == BattleMapState.Battle)
                    {
                        // 戦闘から生還。敵部隊を非表示に。
                        var enemyGroup = map.FindEnemyGroup(map.CurrentEvent.SpotKey);
                        var battleContext = GeServerAgent.ServerProvider.Model.Battle.GetCurrentBattleContext();

                        // A finished battle means the enemy was beaten; HpRate 0 makes IsDead true
                        // and feeds the all-enemies-down fast-move check in MoveUnitGroup.
                        if (battleContext.IsFinished())
                        {
                            // 倒した
                            enemyGroup.HpRate = 0.0f;
                            enemyGroup.IsActive = false;
                            map.Stage.CurrentMap.CurrentEventNode.Value.Event.Complete();
                            map.Stage.CurrentMap.CurrentEventSquad.Wait(4.0f);
                        }
                        else
                        {
                            // 敗走中
                            enemyGroup.HpRate = (float) battleContext.GetEnemySquadHp() /
                                                battleContext.GetEnemySquadMaxHp();
                        }

                        map.EndEvent();
                    }
                    else
                    {
                        // Any other state on load resumes running.
                        map.State = BattleMapState.Run;
                    }

                    model.View.LayerFlag = ViewLayerFlagName.BattleMapProgress;
                })
                .AddTo(Disposables);

            map.OnEndScenario
                .Where(_ => map.State == BattleMapState.Initialize)
                .Subscribe(_ =>
                {
                    // Only the end of the pre-scenario in Initialize leads here, moving to Ready
                    // with its UI layer and tutorial.
                    map.State = BattleMapState.Ready;
                    model.View.LayerFlag = ViewLayerFlagName.BattleMapReady;
                    map.PlayUiTutorial();
                })
                .AddTo(Disposables);

            // ゴールに到着してからのシナリオが終了したらクリア状態に進む
            map.OnState
                .Where(f => f == BattleMapState.Goal)
                .Subscribe(_ =>
                {
                    if (map.IsCleared)
                    {
                        // マップクリア済み
                        map.EndScenario();
                    }
                    else
                    {
                        // クリアシナリオの再生を開始する。シナリオ終了時にクリア状態へ移行する。
                        model.View.Block = true;
                        map.PlayScenario(map.Stage.CurrentState.Entity.PostScenarioResourceId);
                    }
                })
                .AddTo(Disposables);

            // This 2.5 s delay is a plain TimeSpan delay, not one on TimeNode.Map, and the view
            // stays blocked until the state becomes Clear.
            map.OnEndScenario
                .Where(_ => map.State == BattleMapState.Goal)
                .Do(_ => { model.View.Block = true; })
                .Delay(TimeSpan.FromSeconds(2.5f))
                .Subscribe(_ => { map.State = BattleMapState.Clear; })
                .AddTo(Disposables);

            // 開始状態に入ったら数秒後に走行開始状態に入る
            map.OnState
                .Where(f => f == BattleMapState.Start)
                .Do(_ => { model.View.Block = true; })
                .Delay(TimeSpan.FromSeconds(1.0f))
                .Subscribe(_ =>
                {
                    model.View.Block = false;
                    model.View.LayerFlag = ViewLayerFlagName.BattleMapProgress;

                    // マップを切り替える
                    map.SwitchMapAndUnitGroup(true);

                    map.State = BattleMapState.Run;
                })
                .AddTo(Disposables);

            // 走行状態に入ったらユニット入力受付処理を開始する
            map.OnState
                .Where(f => f == BattleMapState.Run)
                .SelectMany(_ => MoveUnitGroup(map))
                .Subscribe()
                .AddTo(Disposables);

            // 戦闘開始に入ったら数秒後に戦闘状態に入る
            map.OnState
                .Where(f => f == BattleMapState.BattleStart)
                .Do(_ => { model.View.Block = true; })
                .Delay(1.8f, TimeNode.Map)
                .Subscribe(async _ =>
                {
                    // The state is set to Battle before the battle scene loads, so the BattleMap
                    // load handler sees Battle when the player returns.
                    map.State = BattleMapState.Battle;

                    // 戦闘シーンのロード
                    await map.Model.Loader.Load(SceneFlag.Battle);
                })
                .AddTo(Disposables);

            map.OnEndScenario
                .Where(_ => map.State == BattleMapState.Event)
                .Subscribe(_ =>
                {
                    // 現在のイベントの完了を処理する
                    map.CurrentEvent.Complete();
                    map.EndEvent();
                })
                .AddTo(Disposables);

            map.OnPauseAll
                .Where(f => model.Loader.CurrentScene == SceneFlag.BattleMap)
                .Subscribe(paused =>
                {
                    TimeNode.Map.Paused = paused;
                    map.Camera.Paused = paused;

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
                })
                .AddTo(Disposables);

            // Unlike OnPauseAll, this only toggles map time, with no scene check and no camera or
            // audio change.
            map.OnPaused
                .Subscribe(b => TimeNode.Map.Paused = b)
                .AddTo(Disposables);
        }

        /// <summary>
        /// Two distinct stage states both mean the unit groups are still moving.
        /// </summary>
        bool UnitGroupIsRunning(BattleMapModel map)
        {
            return map.Stage.CurrentMap.State == BattleMapStateType.UnitGroupIsRunning01 ||
                   map.Stage.CurrentMap.State == BattleMapStateType.UnitGroupIsRunning02;
        }

        /// <summary>
        /// Each frame advances the stage in fixed steps of 1/30 s, and the step count is the map
        /// speed truncated to an int. For example, a speed of 2 advances 1/15 s of map time per
        /// frame, while 2.5 is also cut to 2 steps.
        /// </summary>
        private IEnumerator MoveUnitGroup(BattleMapModel map)
        {
            // ゴールに到着するか途中のイベント発生で停止するまで動作する
            while (UnitGroupIsRunning(map))
            {
                if (!TimeNode.Map.Paused)
                {
                    // 全滅済みなら最速で移動する
                    var moveKoma = map.EnemyGroups.All(e => e.HpRate <= 0.0f) &&
                                   map.UnitGroups.Any(u => u.IsReachedGoal)
                        ? 8
                        : map.Speed;
                    // While map time is paused no steps run, but the loop still adjusts groups and
                    // yields, so it simply waits.
                    for (var i = (int) moveKoma; i > 0; i--)
                    {
                        // 非表示でもユニットを移動させる
                        map.Stage.CurrentMap.Move(1.0f / 30.0f);

                        // ビューの更新
                        foreach (var unitGroup in map.UnitGroups)
                        {
                            unitGroup.Update();
                        }

                        // 指定の分だけ移動して止める
                        if (!UnitGroupIsRunning(map))
                        {
                            break;
                        }
                    }
                }

                map.AdjustUnitGroups();

                // The coroutine yields only while running continues, so the exit handling runs in
                // the same frame the units stop.
                if (UnitGroupIsRunning(map))
                {
                    yield return null;
                }
            }

            // シナリオ再生中のポーズ対応
            // ポーズ解除まで待つ
            if (TimeNode.Map.Paused)
            {
                yield return new WaitWhile(() => TimeNode.Map.Paused);
            }

            if (map.Stage.CurrentMap.State == BattleMapStateType.Goal)
            {
                // 同じセクションに次のステージがある場合は確認状態に移行する
                var quest = GeServerAgent.ServerProvider.Model.CommonQuest;
                // A dungeon quest with another stage in the same section goes to Confirm instead
                // of Goal.
                if (quest.IsCurrentQuestOnDungeon() && GeServerAgent.ServerProvider.Model.Dungeon.GetSameSectionNextStage() != null)
                {
                    map.State = BattleMapState.Confirm;
                }
                else
                {
                    map.State = BattleMapState.Goal;
                }
                yield break;
            }

            // シナリオ再生中のポーズ対応
            // ポーズ解除まで待つ
            if (TimeNode.Map.Paused)
            {
                yield return new WaitWhile(() => TimeNode.Map.Paused);
            }

            // Reaching this point means the units stopped at an event rather than at the goal.
            map.BeginEvent();
        }
    }
}
