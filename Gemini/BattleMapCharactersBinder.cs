/*
 * Builds the on-map view of each battle-map unit group and keeps it in step with the model. Bind
 * registers LoadAsync with the BattleMapPreloader, and LoadAsync then runs once per load. For
 * every group that is not dead, it creates a node from the group's Spine prefab, or an empty
 * GameObject when there is none. It wires the group's position, direction, animation, emote and
 * action streams to that node, with every subscription held in Disposables. UpdateStartPosition
 * and AdjustUnitGroups place the nodes: they put groups at their route starts and spread groups
 * that are close together into a small ring around their map node. Unbind raises onUnbind so each
 * group's balloon and action player are released.
 */
using static GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMapData;
using Spine.Unity;
using UnityEngine;
using System;
using System.Collections;
using UniRx;
using GeServerAgent.Utility;
using System.Linq;
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// 人形をバインドするクラス
    /// </summary> 
    public class BattleMapCharactersBinder : DefaultBinder
    {
        /// <summary>
        /// Instantiated once per unit group under that group's node, so the balloon follows the
        /// node wherever it moves.
        /// </summary>
        [SerializeField] BattleMapEmoteBalloon emoteBalloonPrefab;

        // Observableでやろうとしたら、なかなか難しかったのでコルーチンにした。
        public IEnumerator ChangeWeather(Material m, EnvironmentData w)
        {
            // ChangeWeather is not an iterator, so these starting values are read when it is
            // called, not when the returned coroutine is first stepped.
            float befL = m.GetFloat("_Lighting");
            float befA = m.GetFloat("_Ambient");
            Color befCB = m.GetColor("_Color");
            float befGainR = m.GetFloat("_GainR");
            float befGainG = m.GetFloat("_GainG");
            float befGainB = m.GetFloat("_GainB");
            float befH = m.GetFloat("_H");
            float befS = m.GetFloat("_S");
            float befV = m.GetFloat("_V");

            // Each step blends every shader property from its captured start toward the weather
            // target by t. The identity mapping, the 1f argument and the map timer's delta are
            // handed to CoroutineUtil.Move.
            return CoroutineUtil.Move<float>((t) =>
            {
                m.SetFloat("_Lighting", Mathf.Lerp(befL, w.lighting, t));
                m.SetFloat("_Ambient", Mathf.Lerp(befA, w.ambient, t));
                m.SetColor("_Color", Color.Lerp(befCB, new Color(w.red, w.green, w.blue, w.alpha), t));
                m.SetFloat("_GainR", Mathf.Lerp(befGainR, w.gainR, t));
                m.SetFloat("_GainG", Mathf.Lerp(befGainG, w.gainG, t));
                m.SetFloat("_GainB", Mathf.Lerp(befGainB, w.gainB, t));
                m.SetFloat("_H", Mathf.Lerp(befH, w.h, t));
                m.SetFloat("_S", Mathf.Lerp(befS, w.s, t));
                m.SetFloat("_V", Mathf.Lerp(befV, w.v, t));
            }, (t) => t, 1f, () => TimeNode.Map.Delta);
        }

        public override void Bind(SceneModel model)
        {
            // BattleMapPreloader にプリロード処理を登録する
            var preloader = model.FindModel<BattleMapPreloader>();
            // Loading is deferred: nothing is built here, and LoadAsync runs only when the
            // preloader invokes this delegate.
            preloader.PushPreloader(async () =>
            {
                await LoadAsync(model);
            });
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Groups that are dead at load
        /// time get no node and no subscriptions, so later position or emote changes for them have
        /// no effect.
        /// </summary>
        public Task LoadAsync(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            for (var i = 0; i < map.UnitGroups.Count; ++i)
            {
                var unitGroup = map.UnitGroups[i];
                if (unitGroup.IsDead)
                {
                    continue;
                }

                GameObject node;

                var prefab = unitGroup.SpineAnimation;
                if (prefab != null)
                {
                    node = GameObject.Instantiate(prefab, transform);
                    node.transform.position = map.Resource.GetNodePosition(unitGroup.MapPosition);
                    // Spine and placeholder nodes share this 0.4 scale, so both kinds of node are
                    // positioned the same way.
                    node.transform.localScale = 0.4f * Vector3.one;

                    var anim = node.GetComponent<SkeletonAnimation>();
                    anim.state.SetAnimation(0, "stand", true);
                    anim.AttachTimer(TimeNode.Map);

                    unitGroup.Node = node;
                    unitGroup.Mesh = node.GetComponent<MeshRenderer>();
                    unitGroup.Mesh.sortingLayerName = "Character";
                    unitGroup.Mesh.sortingOrder = 0;

                    // Mesh bounds are turned into a rect relative to the node's own position, so
                    // NodeBounds stays valid after the node moves.
                    var min = unitGroup.Mesh.bounds.min - node.transform.position;
                    var max = unitGroup.Mesh.bounds.max - node.transform.position;
                    unitGroup.NodeBounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);

                    // Node positions follow the model only while the map is running; in other
                    // states UpdateStartPosition and AdjustUnitGroups place the nodes instead.
                    unitGroup.OnMapPosition.Where(_ => map.State == BattleMapState.Run)
                        .Subscribe(pos =>
                        {
                            node.transform.position = map.Resource.GetNodePosition(pos);
                        })
                        .AddTo(Disposables);

                    unitGroup.OnMapDirection
                        .Subscribe(dir =>
                        {
                            try
                            {
                                if(null == anim)
                                {
                                    GeLogger.Warning($"anim for group[{unitGroup.Index}] is null...");
                                    return;
                                }
                                if (anim.skeleton == null)
                                {
                                    GeLogger.Warning($"anim.skeleton for group[{unitGroup.Index}] is null...");
                                    return;
                                }
                                // The skeleton is mirrored whenever either direction component is
                                // positive; for example, (1, -1) and (0, 1) both flip it, while
                                // (-1, 0) does not.
                                anim.skeleton.FlipX = dir.x > 0 || dir.y > 0;
                            }
                            catch (System.Exception e)
                            {
                                GeLogger.Error(e);
                                throw;
                            }

                        })
                        .AddTo(Disposables);

                    unitGroup.OnAnimation
                        .Subscribe(a =>
                        {
                            var name = a.GetName();
                            // Requests for the animation already on track 0 are ignored, so a
                            // repeated request does not restart the clip.
                            if (anim.state.GetCurrent(0).Animation.Name == name)
                            {
                                return;
                            }
                            try
                            {
                                // One-shot clips are set without looping; if setting one throws,
                                // the looping Wait animation is used instead.
                                anim.state.SetAnimation(0, name, false);
                            }
                            catch
                            {
                                anim.state.SetAnimation(0, BattleMapUnitAnimationType.Wait.GetName(), true);
                            }
                        })
                        .AddTo(Disposables);

                    // Same handling as OnAnimation, except the requested clip loops.
                    unitGroup.OnLoopAnimation
                        .Subscribe(a =>
                        {
                            var name = a.GetName();
                            if (anim.state.GetCurrent(0).Animation.Name == name)
                            {
                                return;
                            }
                            try
                            {
                                anim.state.SetAnimation(0, name, true);
                            }
                            catch (System.Exception)
                            {
                                anim.state.SetAnimation(0, BattleMapUnitAnimationType.Wait.GetName(), true);
                            }
                        })
                        .AddTo(Disposables);
                }
                else
                {
                    // Placeholder node for groups without Spine art. Its bounds are zero, and it
                    // receives no direction or animation handling.
                    node = new GameObject();
                    node.transform.position = map.Resource.GetNodePosition(unitGroup.MapPosition);
                    node.transform.localScale = 0.4f * Vector3.one;
                    unitGroup.Node = node;
                    unitGroup.NodeBounds = Rect.zero;
                }

                unitGroup.OnMapPosition.Where(_ => map.State == BattleMapState.Run)
                    .Subscribe(pos =>
                    {
                        node.transform.position = map.Resource.GetNodePosition(pos);
                    })
                    .AddTo(Disposables);

                // While the map is in the Ready state, a route change for any group re-places all
                // groups, because their spacing depends on each other's positions.
                unitGroup.OnRouteIndex.Where(_ => map.State == BattleMapState.Ready)
                    .Subscribe(routeIndex =>
                    {
                        UpdateStartPosition(map);
                    })
                    .AddTo(Disposables);

                var emoteBalloon = GameObject.Instantiate(emoteBalloonPrefab, unitGroup.Node.transform);
                unitGroup.OnEmote.Subscribe(e => emoteBalloon.SetEmote(e)).AddTo(Disposables);

                // These two variables are captured by the closures below, one pair per unit group.
                // A new action stops the previous player and drops its pending callback before
                // starting a new one.
                CommonActionPlayer player = null;
                IDisposable playerDisposable = null;
                unitGroup.OnAction
                    .Where(data => data != null)
                    .Subscribe(data =>
                    {
                        playerDisposable?.Dispose();
                        playerDisposable = null;
                        if (player != null)
                        {
                            player.Stop(0);
                            player = null;
                        }
                        player = new CommonActionPlayer(model, data, node.transform, node.transform.position, TimeNode.Map);
                        player.OffsetScale = 0.8f;
                        player.FlipX = (unitGroup.MapDirection.x > 0 || unitGroup.MapDirection.y > 0);
                        // The action coroutine is played, and 30 Update frames after it finishes
                        // the Spine node returns to the looping Wait animation. Placeholder nodes
                        // have no SkeletonAnimation, so for them the callback does nothing.
                        playerDisposable = Observable.FromCoroutine(_ => player.Play(false))
                            .DelayFrame(30, FrameCountType.Update)
                            .Subscribe(_ =>
                            {
                                if (unitGroup.Node == null)
                                {
                                    return;
                                }
                                var anim = unitGroup.Node.GetComponent<SkeletonAnimation>();
                                if (anim == null)
                                {
                                    return;
                                }
                                anim.state.SetAnimation(0, BattleMapUnitAnimationType.Wait.GetName(), true);
                            })
                            .AddTo(Disposables);
                    })
                    .AddTo(Disposables);
                // Per-group cleanup run on Unbind: it clears and destroys the emote balloon, then
                // cancels and stops any running action.
                onUnbind.Subscribe(_ =>
                {
                    if (emoteBalloon != null)
                    {
                        emoteBalloon.Clear();
                        GameObject.Destroy(emoteBalloon);
                        emoteBalloon = null;
                    }
                    playerDisposable?.Dispose();
                    playerDisposable = null;
                    player?.Stop(0);
                    player = null;
                })
                    .AddTo(Disposables);

                // A group that is already working when the map loads gets back the action and
                // looping emote of the Working event that matches its reached event's subtype.
                // This happens after the subscriptions above are in place.
                if (unitGroup.IsWorking)
                {
                    var eventAction = map.FindEventAction(BattleMapEventActionType.Working, unitGroup.ReachedEvent.EventSubType);
                    if (eventAction != null)
                    {
                        unitGroup.Action = eventAction.Data;
                        unitGroup.Emote = eventAction.LoopEmote;
                    }
                }
            }

            map.OnAdjustUnitGroups.Subscribe(_ => AdjustUnitGroups(map)).AddTo(Disposables);
            UpdateStartPosition(map);

            // In the None and Ready states, UpdateStartPosition has just spread the groups. In any
            // other state it returns early, so the spreading is done here instead.
            if ((map.State != BattleMapState.None) && (map.State != BattleMapState.Ready))
            {
                AdjustUnitGroups(map);
            }
            return Task.CompletedTask;
        }


        /// <summary>
        /// With one group or fewer, the group sits exactly on its map node. Otherwise it takes slot
        /// index on a circle of diameter 0.8 × radScale; for example, index 1 of 4 gives the angle
        /// π/2 and, with radScale 0.6, an offset of (0, 0.48) on the node.
        /// </summary>
        private Vector3 GetUnitGroupPosition(BattleMapModel map, Vector2 mapPosition, int index, int Count, float radScale)
        {
            if (Count <= 1)
            {
                return map.Resource.GetNodePosition(mapPosition);
            }
            var radOffsetOnNode = Mathf.PI * 2 * index / Count;
            var squadDiameter = 0.8f * radScale;
            var offsetOnNode = squadDiameter * new Vector2(Mathf.Cos(radOffsetOnNode), Mathf.Sin(radOffsetOnNode));
            return map.Resource.GetNodePosition(mapPosition) + map.Resource.GetLocalPositionOnNode(offsetOnNode.x, offsetOnNode.y);
        }

        /// <summary>
        /// Spreads only groups that are close to another alive group. When there are fewer than two
        /// alive groups, positions are left unchanged.
        /// </summary>
        private void AdjustUnitGroups(BattleMapModel map)
        {
            try
            {
                var unitGroups = map.UnitGroups.Where(ug => ug.IsAlive).ToList();


                var Count = unitGroups.Count;
                if(Count <= 1)
                {
                    return;
                }

                // A neighbour 2.5 units or more away means no spread (radScale 0); at distance 1,
                // radScale = 1 − 1/2.5 = 0.6.
                var squadDistance = 2.5f;
                for (var i = 0; i < unitGroups.Count; ++i)
                {
                    var unitGroup = unitGroups[i];
                    if (unitGroup.IsDead)
                    {
                        continue;
                    }
                    // Distance to the nearest other alive group, measured in world space. Nodes
                    // moved earlier in this loop are measured at their new positions.
                    var distance = map.UnitGroups.Where(u => (u != unitGroup) && u.IsAlive).Select(u => Vector3.Distance(u.Node.transform.position, unitGroup.Node.transform.position)).Min();
                    var radScale = Mathf.Max(0, 1f - distance / squadDistance);
                    unitGroup.Node.transform.position = GetUnitGroupPosition(map, unitGroup.MapPosition, i, Count, radScale);
                }
            }
            catch (System.Exception e)
            {
                GeLogger.Error(e);
                throw;
            }

        }

        /// <summary>
        /// Has an effect only in the None and Ready states. It moves every non-dead group to the
        /// start of its current route, then spreads groups that share a spot.
        /// </summary>
        private void UpdateStartPosition(BattleMapModel map)
        {
            if((map.State != BattleMapState.None) && (map.State != BattleMapState.Ready))
            {
                return;
            }
            for (var i = 0; i < map.UnitGroups.Count; ++i)
            {

                var unitGroup = map.UnitGroups[i];
                if (unitGroup.IsDead)
                {
                    continue;
                }
                // RouteIndex must be a valid index into map.Routes.
                var route = map.Routes[unitGroup.RouteIndex];
                unitGroup.MapPosition = route.StartPosition;
                unitGroup.Node.transform.position = map.Resource.GetNodePosition(unitGroup.MapPosition);
            }
            AdjustUnitGroups(map);

        }


        /// <summary>
        /// Signals the per-group cleanup handlers registered in LoadAsync.
        /// </summary>
        Subject<Unit> onUnbind = new Subject<Unit>();
        public override void Unbind()
        {
            // Raised first, while the cleanup handlers registered in LoadAsync are still
            // subscribed.
            onUnbind.OnNext(Unit.Default);
            base.Unbind();
        }

    }
}
