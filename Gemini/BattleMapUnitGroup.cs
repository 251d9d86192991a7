/*
 * Wraps one squad for the battle map, turning its simulation state into observable streams and
 * properties for views to bind to. InitializeAsync must run first, because it stores the squad
 * that almost every member reads, and it loads the leader's animation and face icon. After that,
 * each Update copies position and direction into reactive properties, publishes the event the path
 * has reached, emits working notifications and chooses the looping animation. Release drops the
 * view-side references (node, mesh, animation object, icon); the squad itself stays attached.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;

namespace Gemini
{
  /// <summary>
  /// Most members are thin pass-throughs to the squad or pairs of a stream plus a setter, so the
  /// state mostly lives in the squad and the streams carry only notifications.
  /// </summary>
  public class BattleMapUnitGroup
  {
    public BattleMapSquad squad;

    public int Index { get; private set; }
    public int SquadNumber { get { return squad.Entity.SquadNumber; } }
    public string UnitGroupName { get; private set; }
    public bool IsGuest { get { return squad.Entity.IsGuest; } }
    public System.Collections.Generic.IEnumerable<StageUnitEntity> Units { get { return squad.Units; } }
    public GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity Leader { get { return squad.Entity.LeaderUnit; } }
    // UI.
    public GameObject Node { get; set; }
    public MeshRenderer Mesh { get; set; }
    public Rect NodeBounds { get; set; }
    public BattleMapHpInfo HpInfo { get; set; }

    /// <summary>
    /// Does nothing while Mesh is null, such as before a node is attached or after Release.
    /// </summary>
    public void SetSortingOrder(int order)
    {
      if (Mesh != null)
      {
        Mesh.sortingOrder = order;
      }
    }

    public void SetSortingOrder(int sortingLayerId, int order)
    {
      if (Mesh != null)
      {
        Mesh.sortingLayerID = sortingLayerId;
        Mesh.sortingOrder = order;
      }
    }

    public long Power { get { return squad.Entity.TotalPower(); } }
    public long Activity { get { return squad.Entity.Activity(); } }
    /// <summary>
    /// Float division of current by max hit points; for example 30 of 120 gives 0.25.
    /// </summary>
    public float HpRate { get { return (float)squad.CurrentHitPoint / squad.MaxHitPoint; } }

    // モデル.
    public System.IObservable<BattleMapEvent> OnReachedEvent { get { return reachedEvent; } }
    public BattleMapEvent ReachedEvent { get { return reachedEvent.Value; } }
    /// <summary>
    /// As a UniRx ReactiveProperty, it notifies only when the value changes, so Update can assign
    /// the same event every frame without resending it.
    /// </summary>
    public ReactiveProperty<BattleMapEvent> reachedEvent = new ReactiveProperty<BattleMapEvent>();
    public bool IsReachedGoal { get { return squad.IsReachedGoal; } }
    public System.IObservable<BattleMapNodeValue> OnWorking { get { return working; } }
    /// <summary>
    /// Unlike reachedEvent, a Subject sends every OnNext, so subscribers get one working
    /// notification per Update while the path is working.
    /// </summary>
    Subject<BattleMapNodeValue> working = new Subject<BattleMapNodeValue>();
    public bool IsWorking { get { return squad.Path != null && squad.Path.IsWorking; } }
    public bool IsWaiting { get { return squad.IsWaiting; } }
    public float WaitingProgress { get { return squad.WaitingProgress; } }
    public void Wait(float seconds) { squad.Wait(seconds); }
    public bool IsAlive { get { return squad.IsAlive; } }
    public bool IsDead { get { return !squad.IsAlive; } }
    public Subject<ActionEffectData> action = new Subject<ActionEffectData>();
    public System.IObservable<ActionEffectData> OnAction { get { return action; } }
    /// <summary>
    /// The setter only pushes to the stream and nothing is stored, so there is no getter.
    /// </summary>
    public ActionEffectData Action { set { action.OnNext(value); } }
    public Subject<BattleMapUnitAnimationType> animation = new Subject<BattleMapUnitAnimationType>();
    public System.IObservable<BattleMapUnitAnimationType> OnAnimation { get { return animation; } }
    public BattleMapUnitAnimationType Animation { set { animation.OnNext(value); } }
    public Subject<BattleMapUnitAnimationType> loopAnimation = new Subject<BattleMapUnitAnimationType>();
    public System.IObservable<BattleMapUnitAnimationType> OnLoopAnimation { get { return loopAnimation; } }
    /// <summary>
    /// Update assigns this on most frames, and each assignment reaches subscribers again even when
    /// the type is unchanged.
    /// </summary>
    public BattleMapUnitAnimationType LoopAnimation { set { loopAnimation.OnNext(value); } }
    public ReactiveProperty<BattleMapUnitEmoteType> emote = new ReactiveProperty<BattleMapUnitEmoteType>(BattleMapUnitEmoteType.None);
    public System.IObservable<BattleMapUnitEmoteType> OnEmote { get { return emote; } }
    public BattleMapUnitEmoteType Emote { get { return emote.Value; } set { emote.Value = value; } }
    /// <summary>
    /// Produces a short pulse: subscribers see the given emote and then None straight after, and
    /// Emote ends up as None.
    /// </summary>
    public BattleMapUnitEmoteType TransientEmote { set { Emote = value; Emote = BattleMapUnitEmoteType.None; } }
    public ReactiveProperty<Vector2> mapPosition = new ReactiveProperty<Vector2>();
    public System.IObservable<Vector2> OnMapPosition { get { return mapPosition; } }
    public Vector2 MapPosition { get { return mapPosition.Value; } set { mapPosition.Value = value; } }
    public ReactiveProperty<int> routeIndex = new ReactiveProperty<int>();
    public System.IObservable<int> OnRouteIndex { get { return routeIndex; } }
    public int RouteIndex
    {
      get
      {
        return routeIndex.Value;
      }
      // The reactive property is updated before squad.SetRoute, so subscribers are notified before
      // the squad's route changes.
      set
      {
        routeIndex.Value = value;
        squad.SetRoute(value);
      }
    }
    public ReactiveProperty<Vector2> mapDirection = new ReactiveProperty<Vector2>();
    public System.IObservable<Vector2> OnMapDirection { get { return mapDirection; } }
    public Vector2 MapDirection { get { return mapDirection.Value; } set { mapDirection.Value = value; } }
    public GameObject SpineAnimation { get; set; }
    public Sprite Icon { get; private set; }

    /// <summary>
    /// The squad is assigned first because SquadNumber and Leader read through it.
    /// </summary>
    public async Task InitializeAsync(BattleMapModel map, BattleMapSquad squad, int index)
    {
      try
      {
        this.squad = squad;
        Index = index;
        // Guest squads get a fixed guest label; other squads get a label built from their squad
        // number.
        UnitGroupName = (squad.Entity.IsGuest ? "ゲスト" : String.Format("第{0}部隊", SquadNumber));
        SpineAnimation = await SpineAnimationManager.Instance.LoadUnitAnimationAsync((long)Leader.UnitId, Leader.VariationNumber);
        Icon = await UnitFaceImageSetting.CreateInstance((long)Leader.UnitId, Leader.VariationNumber).Load(isTemporaryCache: true);
      }
      catch (Exception ex)
      {
        GeLogger.Error(ex);
        throw;
      }
    }

    public void Update()
    {
      // Position and direction are copied every frame, and their reactive properties notify only
      // on change.
      MapPosition = squad.Position.toUnity();
      MapDirection = squad.Direction.toUnity();

      // A waiting squad shows the wait loop and returns early, so no reached event, working
      // notification or other animation is produced that frame.
      if (squad.IsWaiting)
      {
        LoopAnimation = BattleMapUnitAnimationType.Wait;
        return;
      }
      else if (squad.Path != null)
      {
        // The reached event is read from the squad's current event node while the path is working
        // or ready for an event.
        if (squad.Path.IsWorking || squad.Path.IsReadyForEvent)
        {
          reachedEvent.Value = squad.EventNode.Value.Event;
        }
      }

      if (IsWorking)
      {
        working.OnNext(squad.EventNode.Value);
      }

      // Reached with a null Path when the squad is not waiting, so the path is checked here.
      if (IsWorking)
      {
        LoopAnimation = BattleMapUnitAnimationType.Working;
      }
      else if (squad.Path != null && squad.Path.IsRunning)
      {
        LoopAnimation = BattleMapUnitAnimationType.Run;
      }
      else if (!squad.IsReachedGoal)
      {
        // A squad that reached its goal while not running gets no new loop animation, so the last
        // one sent stays in effect.
        LoopAnimation = BattleMapUnitAnimationType.Wait;
      }
    }

    public void Release()
    {
      // Only references are cleared; the subjects and reactive properties stay usable.
      Node = null;
      Mesh = null;
      SpineAnimation = null;
      Icon = null;
    }
  }
}
