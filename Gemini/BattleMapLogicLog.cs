/*
 * Writes log and cut-in messages and sets emotes for unit groups as map events happen. LoadAsync
 * runs in the preloader. It logs a start message for each unit group 90 frames after Start and
 * subscribes to each group's reached events, which apply the Reached action's message and emote
 * and pick the group's working action data. When an event ends, the Success or Failure action is
 * looked up (status-effect events by their effect) and applied to the map's current event unit
 * group.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// マップのログ表示ロジック
    /// </summary>
    public class BattleMapLogicLog : DefaultBinder
    {
        public override void Bind(SceneModel model)
        {
            var preloader = model.FindModel<BattleMapPreloader>();
            preloader.PushPreloader(async () => { await LoadAsync(model); });
        }

        public async Task LoadAsync(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            map.OnState
                .Where(f => f == BattleMapState.Start)
                .DelayFrame(90)
                .Subscribe(_ =>
                {
                    foreach (var ug in map.UnitGroups)
                    {
                        map.View.AddLogMessage(ug, "探索を開始します");
                    }
                })
                .AddTo(Disposables);

            // 移動によるイベント発生
            foreach (var ug in map.UnitGroups)
            {
                ug.OnReachedEvent
                    .Where(ev => ev != null)
                    .Subscribe(ev => { OnReachEvent(map, ug, ev); })
                    .AddTo(Disposables);
            }

            // イベント発生開始
            map.OnState
                .Where(f => f == BattleMapState.Event)
                .Subscribe(_ => { OnBeginEvent(map, map.CurrentEvent); })
                .AddTo(Disposables);

            // イベント終了
            map.OnState
                .Where(f => f == BattleMapState.EndEvent)
                .Subscribe(_ => { OnEndEvent(map, map.CurrentEvent); })
                .AddTo(Disposables);
        }

        /// <summary>
        /// A null action, when no action is defined, is skipped; a found one goes to both the log
        /// and the cut-in display.
        /// </summary>
        private void AddMessage(BattleMapModel map, BattleMapUnitGroup unitGroup, BattleMapEventAction action)
        {
            if (action == null)
            {
                return;
            }

            map.View.AddLogMessage(unitGroup, action.Message);
            map.View.AddCutInMessage(unitGroup, action.Message,action);
        }

        private void SetEmote(BattleMapUnitGroup unitGroup, BattleMapEventAction action)
        {
            if (action == null)
            {
                return;
            }

            // A loop emote takes precedence and sets the persistent emote; otherwise the one-shot
            // emote is set.
            if (action.LoopEmote != BattleMapUnitEmoteType.None)
            {
                unitGroup.Emote = action.LoopEmote;
            }
            else
            {
                unitGroup.TransientEmote = action.Emote;
            }
        }

        private void OnReachEvent(BattleMapModel map, BattleMapUnitGroup unitGroup, BattleMapEvent ev)
        {
            var actReached = map.FindEventAction(BattleMapEventActionType.Reached, ev.EventSubType);
            AddMessage(map, unitGroup, actReached);
            SetEmote(unitGroup, actReached);

            var actWorking = map.FindEventAction(BattleMapEventActionType.Working, ev.EventSubType);
            // The Working action's data is preferred, then the Reached action's, and the result is
            // null when neither has data.
            unitGroup.Action = actWorking?.Data != null ? actWorking.Data : actReached?.Data;
            // Applied after the Reached emote, so a Working loop emote replaces the one set on
            // arrival.
            SetEmote(unitGroup, actWorking);
        }

        private void OnBeginEvent(BattleMapModel map, BattleMapEvent ev)
        {
        }

        private void OnEndEvent(BattleMapModel map, BattleMapEvent ev)
        {
            BattleMapEventAction action = null;
            var type = ev.IsSuccess ? BattleMapEventActionType.Success : BattleMapEventActionType.Failure;
            // Status-effect events look up their action by effect, which relies on the event being
            // a BattleMapStatusEffectEvent when its subtype matches.
            if ((int) ev.EventSubType == (int) BattleMapEventSubType.StatusEffectAdd)
            {
                action = map.FindStatusEffectAddAction(type, ((BattleMapStatusEffectEvent) ev).StatusEffect);
            }
            else
            {
                action = map.FindEventAction(type, ev.EventSubType);
            }

            AddMessage(map, map.CurrentEventUnitGroup, action);
            SetEmote(map.CurrentEventUnitGroup, action);

            // A null action clears the group's action data.
            map.CurrentEventUnitGroup.Action = action?.Data;
        }
    }
}
