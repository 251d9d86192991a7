/*
 * Holds the runtime state of one battle unit around a StageUnitEntity and drives its view node.
 * Instances come only from MakeAsync, which sets the index and the dead flag, then loads resources
 * and copies HP and gauge from the entity. HP, burst gauge, status effects and effect color are
 * reactive, so views subscribe instead of polling. The death flag is derived from HP, and node
 * calls are null-checked because the node is assigned from outside. BattleUnitIndex identifies a
 * unit by side and slot and orders allies before enemies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleUnit
    {
        public StageUnitEntity Entity { get; set; }
        public BattleUnitIndex Index { get; private set; }
        public BattleUnitResource Resource { get; private set; }
        /// <summary>
        /// UnitName and GoodMedalType tolerate a missing Entity; the other Entity-backed properties
        /// need one assigned, which no longer holds after Release.
        /// </summary>
        public string UnitName => Entity != null ? Entity.Name : string.Empty;
        public BattleAttribute BattleAttribute => Entity.BattleAttribute;
        public long MaxHp { get; private set; }
        public BattleMedalType? GoodMedalType => Entity?.Unit?.GoodMedalType;
        public MedalEntity ActiveSkillMedal => Entity.ActiveSkillMedal;
        public MedalEntity NextSkillMedal => Entity.NextSkillMedal;
        public MedalEntity BurstMedal => Entity.BurstMedal;

        /// <summary>
        /// Starts at 1 so a unit under construction is not reported dead before InitializeAsync
        /// sets its real HP.
        /// </summary>
        private ReactiveProperty<long> hp = new ReactiveProperty<long>(1);
        public IObservable<long> OnHP => hp;
        public long HP => hp.Value;
        public void SetHp(long hp, long maxHp)
        {
            MaxHp = maxHp;
            this.hp.Value = hp;
        }
        /// <summary>
        /// Clamps to the range 0 through MaxHp. With MaxHp 500 and HP 480, a delta of +50 gives 500
        /// and a delta of -600 gives 0.
        /// </summary>
        public void AddHp(long delta)
        {
            var newHp = this.hp.Value + delta;
            this.hp.Value = newHp < 0 ? 0 : newHp > MaxHp ? MaxHp : newHp;
        }

        private ReactiveProperty<long> burstGage = new ReactiveProperty<long>(0);
        public IObservable<long> OnBurstGage => burstGage;
        public long BurstGage
        {
            get { return burstGage.Value; }
            set { burstGage.Value = value; }
        }
        public int BurstGageMaxCount => Entity.BurstGageMaxCount;
        /// <summary>
        /// The gauge must reach 100, medals must be selectable and the unit alive;
        /// BurstGageMaxCount plays no part here.
        /// </summary>
        public bool IsBurstable => BurstGage >= 100f && IsSelectableMedal && !IsDead;

        /// <summary>
        /// Subscribers are notified only when a list is assigned, not when the current list is
        /// modified in place.
        /// </summary>
        private ReactiveProperty<List<BattleStatusEffectEntity>> statusEffects = new ReactiveProperty<List<BattleStatusEffectEntity>>(new List<BattleStatusEffectEntity>());
        public IObservable<List<BattleStatusEffectEntity>> OnStatusEffects => statusEffects;
        public List<BattleStatusEffectEntity> StatusEffects
        {
            get { return statusEffects.Value; }
            set { statusEffects.Value = value; }
        }
        private Subject<BattleStatusEffectSubType> addStatusEffect = new Subject<BattleStatusEffectSubType>();
        public IObservable<BattleStatusEffectSubType> OnAddStatusEffect
        {
            get { return addStatusEffect; }
        }
        public void InvokeAddStatusEffectEvent(BattleStatusEffectSubType e)
        {
            addStatusEffect.OnNext(e);
        }

        /// <summary>
        /// 行動可能状態
        /// </summary>
        public bool IsActionable => Entity.IsActionable;
        /// <summary>
        /// メダルが使える状態
        /// </summary>
        public bool IsSelectableMedal => Entity.IsSelectableMedal;
        /// <summary>
        /// Built in MakeAsync from hp, so it flips whenever HP crosses to or from zero.
        /// </summary>
        private ReadOnlyReactiveProperty<bool> isDead;
        public IObservable<bool> OnIsDead => isDead;
        public bool IsDead => isDead.Value;
        public bool IsAlive => !IsDead;
        public bool IsAlly => Index.IsAlly;
        public bool IsEnemy => Index.IsEnemy;

        /// <summary>
        /// Raised by ChangeUnitAsync once the unit has been reinitialized with a new entity.
        /// </summary>
        public Subject<Unit> changed = new Subject<Unit>();
        public IObservable<Unit> OnChanged => changed;

        public TimeNode Timer { get; private set; }

        public BattleUnitNode Node { get; set; }

        /// <summary>
        /// Assigning the public field directly skips the node update that the EffectColor setter
        /// performs.
        /// </summary>
        public ReactiveProperty<Color> effectColor = new ReactiveProperty<Color>(Color.white);
        public IObservable<Color> OnEffectColor => effectColor;
        public Color EffectColor
        {
            get { return effectColor.Value; }
            set
            {
                effectColor.Value = value;
                Node?.SetEffectColor(value);
            }
        }

        public void Wait(WaitType waitType)
        {
            Node?.PlayWaitAction(this, waitType);
        }

        public enum WaitType
        {
            Stop,
            Motion,
            ActionEffect,
            Dispose,
        }

        private bool activeLayer = false;
        public bool ActiveLayer
        {
            get { return activeLayer; }
            set
            {
                activeLayer = value;
                Node?.SetActiveLayer(value);
            }
        }

        private Subject<VoiceType> playVoice = new Subject<VoiceType>();
        public IObservable<VoiceType> OnPlayVoice => playVoice;
        public void PlayVoice(VoiceType voiceType)
        {
            playVoice.OnNext(voiceType);
        }

        /// <summary>
        /// Private so that every unit passes through MakeAsync, which sets Index and isDead.
        /// </summary>
        private BattleUnit()
        {
        }

        /// <summary>
        /// Index is set before InitializeAsync because the timer name is built from it. The enemy
        /// flag is the inverse of entity.IsAlly.
        /// </summary>
        public static async Task<BattleUnit> MakeAsync(BattleModel battle, StageUnitEntity entity, CancellationToken? token = null)
        {
            var unit = new BattleUnit();
            unit.Index = new BattleUnitIndex(entity.Index.Value, !entity.IsAlly);
            unit.isDead = unit.hp.Select(x => x <= 0).ToReadOnlyReactiveProperty();
            // Runs whenever the dead flag changes, both on death and on revival. Node is
            // null-checked because a fresh unit has none yet.
            unit.isDead.Subscribe(_ =>
            {
                unit?.Node?.StopAction(0.5f);
            });
            await unit.InitializeAsync(battle, entity, token);
            return unit;
        }

        public async Task InitializeAsync(BattleModel battle, StageUnitEntity entity, CancellationToken? token = null)
        {
            Entity = entity;
            // The timer key combines entity id, side and slot; entity id 1001 as enemy slot 2
            // gives "1001_e2".
            Timer = TimeNode.Battle.MakeNode(Entity.Id.Value + "_" + (Index.IsEnemy ? "e" : "a") + Index.Value);
            Resource = await BattleUnitResource.LoadAsync(battle, entity, token);
            // On cancellation after loading, Entity, Timer and Resource are already replaced, but
            // MaxHp, HP and gauge keep their earlier values.
            if (token != null && token.Value.IsCancellationRequested) return;
            MaxHp = entity.MaxHitPoint;
            hp.Value = entity.CurrentHitPoint.Value;
            BurstGage = entity.CurrentBurstGage;
        }

        /// <summary>
        /// Resyncs from the current Entity. A fresh list copy is assigned so status-effect
        /// subscribers are notified.
        /// </summary>
        public void UpdateData()
        {
            MaxHp = Entity.MaxHitPoint;
            hp.Value = Entity.CurrentHitPoint.Value;
            BurstGage = Entity.CurrentBurstGage;
            StatusEffects = Entity.BattleStatusEffects.ToList();
        }

        /// <summary>
        /// The node gets a Dispose wait before the new entity loads, and changed is raised only
        /// after InitializeAsync returns.
        /// </summary>
        public async Task ChangeUnitAsync(BattleModel battle, StageUnitEntity entity, CancellationToken token)
        {
            Wait(WaitType.Dispose);
            await InitializeAsync(battle, entity, token);
            changed.OnNext(Unit.Default);
        }

        public void Hide()
        {
            Wait(WaitType.Dispose);
            // Setting HP to zero marks the unit dead through isDead, which also stops the node's
            // action.
            hp.Value = 0;
            Node?.Hide();
        }

        /// <summary>
        /// Unlike the other node calls, Node is not null-checked here or in StopAnimation, so it
        /// must be assigned first.
        /// </summary>
        public void Release()
        {
            Entity = null;
            Resource?.Release();
            Node.StopAction();
        }

        public void StopAnimation()
        {
            Node.StopAction();
        }
    }

    public struct BattleUnitIndex : IComparable
    {
        public int Value { get; private set; }
        public bool IsAlly => !IsEnemy;
        public bool IsEnemy { get; private set; }

        public BattleUnitIndex(int value, bool isEnemy)
        {
            Value = value;
            IsEnemy = isEnemy;
        }

        public override bool Equals(object o)
        {
            if (o == null || !(o is BattleUnitIndex)) return false;
            var r = (BattleUnitIndex) o;
            return Value == r.Value && IsEnemy == r.IsEnemy;
        }

        public bool Equals(BattleUnitIndex r)
        {
            return Value == r.Value && IsEnemy == r.IsEnemy;
        }

        /// <summary>
        /// Enemies hash to the negated slot: ally 3 gives 3 and enemy 3 gives -3. Slot 0 on both
        /// sides still hashes to 0, which Equals tells apart.
        /// </summary>
        public override int GetHashCode()
        {
            // 敵はマイナスのindexにして味方との衝突を避ける
            return IsEnemy ? -Value : Value;
        }

        public static bool operator ==(BattleUnitIndex l, BattleUnitIndex r)
        {
            return l.Value == r.Value && l.IsEnemy == r.IsEnemy;
        }

        public static bool operator !=(BattleUnitIndex l, BattleUnitIndex r)
        {
            return l.Value != r.Value || l.IsEnemy != r.IsEnemy;
        }

        /// <summary>
        /// The unboxing cast throws for null or for any object that is not a BattleUnitIndex.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((BattleUnitIndex) obj);
        }

        /// <summary>
        /// Every ally sorts before every enemy, so ally 5 precedes enemy 0; within a side, lower
        /// slot values come first.
        /// </summary>
        public int CompareTo(BattleUnitIndex r)
        {
            if (IsAlly && r.IsEnemy) return -1;
            if (IsEnemy && r.IsAlly) return 1;
            return Value.CompareTo(r.Value);
        }
    }
}
