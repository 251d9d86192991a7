/*
 * Builds and drives a battle map page from the quest stage held by the QuestService singleton.
 * InitializeAsync hooks the current map's callbacks to private methods that republish them through
 * UniRx subjects for views to subscribe to. It then loads resources and creates routes, unit
 * groups and enemy groups, in that order, because route selection needs the unit groups and spot
 * activation needs the enemy groups. BeginEvent and EndEvent move the State reactive property
 * through Event, BattleStart, EndEvent and Run around calls to the map. Finalize releases and
 * clears everything, stops sound effects and voice, and raises OnFinalize last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using Gemini.Resource;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service.Internal.Context;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using GeServerAgent.Utility;

namespace Gemini
{
    public class BattleMapModel : PageModelBase
    {
        /// <summary>
        /// Both resources are assigned in the inspector. eventResource must be set before
        /// InitializeAsync, which calls LoadMapAsync on it. Finalize sets both fields to null, so
        /// their accessors return null after that.
        /// </summary>
        [SerializeField] private BattleMapEventResource eventResource = null;
        [SerializeField] private BattleMapUiResource uiResource = null;
        /// <summary>
        /// These plain subjects replay nothing. Subscribers only see values published after they
        /// subscribe, so views must subscribe before InitializeAsync starts the map callbacks.
        /// </summary>
        private Subject<Color> changeBackgroundColor = new Subject<Color>();
        private Subject<int> updateMap = new Subject<int>();
        private Subject<Unit> adjustUnitGroups = new Subject<Unit>();
        private Subject<BattleMapNodeValue> showMapNode = new Subject<BattleMapNodeValue>();
        private Subject<Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge> showMapEdge =
            new Subject<Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge>();
        private Subject<bool> switchMapAndUnitGroup = new Subject<bool>();
        public bool IsPermissionRetire { get; set; } = true;
        public bool IsVisibleResult { get; set; } = true;
        private Subject<BattleMapNodeValue> addEvent = new Subject<BattleMapNodeValue>();

        public SceneModel Model { get; private set; }

        /// <summary>クエストステージ情報</summary>
        public QuestStageContext Stage { get { return QuestService.Instance.Context.Stage; } }

        /// <summary>バトル用マップ情報</summary>
        public BattleMapGraph Graph { get { return Stage.CurrentMap.Graph; } }

        /// <summary>UIに対する操作モデル。UI<->ModelViewは常に通信しているはずなので</summary>
        public BattleMapViewModel View { get; private set; }

        /// <summary>カメラに対する操作モデル。UI<->カメラは常に通信しているはずなので</summary>
        public BattleMapCameraModel Camera { get; private set; }

        /// <summary>マップパーツ集（根幹）</summary>
        public BattleMapEventResource EventResource { get { return eventResource; } }

        /// <summary>マップパーツ集（装飾付き）</summary>
        public BattleMapResourceData Resource { get; private set; }
        
        /// <summary>バトルマップのUI素材集</summary>
        public BattleMapUiResource UiResource { get { return uiResource; } }

        /// <summary>背景描画</summary>
        public IObservable<Color> OnChangeBackgroundColor { get { return changeBackgroundColor; } }
        public void ChangeBackgroundColor(Color backgroundColor) { changeBackgroundColor.OnNext(backgroundColor); }

        /// <summary>指定されたフラグのイベントですが、ビジュアルノベル用</summary>
        public IObservable<int> OnUpdateMap { get { return updateMap; } }
        /// <summary>
        /// InitializeAsync assigns this to the map's OnUpdateFlag, so the map forwards flag numbers
        /// to OnUpdateMap subscribers.
        /// </summary>
        private void UpdateMap(int flagNumber) { updateMap.OnNext(flagNumber); }

        /// <summary>移動と同時にマップイベントを発生させるアニメーションや、表示非表示</summary>
        public IObservable<Unit> OnAdjustUnitGroups { get { return adjustUnitGroups; } }
        public void AdjustUnitGroups() { adjustUnitGroups.OnNext(Unit.Default); }

        /// <summary>ノードの地点を表示するのですが、未入場のノードの全表示に使われます</summary>
        public IObservable<BattleMapNodeValue> OnShowMapNode { get { return showMapNode; } }
        /// <summary>
        /// InitializeAsync assigns this and ShowMapEdge to the map's first-arrival callbacks.
        /// </summary>
        public void ShowMapNode(BattleMapNodeValue node) { showMapNode.OnNext(node); }
        /// <summary>エッジのルートを表示するのだが、未入場のエッジの全表示に使われます</summary>
        public IObservable<Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge> OnShowMapEdge { get { return showMapEdge; } }
        public void ShowMapEdge(Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge index) { showMapEdge.OnNext(index); }

        /// <summary>移動先選択時、マップとユニットの表示非表示切替</summary>
        public IObservable<bool> OnSwitchMapAndUnitGroup { get { return switchMapAndUnitGroup; } }
        public void SwitchMapAndUnitGroup(bool isActive) { switchMapAndUnitGroup.OnNext(isActive); }

        public IObservable<BattleMapNodeValue> OnAddEvent { get { return addEvent; } }

        /// <summary>
        /// Objects are grouped by node index, and the list is created the first time a node gets an
        /// object. The returned chip is the same instance that is stored, so later changes to its
        /// fields are seen through FindMapObjects.
        /// </summary>
        public MapObject AddMapObject(int nodeIndex, Sprite sprite, Vector2 place, float scale, bool isBack)
        {
            List<MapObject> objects;
            if (!mapObjects.TryGetValue(nodeIndex, out objects))
            {
                objects = new List<MapObject>();
                mapObjects[nodeIndex] = objects;
            }
            MapObject chip = new MapObject() { sprite = sprite, place = place, scale = scale, isBack = isBack };
            objects.Add(chip);
            return chip;
        }
        /// <summary>AddMapObject で追加したオブジェクトを取得します</summary>
        public List<MapObject> FindMapObjects(int nodeIndex)
        {
            List<MapObject> result;
            // Returns null, not an empty list, for a node that never had an object added.
            // Otherwise it returns the stored list itself, so changes made by the caller affect
            // the stored data.
            if (!mapObjects.TryGetValue(nodeIndex, out result)) { return null; }
            return result;
        }
        private Dictionary<int, List<MapObject>> mapObjects = new Dictionary<int, List<MapObject>>();
        public class MapObject
        {
            public Sprite sprite;
            public Vector2 place;
            public float scale;
            public bool isBack;
        }
        /// <summary>
        /// Reads the stage's current state entity on every access; nothing is cached.
        /// </summary>
        public bool IsCleared { get { return QuestService.Instance.Context.Stage.CurrentState.Entity.IsCleared; } }
        
        /// <summary>
        /// マップイベントが見えそうな範囲に進入したときに送られる。つまり、登録したノードが見える可能性がある時
        /// </summary>
        /// <param name="node"></param>
         private void AddEvent(BattleMapNodeValue node)
		{			
			// Uses FindEnemyGroup, which calls First, so an enemy event whose spot key has no
			// matching group throws InvalidOperationException.
			if (node.Event.EventType == BattleMapEventType.Enemy)
			{
				//先に出現有効状態を切り替えておく。でないと出現条件を満たしているかがまだ不正
				FindEnemyGroup(node.Event.SpotKey).IsActive = true;
			}
            // Published after activation, so OnAddEvent subscribers already see the enemy group as
            // active.
            addEvent.OnNext(node);
        }
		
        private Subject<BattleMapNodeValue> removeEvent = new Subject<BattleMapNodeValue>();
        public IObservable<BattleMapNodeValue> OnRemoveEvent { get { return removeEvent; } }
        /// <summary>
        /// マップイベントが見えなくなる範囲に去るときに送られる
        /// </summary>
        /// <param name="node"></param>
        private void RemoveEvent(BattleMapNodeValue node) { removeEvent.OnNext(node); }

        /// <summary>ユニットを指定位置で入場待機させるイベントが呼ばれたエントリ</summary>
        public BattleMapUnitGroup CurrentEventUnitGroup { get; private set; }
        /// <summary>現在のマップイベント</summary>
        public BattleMapEvent CurrentEvent { get { return Stage.CurrentMap.CurrentEventNode.Value.Event; } }
        /// <summary>紙芝居再生</summary>
        private Subject<string> playScneario = new Subject<string>();
        public IObservable<string> OnPlayScenario { get { return playScneario; } }
        public void PlayScenario(string scenarioResourceId) { playScneario.OnNext(scenarioResourceId); }

        /// <summary>紙芝居の終了通知</summary>
        private Subject<Unit> endScneario = new Subject<Unit>();
        public IObservable<Unit> OnEndScenario { get { return endScneario; } }
        public void EndScenario() { endScneario.OnNext(Unit.Default); }

        private Subject<Unit> _playUiTutorial = new Subject<Unit>();
        public IObservable<Unit> OnPlayUiTutorial { get { return _playUiTutorial; } }
        public void PlayUiTutorial() { _playUiTutorial.OnNext(Unit.Default); }
        
        /// <summary>
        ///  マップイベントの開始要求。通常は停止してるはずのイベントの実行処理に入る
        /// </summary>
        public void BeginEvent()
        {
            // イベントの対象となるユニットを決定する
            CurrentEventUnitGroup = UnitGroups.First(ug => ug.squad == Stage.CurrentMap.CurrentEventSquad);

            // State is set before ExecuteEvent, and OnState subscribers react at once because a
            // ReactiveProperty pushes each change.
            State = BattleMapState.Event;
            Stage.CurrentMap.ExecuteEvent();  // ここでサーバーからイベントを取って来る
            // Branches on the event fetched by ExecuteEvent. An enemy event leaves State at
            // BattleStart for the battle flow to continue, and a scenario event waits for the
            // novel to play.
            if (Stage.CurrentMap.CurrentEventNode.Value.IsEvent(BattleMapEventType.Enemy))
            {
                State = BattleMapState.BattleStart; // イベントを継続
            }
            else if (Stage.CurrentMap.CurrentEventNode.Value.IsEvent(BattleMapEventType.Scenario))
            {   // シナリオがあるのでノベルに入る
                // The as cast gives null if the event is not a BattleMapScenarioEvent, and in that
                // case null is published as the resource id.
                PlayScenario((CurrentEvent as BattleMapScenarioEvent)?.ScenarioResourceId);
            }
            else {	// そのほかは事後解決スタイルなので、イベントをすぐ終えてしまう
                // Here State goes Event, EndEvent, Run within this single call.
                EndEvent();
            }
        }

        /// <summary>
        /// マップイベントを終了する。
        /// </summary>
        public void EndEvent()
        {
            // Subscribers see EndEvent before the map is told the event ended, and then see Run.
            State = BattleMapState.EndEvent;
            Stage.CurrentMap.EndEvent();  // サーバー様にイベントが終わることを通知する
            State = BattleMapState.Run;
        }

        /// <summary>
        /// A UniRx ReactiveProperty sends its current value on subscribe and skips values equal to
        /// the last one. Before the first assignment, the value is the enum's default.
        /// </summary>
        public IObservable<BattleMapState> OnState { get { return state; } }
        public BattleMapState State
        {
            get { return state.Value; }
            set { state.Value = value; }
        }
        private ReactiveProperty<BattleMapState> state = new ReactiveProperty<BattleMapState>();	// 内部プロパティってかフィールド

        public IObservable<bool> OnPaused { get { return paused; } }
        public bool Paused
        {
            get { return paused.Value; }
            set { paused.Value = value; }
        }
        private ReactiveProperty<bool> paused = new ReactiveProperty<bool>(false); // 内部プロパティってかフィールド
        
        public IObservable<bool> OnPauseAll { get { return pauseAll; } }
        public bool PauseAll
        {
            get { return pauseAll.Value; }
            set { pauseAll.Value = value; }
        }
        private ReactiveProperty<bool> pauseAll = new ReactiveProperty<bool>(false); // 内部プロパティってかフィールド

        public IObservable<float> OnSpeed { get { return speed; } }
        /// <summary>
        /// The getter reads the stored context value, but the setter truncates it to int before
        /// storing and still publishes the float. For example, setting 1.5 stores 1 and sends 1.5
        /// to OnSpeed, and then Speed reads 1.
        /// </summary>
        public float Speed
        {
            get { return QuestService.Instance.Context.BattleMapSpeed; }
            set
            {
                QuestService.Instance.Context.BattleMapSpeed = (int)value;
                speed.OnNext(value);
            }
        }
        private Subject<float> speed = new Subject<float>();

        /// <summary>
        /// Reads true only when the floor flag is set and the quest is a dungeon quest. The setter
        /// writes only the flag, so setting true outside a dungeon still reads false.
        /// </summary>
        public bool IsFullAuto
        {
            get
            {
                return BattleMapService.Instance.FloorFullAuto && QuestService.Instance.Context.IsDungeonQuest;
            }
            set
            {
                BattleMapService.Instance.FloorFullAuto = value;
            }
        }
        /// <summary>
        /// 戦闘設定を保存
        /// </summary>
        public void SaveBattleSettings()
        {
            // The async lambda becomes a fire-and-forget handler, so this method returns before
            // saving ends. Errors never reach the caller and are sent to ExceptionHandler instead.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                try
                {
                    await OptionService.Instance.SaveBattleSettings();
                }
                catch (Exception ex)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }
            });
        }

        public IObservable<BattleMapInvokeMethodInfo> OnInvokeMethod { get { return _invokeMethod; } }

        /// <summary>
        /// Only publishes the name and object pair; any handling is done by OnInvokeMethod
        /// subscribers.
        /// </summary>
        public void Invoke(BattleMapInvokeMethodInfo arg) { _invokeMethod.OnNext(arg); }

        private Subject<BattleMapInvokeMethodInfo> _invokeMethod = new Subject<BattleMapInvokeMethodInfo>();

        /// <summary>
        /// Exposes the subject itself, so holders can push to it as well as subscribe.
        /// </summary>
        public Subject<Unit> OnFinalize { get { return finalize; } }
        public Subject<Unit> finalize = new Subject<Unit>();

        /// <summary>
        /// Hides this object while the movie flag is true. The this != null check uses Unity's
        /// overloaded equality to skip a destroyed component. The subscription is tied to the
        /// lifetime of both this component and the model.
        /// </summary>
        public override void Initialize(SceneModel model)
        {
            Model = model;
            // 動画再生中はスクロールからゲームを非表示にする（AndroidのSurfaceViewがスクロールに追随しないため。）
            model.OnMoviePlayingForAndroid.Subscribe(isPlaying =>
            {
                if (this != null && gameObject != null)
                {
                    gameObject.SetActive(!isPlaying);
                }
            }).AddTo(this).AddTo(model);
        }

        public override void Finalize(SceneModel model)
        {
            // 以下、UIのスレッドを止めないと参照できなくなったリソースを強制的に参照してしまう
            View = null;
            // View and Camera are null from here on, so subscribers that handle OnFinalize must
            // not use them.
            Camera = null;
            // Each group is released before the list is cleared, because after clearing they can
            // no longer be reached here.
            foreach (var ug in UnitGroups) { ug.Release(); }
            UnitGroups.Clear();
            EnemyGroups.Clear();
            // Resource is a Unity object, so it is destroyed explicitly before the reference is
            // dropped.
            if (Resource != null) { UnityEngine.Object.Destroy(Resource); }
            uiResource = null;
            eventResource = null;
            Resource = null;
            Routes.Clear();
            CurrentEventUnitGroup = null;

            // BGMとSEはこの時点で停止しないと、シーン変わってもバトル中のSEが凄い勢いで出続けるぞ
            AudioManager.Instance.StopSe();
            // Only sound effects and voice are stopped; BGM is left to other code.
            VoiceManager.Instance.StopVoice();

            // Raised last, so handlers run after every reference above is cleared.
            finalize.OnNext(Unit.Default);    // バトル側に向けて終了を告げた後
        }

        public async Task InitializeAsync()
        {
            // Unpauses the map's time node in case an earlier run left it paused.
            TimeNode.Map.Paused = false;
            // A stored speed of zero or less is raised to 1 before it is published, so OnSpeed
            // never starts with a non-positive value.
            if (QuestService.Instance.Context.BattleMapSpeed <= 0)
            {
                QuestService.Instance.Context.BattleMapSpeed = 1;
            }
            speed.OnNext(QuestService.Instance.Context.BattleMapSpeed);
            // These hooks are set before any awaits, so the map can call them during loading.
            Stage.CurrentMap.OnUpdateFlag = UpdateMap;
            Stage.CurrentMap.OnFirstArriveNode = ShowMapNode;
            Stage.CurrentMap.OnFirstArriveEdge = ShowMapEdge;
            Stage.CurrentMap.OnAddEvent = AddEvent;
            Stage.CurrentMap.OnRemoveEvent = RemoveEvent;
            await eventResource.LoadMapAsync(Stage.CurrentMap);
            // A Resource that is already loaded is reused, so a second call does not load it
            // again.
            if (Resource == null)
            {
                Resource = await BattleMapResourceManager.Instance.LoadResourceDataAsync(Stage.CurrentMap.MapChipResourceId, false);
            }
			await BattleMapResourceManager.Instance.LoadEventAction();

            // 全てがロードできてからインスタンス化する。先にやるとインスタンスがnull
            Routes = Stage.CurrentMap.Entity.Routes.OrderBy(r => r.Number).Select(r => new BattleMapRoute(Stage.CurrentMap, r.Number)).ToList();

            // Created only after routes exist; routes are built once loading ends, since earlier
            // instances would be null.
            Camera = new BattleMapCameraModel();
            View = new BattleMapViewModel();

            // Only living squads get a group. Each group receives the current count as its index,
            // so with two living squads the indices are 0 and 1.
            foreach (var squad in Stage.CurrentMap.Squads.Where(s => s.IsAlive))
            {   // 各隊ごとに、MapEventUnitを継承した隊伍を登録する。リストの中に、移動の都合上２つ編成できる
                var battleUnit = new BattleMapUnitGroup();
                // Awaited one at a time so that indices match the order in the list.
                await battleUnit.InitializeAsync(this, squad, UnitGroups.Count);
                UnitGroups.Add(battleUnit);
            }
            var retryInfo = QuestService.Instance.Context.Retry;
            // Saved retry routes are applied only if IsValidRoute accepts them; otherwise
            // RouteSelector picks the routes.
            if (IsValidRoute(retryInfo?.InitialRouteNumbers))
            {
                for (int i = 0; i < UnitGroups.Count; i++)
                {   // 保存されたルートを設定
                    // Entry i goes to group i, which is why IsValidRoute needs one entry per
                    // group.
                    UnitGroups[i].RouteIndex = retryInfo.InitialRouteNumbers[i];
                }
            }
            else
            {
                // 初期ルートを選択
                new RouteSelector(Routes).Select(UnitGroups);
            }

            // ここでエネミー隊をロードするんだけど、おそらくロードするノード側で登録しなおしてしまう
            EnemyGroups = Graph.Data.EventList.Where(ev => ev.EventType == BattleMapEventType.Enemy)
                                .Select(ev => new BattleMapEnemyGroup(ev)).ToList();

            // 出現スポット一覧を求める
            var spotKeys = Graph.EventNodes().Where(n => n.Value.IsEvent(BattleMapEventType.Enemy)).Select(n => n.Value.Event.SpotKey);
            // 出現スポットはこの時点を持って表示状態に更新されている必要がある
            foreach (var key in spotKeys)
            {
                // Each enemy spot in the graph must be active once initialization ends; a spot key
                // with no group makes FindEnemyGroup throw.
                FindEnemyGroup(key).IsActive = true;
            }
        }

        /// <summary>
        /// ルートインデックスの数が、データのユニットグループの数と同じであるか0以上route数未満かどうか
        /// </summary>
        private bool IsValidRoute(int[] initialRouteIndices)
        {
            // Example: with 2 groups and 3 routes, [0, 2] passes, [0, 3] fails the range check and
            // [1] fails the length check.
            if (initialRouteIndices == null) { return false; }
            if (initialRouteIndices.Length != UnitGroups.Count) { return false; }
            return initialRouteIndices.All(i => 0 <= i && i < Routes.Count);
        }

        /// <summary>
        /// Returns the first loaded action whose type and subtype both match, or null if there is
        /// none.
        /// </summary>
        public BattleMapEventAction FindEventAction(BattleMapEventActionType eventActionType, BattleMapEventSubType eventSubType)
        {
			return SingletonMonoBehaviour<BattleMapResourceManager>.Instance.EventActions
				.FirstOrDefault(e => e.EventActionType == eventActionType && e.EventSubType == eventSubType);
		}

        /// <summary>
        /// Like FindEventAction, but the subtype is fixed to StatusEffectAdd and the status effect
        /// must match too.
        /// </summary>
        public BattleMapEventAction FindStatusEffectAddAction(BattleMapEventActionType eventActionType, BattleStatusEffect statusEffect)
        {
            return SingletonMonoBehaviour<BattleMapResourceManager>.Instance.EventActions
                .FirstOrDefault(e => e.EventActionType == eventActionType && e.EventSubType == BattleMapEventSubType.StatusEffectAdd && e.StatusEffect == statusEffect);
        }
        /// <summary>
        /// 特定スポットを指定して敵編成の情報を取得する
        /// 敵スポットが１こしかないので、本来リストである必要がない
        /// </summary>
        /// <param name="spotKey"></param>
        /// <returns></returns>
        public BattleMapEnemyGroup FindEnemyGroup(string spotKey) { return EnemyGroups.First(x => x.SpotKey == spotKey); }

        /// <summary>
        /// 隊伍を保持するリスト。どこかで（おそらくBattleSceneのなかで）当たり判定を取っている。
        ///	そこから位置情報を参照されているのでクラス内変数にしてはならぬ
        /// </summary>
        public List<BattleMapUnitGroup> UnitGroups { get; private set; } = new List<BattleMapUnitGroup>();
        /// <summary>
        /// Built in InitializeAsync with one group per enemy event in the graph data, and cleared
        /// in Finalize.
        /// </summary>
        public List<BattleMapEnemyGroup> EnemyGroups { get; private set; } = new List<BattleMapEnemyGroup>();

        /// <summary>
        /// Sorted by route Number, so IsValidRoute and RouteIndex use positions in this list.
        /// </summary>
        public List<BattleMapRoute> Routes { get; private set; } = new List<BattleMapRoute>();

        /// <summary>
        /// Sets State to Goal directly, with no call to the map or the server.
        /// </summary>
        public void Debug_ClearMap() { State = BattleMapState.Goal; }

    }
    /// <summary>
    /// Payload published through Invoke to OnInvokeMethod subscribers.
    /// </summary>
    public class BattleMapInvokeMethodInfo
    {
        public string MethodName { get; set; }
        public object ObjectType { get; set; }
    }
}
