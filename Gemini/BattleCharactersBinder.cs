/*
 * Creates the on-screen units and the post-battle loot for a battle. Bind makes Characters and
 * Enemies containers and builds a BattleUnitNode whenever the model initializes a unit. Outside
 * raids, it turns each drop event into a loot sequence. Ally nodes are rebuilt with a fade-in
 * whenever the unit changes. Loot items report their states to one shared subject, which pulls
 * coins before boxes and signals completion once every item has been collected.
 */
using System;
using UniRx;
using UnityEngine;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Service.Internal.Context;
using Spine.Unity.Gemini;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class BattleCharactersBinder : DefaultBinder
    {
        [SerializeField] private QuadMeshRenderer unitQuadMeshPrefab;
        [SerializeField] private BoneFollowerEx boneShadowPrefab;
        [SerializeField] private GameObject pivotShadowPrefab;
        [SerializeField] public BattleDropItem coinPrefab;
        [SerializeField] public BattleDropItem treasureBoxPrefab;

        private Transform characters = null;
        private Transform enemies = null;

        public override void Bind(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();
            battle.Field.SetTransform(this.transform);

            characters = new GameObject("Characters").transform;
            characters.SetParent(this.transform);
            enemies = new GameObject("Enemies").transform;
            enemies.SetParent(this.transform);

            battle.OnInitializeUnit.Subscribe(unit =>
            {
                InitializeNode(unit, battle);
            }).AddTo(Disposables);

            if (!battle.Context.IsRaid)
            {
                // SelectMany runs each drop sequence as its own inner stream, so overlapping drops
                // proceed side by side.
                battle.OnDropItem.SelectMany(unit => PlayDropItemAnimation(battle, unit)).Subscribe().AddTo(Disposables);
            }
        }

        #region Node

        public void InitializeNode(BattleUnit u, BattleModel battle)
        {
            MakeNode(u, battle);

            if (u.IsAlly)
            {
                // Each change reruns UnitChangeAnimation, which rebuilds the node before fading it
                // in.
                u.OnChanged.SelectMany(_ => UnitChangeAnimation(u, battle)).Subscribe().AddTo(Disposables);
            }
        }

        public void MakeNode(BattleUnit u, BattleModel battle)
        {
            // Destroying the old node first keeps a rebuild from leaving a second set of visuals.
            u.Node?.Destroy();
            u.Node = new BattleUnitNode(battle, u, (u.IsEnemy ? enemies : characters), unitQuadMeshPrefab, boneShadowPrefab, pivotShadowPrefab);
            u.Wait(BattleUnit.WaitType.ActionEffect);
        }

        private IEnumerator UnitChangeAnimation(BattleUnit unit, BattleModel battle)
        {
            MakeNode(unit, battle);
            // Starting fully transparent hides the new node until the fade. The mapping scales
            // white by the interpolation value, so 0 is transparent black and 1 is opaque white,
            // over 0.5 s of battle time.
            unit.EffectColor = new Color(0, 0, 0, 0);

            yield return CoroutineUtil.Move<Color>((color) =>
            {
                if (null != unit)
                {
                    unit.EffectColor = color;
                }
            },
            s => s * Color.white,
            0.5f, () => TimeNode.Battle.Delta);
        }

        private IObservable<BattleDropItem> PlayDropItemAnimation(BattleModel battle, BattleUnit unit)
        {
            var treasure = QuestService.Instance.Context.Stage.GetBattleTreasureCount(battle.Context.SpotKey);

            var onState = new UniRx.Subject<BattleDropItem>();
            var items = new List<BattleDropItem>();
            if (treasure.GoldCount > 0)
            {
                AudioManager.Instance.PlaySe("se_501");
                // Gold is split across 32 coins, and coin 0 also takes the remainder. With 100
                // gold, coin 0 credits 7 and the rest credit 3 each, for 100 in total. With 10
                // gold, all of it goes to coin 0.
                int coinNum = 32;
                // AddRange enumerates the lazy Select at once, so every item is created, dropped
                // and wired here.
                items.AddRange(Enumerable.Range(0, coinNum).Select(i =>
                {
                    int plus = treasure.GoldCount / coinNum + ((i == 0) ? treasure.GoldCount % coinNum : 0);
                    return MakeDropItem(battle, unit, BattleDropItem.ItemType.Coin, i, coinNum, onState, (item) =>
                    {
                        battle.AddCoin(plus);
                    });
                }));
            }
            if (treasure.BoxCount > 0)
            {
                AudioManager.Instance.PlaySe("se_503");
                items.AddRange(Enumerable.Range(0, treasure.BoxCount).Select(i => MakeDropItem(battle, unit, BattleDropItem.ItemType.Box, i, treasure.BoxCount, onState, (item) =>
                {
                    AudioManager.Instance.PlaySe("se_504");
                    battle.AddTreasure(1);
                })));
            }
            // Checks all items, coins and boxes together, for one state.
            Predicate<BattleDropItem.StateType> isAll = state => items.All(i => i.State == state);
            Action<BattleDropItem.ItemType, float, float> pull = (itemType, delay, plusDelay) =>
            {
                foreach (var i in items.Where(i => i.Item == itemType))
                {
                    // The captured delay grows before each pull, so coins leave at 0.05, 0.10,
                    // 0.15 s and boxes at 0.7, 0.9 s and so on.
                    i.Pull(delay += plusDelay);
                }
            };
            if (treasure.GoldCount > 0)
            {
                // Coins are pulled once every item has settled in Wait. The first coin to be
                // collected plays a sound and starts the boxes.
                onState.Where(_ => isAll(BattleDropItem.StateType.Wait)).First().Subscribe(_ => pull(BattleDropItem.ItemType.Coin, 0.0f, 0.05f));
                onState.Where(i => i.Item == BattleDropItem.ItemType.Coin && i.State == BattleDropItem.StateType.Get).First().Subscribe(_ =>
                {
                    AudioManager.Instance.PlaySe("se_502");
                    pull(BattleDropItem.ItemType.Box, 0.5f, 0.2f);
                });
            }
            else
            {
                // Without gold, boxes start as soon as everything waits.
                onState.Where(_ => isAll(BattleDropItem.StateType.Wait)).First().Subscribe(_ => pull(BattleDropItem.ItemType.Box, 0.5f, 0.2f));
            }
            // Completes the SelectMany in Bind with one value once every item is collected.
            return onState.Where(_ => isAll(BattleDropItem.StateType.Get)).First();
        }

        private BattleDropItem MakeDropItem(BattleModel battle, BattleUnit unit, BattleDropItem.ItemType itemType, int index, int count, UniRx.Subject<BattleDropItem> onState, System.Action<BattleDropItem> onGet)
        {
            BattleDropItem item = null;
            switch (itemType)
            {
                case BattleDropItem.ItemType.Coin: item = MakeCoin(battle, unit); break;
                case BattleDropItem.ItemType.Box: item = MakeBox(battle, unit, index, count); break;
                // Unknown types yield null without touching the subject.
                default: return null;
            }

            item.transform.rotation = Camera.main.transform.rotation;
            // Forwarding every state change lets the shared subject re-check the whole set.
            item.OnState.Subscribe(_ => onState.OnNext(item));
            // On collection, the credit callback runs before the object is destroyed.
            item.OnState.Where(s => s == BattleDropItem.StateType.Get).First().Subscribe(_ =>
            {
                onGet?.Invoke(item);
                if (null != item.gameObject)
                {
                    GameObject.Destroy(item.gameObject);
                }
            });
            item.Drop();
            return item;
        }

        private BattleDropItem MakeCoin(BattleModel battle, BattleUnit unit)
        {
            var item = GameObject.Instantiate(coinPrefab, this.transform);
            item.Initialize(BattleDropItem.ItemType.Coin, this.GetInitialCoinPosition(unit), this.GetInitialCoinVelocity(), battle.View.GoldIconPosition, unit.Node.FloorHeights[0]);
            return item;
        }

        private BattleDropItem MakeBox(BattleModel battle, BattleUnit unit, int index, int count)
        {
            var item = GameObject.Instantiate(treasureBoxPrefab, this.transform);
            item.Initialize(BattleDropItem.ItemType.Box, this.GetInitialBoxPosition(unit, index, count), this.GetInitialBoxVelocity(), battle.View.TreasureBoxIconPosition, unit.Node.FloorHeights[0]);
            return item;
        }

        private Vector3 GetInitialCoinPosition(BattleUnit unit)
        {
            var zeroHeight = unit.Node.FloorHeights[0];
            // A random offset inside a sphere flattened to half depth, placed around the unit's
            // center.
            var result = Vector3.Scale(UnityEngine.Random.insideUnitSphere, new Vector3(1.00f, 1.00f, 0.50f)) + unit.Node.PositionConsiderMultiple(unit) + unit.Node.LocalCenterConsiderMultiple(unit);

            // A low start is raised to 3 above the floor: floor 0 and y 1.2 become 3.
            var clip = 3;
            if (result.y - zeroHeight < clip)
            {
                result.y = zeroHeight + clip;
            }

            return result;
        }

        private Vector3 GetInitialCoinVelocity()
        {
            // Random velocity in x and y only, within a unit circle.
            return Vector3.Scale(UnityEngine.Random.insideUnitSphere, new Vector3(1.00f, 1.00f, 0.00f));
        }

        private Vector3 GetInitialBoxPosition(BattleUnit unit, int index, int count)
        {
            var range = 3;
            var zeroHeight = unit.Node.FloorHeights[0];
            // Spreads boxes over 1.5 units: 3 boxes sit at -0.75, 0 and 0.75. A single box sits at
            // 0, which also avoids dividing by zero.
            var offsetX = (count == 1) ? 0.0f : (range * 0.5f) * ((index / (float)(count - 1)) - 0.5f);
            // Only the y of the local center is used, and each later box sits 0.05 deeper.
            var result = unit.Node.PositionConsiderMultiple(unit) + new Vector3(offsetX, unit.Node.LocalCenterConsiderMultiple(unit).y, 0.5f + (index * 0.05f));

            var clip = 3;
            if (result.y - zeroHeight < clip)
            {
                result.y = zeroHeight + clip;
            }

            return result;
        }

        private Vector3 GetInitialBoxVelocity()
        {
            return Vector3.zero;
        }
        
        #endregion
    }
}
