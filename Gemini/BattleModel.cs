/*
 * Holds the state of one battle scene and passes it to other components through UniRx subjects and
 * reactive properties: views subscribe to the On… streams while battle logic calls the matching
 * methods. Setup runs Initialize, then InitializeAsync, which resets time nodes and turn counters
 * and reads auto and speed choices from the quest context, then LoadAsync, which creates a
 * BattleUnit for each living ally and enemy. Auto, burst, guardian and speed choices live in the
 * shared quest context and are copied into the Current… snapshot properties by UpdateCurrentAuto,
 * which ComputeCommand calls before it publishes a command. A received computed result sets State
 * to Link, and each change of State to Standby advances the turn counters unless that one
 * increment is blocked. Finalize releases units, guardian and loaded resources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using GeServerAgent;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal.Context;
using GeServerAgent.Security;
using Gemini.Resource.Sound;
using BattleContext = GeServerAgent.Model.Service.Internal.Context.BattleContext;


namespace Gemini
{
    /// <summary>
    /// Exposes both a synchronous lifecycle (Initialize, Load, Finalize) and an awaited one
    /// (InitializeAsync, LoadAsync), all of which receive the owning SceneModel.
    /// </summary>
    public class BattleModel : MonoBehaviour, ISceneModel, ISceneAsyncModel
    {
        [SerializeField]
        BattleResourceModel resource;

        [SerializeField]
        BattleField field;


        public bool ShowEscapeAnim = false;
        public bool IsPursuitTarn = false;
        public bool IsEscape = false;

        // ターン進行用
        public bool IsTurnCountBlock = false;

        /// <summary>
        /// Read once when the component is created; the auto and speed properties below read and
        /// write through it, and Finalize sets it to null.
        /// </summary>
        public QuestContext QuestContext = ServerProvider.Model.Quest.Context;
        /// <summary>
        /// Looked up on every access rather than cached, so it always returns whatever context the
        /// battle service currently reports.
        /// </summary>
        public BattleContext Context => ServerProvider.Model.Battle.GetCurrentBattleContext();

        #region BGMのためのダーティーな実装
        //　再生されてる音声のHandle
        public List<IDisposable> unitVoiceDisposeList = new List<IDisposable>();
        #endregion

        #region Models
        public SceneModel Model { get; private set; }
        public BattleViewModel View { get; private set; }
        public BattleCameraModel Camera { get; private set; }
        public BattleResourceModel Resource => resource;
        public BattleTutorialModel Tutorial { get; private set; }
        public BattleField Field => field;


        /// <summary>
        /// Ally units; InitializeUnit adds to this list or to enemies depending on the entity's
        /// IsAlly, DestroyUnit removes by the unit's IsAlly, and Finalize clears both.
        /// </summary>
        List<BattleUnit> characters = new List<BattleUnit>();

        /// <summary>
        /// A read-only view over the live list, so callers see later additions and removals but
        /// cannot change the list themselves.
        /// </summary>
        public ReadOnlyCollection<BattleUnit> Characters => characters.AsReadOnly();

        List<BattleUnit> enemies = new List<BattleUnit>();
        public ReadOnlyCollection<BattleUnit> Enemies => enemies.AsReadOnly();
        /// <summary>
        /// Replaced with a copy of the quest context's support units in InitializeAsync, so
        /// removals made by ChangeUnitAsync change only this list.
        /// </summary>
        public List<UnitEntity> SupportUnits { get; private set; } = new List<UnitEntity>();

        public BattleGuardian Guardian { get; private set; }

        /// <summary>
        /// Lazily yields allies first and then enemies, reflecting the lists at the time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<BattleUnit> Units => characters.Concat(enemies);

        //キャラ一覧が変化する際に発行される
        public Subject<Unit> changeBattleUnits = new Subject<Unit>();
        public IObservable<Unit> OnChangeBattleUnits => changeBattleUnits;

        /// <summary>
        /// Returns the first unit whose Index matches, or null when no ally or enemy has that
        /// index.
        /// </summary>
        public BattleUnit GetUnit(BattleUnitIndex index) => Units.FirstOrDefault(u => u.Index == index);

        /// <summary>
        /// Starts at Initialize; ReactiveProperty publishes only when the value actually changes,
        /// so setting Standby twice in a row raises one notification and one turn increment.
        /// </summary>
        ReactiveProperty<BattleLogicState> state = new ReactiveProperty<BattleLogicState>(BattleLogicState.Initialize);
        public IObservable<BattleLogicState> OnState => state;

        public BattleLogicState State
        {
            get => state.Value;
            set => state.Value = value;
        }

        Subject<int> uiTurnAnimation = new Subject<int>();
        public IObservable<int> OnUiTurnAnimation => uiTurnAnimation;

        public void UiTurnAnimation(int value) => uiTurnAnimation.OnNext(value);

        Subject<Unit> escapeAnimation = new Subject<Unit>();
        public IObservable<Unit> OnEscapeAnimation => escapeAnimation;

        /// <summary>
        /// Publishes first, then stops the animation of every enemy currently in the list.
        /// </summary>
        public void EscapeAnimation()
        {
            escapeAnimation.OnNext(Unit.Default);
            foreach (var enemy in enemies)
                enemy.StopAnimation();
        }

        Subject<BattleCommandResult.StepResult> stepResult = new Subject<BattleCommandResult.StepResult>();
        public IObservable<BattleCommandResult.StepResult> OnStepResult => stepResult;

        /// <summary>
        /// At skip speed only the HP delta is applied, and burst gauge and status effects are left
        /// as they were; otherwise HP, max HP, gauge and effects are overwritten with the step's
        /// absolute values. The step is published after the unit is updated, so subscribers read
        /// the new values.
        /// </summary>
        public void ApplyStepResult(BattleCommandResult.StepResult value)
        {
            var unit = value.Unit;

            if (IsSkipping)
                unit.AddHp(value.HpDelta);
            else
            {
                unit.SetHp(value.HP, value.MaxHP);
                unit.BurstGage = value.BurstGage;
                unit.StatusEffects = value.StatusEffects;
            }

            stepResult.OnNext(value);
        }

        // 獲得コイン・トレジャー
        ReactiveProperty<int> coins = new ReactiveProperty<int>(0);
        /// <summary>
        /// A ReactiveProperty sends its current value to each new subscriber, so a counter bound
        /// late still shows the restored total.
        /// </summary>
        public IObservable<int> OnCoins => coins;
        /// <summary>
        /// No bounds are applied: a negative count lowers the total.
        /// </summary>
        public void AddCoin(int count)
        {
            coins.Value += count;
        }

        ReactiveProperty<int> treasures = new ReactiveProperty<int>(0);
        public IObservable<int> OnTreasures => treasures;
        public void AddTreasure(int count)
        {
            treasures.Value += count;
        }
        // おわり 獲得コイン・トレジャー

        // 現在選んでるオート
        Subject<BattleAutoType> autoBattle = new Subject<BattleAutoType>();
        /// <summary>
        /// A plain Subject has no current value, so subscribers see only changes made after they
        /// subscribe and must read AutoBattle for the starting value.
        /// </summary>
        public IObservable<BattleAutoType> OnAutoBattle => autoBattle;

        /// <summary>
        /// Stored in the quest context, not in this component; the setter publishes on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public BattleAutoType AutoBattle
        {
            get => QuestContext.BattleAuto;
            set
            {
                QuestContext.BattleAuto = value;
                autoBattle.OnNext(value);
            }
        }
        Subject<BattleAutoBurstType> autoBattleBurst = new Subject<BattleAutoBurstType>();
        public IObservable<BattleAutoBurstType> OnAutoBattleBurst => autoBattleBurst;

        public BattleAutoBurstType AutoBattleBurst
        {
            get => QuestContext.BattleAutoBurst;
            set
            {
                QuestContext.BattleAutoBurst = value;
                autoBattleBurst.OnNext(value);
            }
        }

        Subject<BattleAutoGuardianType> autoBattleGuardian = new Subject<BattleAutoGuardianType>();
        public IObservable<BattleAutoGuardianType> OnAutoBattleGuardian => autoBattleGuardian;

        public BattleAutoGuardianType AutoBattleGuardian
        {
            get => QuestContext.BattleAutoGuardian;
            set
            {
                QuestContext.BattleAutoGuardian = value;
                autoBattleGuardian.OnNext(value);
            }
        }

        Subject<int> battleSpeed = new Subject<int>();
        public IObservable<int> OnBattleSpeed => battleSpeed;

        /// <summary>
        /// 現在選んでいるスピード
        /// スピード制限かかっている場合はSpeedLimitで上限
        /// </summary>
        public int BattleSpeed
        {
            // Reads are clamped to SpeedLimit: a stored 5 reads as 4. The setter stores and
            // publishes the unclamped value, so a subscriber can receive 5 while this getter
            // returns 4.
            get => QuestContext.BattleSpeed <= SpeedLimit ? QuestContext.BattleSpeed : SpeedLimit;
            set
            {
                QuestContext.BattleSpeed = value;
                battleSpeed.OnNext(value);
            }
        }

        /// <summary>
        /// Passes straight through to the quest context and raises no notification.
        /// </summary>
        public bool BattleAutoMenu
        {
            get => QuestContext.BattleAutoMenu;
            set
            {
                QuestContext.BattleAutoMenu = value;
            }
        }

        // 実際に動作しているオート
        public BattleAutoType CurrentAutoBattle { get; private set; }
        /// <summary>
        /// These Current… values are a snapshot taken by UpdateCurrentAuto and differ from the
        /// selected values until the next snapshot.
        /// </summary>
        public BattleAutoBurstType CurrentAutoBattleBurst { get; private set; }
        public BattleAutoGuardianType CurrentAutoBattleGuardian { get; private set; }
        public int CurrentBattleSpeed { get; private set; }
        public int CurrentTurnBattleSpeed { get; private set; }
        /// <summary>
        /// CurrentTurnBattleSpeed derives from the clamped BattleSpeed, so its largest value is 4,
        /// and only speed 4 makes this true.
        /// </summary>
        public bool IsSimpleBurstEffect => CurrentTurnBattleSpeed > 3;


        /// <summary>
        /// Fixed at 4, which is the upper bound applied by the BattleSpeed getter.
        /// </summary>
        public int SpeedLimit
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// Called from ComputeCommand, UpdateData and InitializeAsync, so a choice changed
        /// mid-action applies from the next of those calls onward.
        /// </summary>
        public void UpdateCurrentAuto()
        {
            CurrentAutoBattle = AutoBattle;
            CurrentAutoBattleBurst = AutoBattleBurst;
            CurrentAutoBattleGuardian = AutoBattleGuardian;
            CurrentBattleSpeed = BattleSpeed;
        }
        /// <summary>
        /// Copies the already snapshotted speed, so a speed selected after the last
        /// UpdateCurrentAuto does not reach CurrentTurnBattleSpeed.
        /// </summary>
        public void UpdateCurrentTurn()
        {
            CurrentTurnBattleSpeed = CurrentBattleSpeed;
        }

        //現在選択中の編成
        public Subject<BattleFormationEntity> changeFormationEntity = new Subject<BattleFormationEntity>();
        public IObservable<BattleFormationEntity> OnChangeFormationEntity => changeFormationEntity;
        /// <summary>
        /// The field receives the formation before the event fires, so subscribers see it already
        /// applied.
        /// </summary>
        public void ChangeFormation(BattleFormationEntity formation)
        {
            Field.SetFormation(formation);
            changeFormationEntity.OnNext(formation);
        }

        // 背景色変更
        Subject<ChangeBgColorArgs> changeBackgroundColor = new Subject<ChangeBgColorArgs>();
        public IObservable<ChangeBgColorArgs> OnChangeBackgroundColor => changeBackgroundColor;

        public void ChangeBackgroundColor(Color color, float length)
            => changeBackgroundColor.OnNext(new ChangeBgColorArgs { color = color, length = length });
        /// <summary>
        /// Sends the colour with a length of zero.
        /// </summary>
        public void SetBackgroundColor(Color color) => ChangeBackgroundColor(color, 0.0f);


        public SelectedMedal SelectedMedal { get; } = new SelectedMedal();

        //ゲーム全体のUpdateのオンオフ
        ReactiveProperty<bool> pauseAll = new ReactiveProperty<bool>(false);
        public IObservable<bool> OnPauseAll => pauseAll;

        /// <summary>
        /// Backed by a ReactiveProperty, so assigning the current value again raises no
        /// notification.
        /// </summary>
        public bool PauseAll
        {
            get => pauseAll.Value;
            set => pauseAll.Value = value;
        }

        Subject<BattleUnit> dropItem = new Subject<BattleUnit>();
        public IObservable<BattleUnit> OnDropItem => dropItem;
        public void DropItem(BattleUnit unit) => dropItem.OnNext(unit);

        Subject<BattleUnit> initializeUnit = new Subject<BattleUnit>();
        Subject<BattleUnit> destroyUnit = new Subject<BattleUnit>();
        public IObservable<BattleUnit> OnInitializeUnit => initializeUnit;

        /// <summary>
        /// If the token is cancelled while the unit is being made, the method returns null and the
        /// unit is neither added to a list nor published. Calls without a token always add and
        /// publish the unit.
        /// </summary>
        public async Task<BattleUnit> InitializeUnit(StageUnitEntity entity, CancellationToken? token = null)
        {
            var unit = await BattleUnit.MakeAsync(this, entity, token);

            // Taskキャンセル待ち
            if (token != null)
                if (token.Value.IsCancellationRequested) return null;

            (entity.IsAlly ? characters : enemies).Add(unit);

            initializeUnit.OnNext(unit);
            return unit;
        }

        public IObservable<BattleUnit> OnDestroyUnit => destroyUnit;
        /// <summary>
        /// A null unit is ignored. Subscribers are notified before the unit leaves its list and
        /// before it is released and its node destroyed, so during the event it is still listed and
        /// intact.
        /// </summary>
        public void DestroyUnit(BattleUnit unit)
        {
            if (unit == null) return;
            destroyUnit.OnNext(unit);
            (unit.IsAlly ? characters : enemies).Remove(unit);
            unit.Release();
            unit.Node.Destroy();
        }

        //　戦闘計算　　命令キャラ、召喚、ガーディアン
        Subject<BattleCommandListEntity> computeCommand = new Subject<BattleCommandListEntity>();
        public IObservable<BattleCommandListEntity> OnComputeCommand => computeCommand;

        /// <summary>
        /// Snapshots the auto settings and switches the view layer to battle action before
        /// publishing, so subscribers compute with the current choices.
        /// </summary>
        public void ComputeCommand(BattleCommandListEntity commandList)
        {
            UpdateCurrentAuto();
            Model.View.LayerFlag = ViewLayerFlagName.BattleAction;
            computeCommand.OnNext(commandList);
        }
        /// <summary>
        /// Both overloads wrap their commands in a new list entity and go through the main
        /// overload.
        /// </summary>
        public void ComputeCommand(BattleCommandEntity command) => ComputeCommand(new BattleCommandListEntity(new List<BattleCommandEntity> { command }));
        public void ComputeCommand(IEnumerable<BattleCommandEntity> commands) => ComputeCommand(new BattleCommandListEntity(commands.ToList()));

        public BattleComputedResult ComputedResult { get; private set; }
        Subject<BattleComputedResult> recieveComputedResult = new Subject<BattleComputedResult>();
        public IObservable<BattleComputedResult> OnRecieveComputedResult => recieveComputedResult;

        /// <summary>
        /// Because BattleSpeed is clamped, speeds 3 and 4 enable skipping and speeds 1 and 2 do
        /// not. The result is stored before it is published, and State becomes Link only after
        /// subscribers have handled it.
        /// </summary>
        public void RecieveComputedResult(BattleComputedResult result)
        {
            // x2超えたラインでスキップON
            IsSkipping = BattleSpeed > 2f;

            ComputedResult = result;
            recieveComputedResult.OnNext(result);

            // - 戦闘結算 -
            State = BattleLogicState.Link;
        }

        // オブジェクトが消える時に呼ばれる
        Subject<Unit> finalize = new Subject<Unit>();
        public IObservable<Unit> OnFinalize => finalize;

        public BattleMapEnemyType EnemyType { get; private set; }

        public bool IsNormalBattle => EnemyType == BattleMapEnemyType.Normal;
        /// <summary>
        /// Every enemy type other than Normal counts as a boss battle.
        /// </summary>
        public bool IsBossBattle => !IsNormalBattle;
        #endregion

        public bool IsLastUnitGroup { get; set; }
        public BattleUnit LastActionUnit { get; set; } = null;

        public int InitialSupportUnitCount => QuestContext.InitialSupportUnitCount.Value;

        /// <summary>
        /// Counts allies that can take a medal, capped at three: five such allies give 3, two give
        /// 2.
        /// </summary>
        public int ActionableCharacterCount => Mathf.Min(Characters.Count(c => c.IsSelectableMedal), 3);

        public int CurrentTurn { get; private set; }

        public int TotalTurn { get; private set; }

        //現在のオート状況
        public bool IsAutoBattle => CurrentAutoBattle != BattleAutoType.Mannual && (CurrentAutoBattle != BattleAutoType.HalfMannual || IsBossBattle == false);

        public bool IsGuardianAvailable => Context.AllyBattleSquad.IsGuardianAvailable;

        // x2超えたラインで有効
        public bool IsSkipping { get; private set; }

        public bool IsRaid => Context.IsRaid;

        public bool IsTutorialActive => TutorialInfo.Instance.IsTutorialActive();

        #region Initialize
        /// <summary>
        /// Hides the battle object while a movie plays on Android. The this and gameObject checks
        /// cover a destroyed component, and the subscription is tied to both this component and the
        /// model, so it is disposed when either of them ends.
        /// </summary>
        public void Initialize(SceneModel model)
        {
            model.OnMoviePlayingForAndroid
                .Subscribe(isPlaying =>
                    {
                        if (this == null || gameObject == null) return;
                        gameObject.SetActive(!isPlaying);
                    })
                .AddTo(this)
                .AddTo(model);
        }

        public async Task InitializeAsync(SceneModel model)
        {
            TimeNode.Battle.Clear();
            TimeNode.BattleUI.Clear();

            // バトル再生速度
            TimeNode.BattleUI.Scale = BattleSpeed > 3 ? 2 : 1;

            Model = model;
            Camera = new BattleCameraModel();
            View = new BattleViewModel();
            Tutorial = new BattleTutorialModel();

            // Raid quests and active tutorials skip the server's ready-on-map call.
            if (ServerProvider.Model.Quest.Context.QuestType != QuestType.Raid && IsTutorialActive == false)
                await ServerProvider.Model.Battle.ReadyOnMap();

            // A stored speed of zero or less, or an active tutorial, forces speed 1 and manual
            // auto and burst; the guardian auto setting is not reset here.
            if (QuestContext.BattleSpeed <= 0 || IsTutorialActive)
            {
                QuestContext.BattleSpeed = 1;
                QuestContext.BattleAuto = BattleAutoType.Mannual;
                QuestContext.BattleAutoBurst = BattleAutoBurstType.Mannual;
            }

            // The snapshot is taken after the reset above, so the Current… values reflect it.
            UpdateCurrentAuto();

            CurrentTurn = 1;
            // Each Standby increments the counter, so a context total of 10 gives 9 here, and the
            // first unblocked Standby brings it back to 10.
            TotalTurn = QuestContext.TotalTurn.Value - 1; // 未移動分の-1

            EnemyType = Context.EnemyType;

            // True when exactly one squad is still alive.
            IsLastUnitGroup = QuestContext.Squads.Count(s => s.IsAlive) == 1;

            SupportUnits = new List<UnitEntity>(QuestContext.SupportUnits);

            // 1ターン開始時にターンカウントを進める
            OnState
                .Where(s => s == BattleLogicState.Standby)
                .Subscribe(_ =>
                {
                    // The block suppresses only one increment, because it is cleared on every
                    // Standby whether or not it was set.
                    if (IsTurnCountBlock == false)
                    {
                        CurrentTurn++;
                        TotalTurn++;
                    }
                    IsTurnCountBlock = false;
                });


            // Raids skip restoring the counters, so they start at 0.
            if (!IsRaid)
            {
                var battleAcquiredItems = CommonQuestService.Instance.GetAcquiredTreasures();
                coins.Value = battleAcquiredItems.GoldQuantity;
                treasures.Value = battleAcquiredItems.GetTreasureCount(BattleMapTreasureType.All);
            }

            // Resources finish loading before the field formation, enemy count and guardian are
            // set up.
            await resource.LoadAsync();
            Field.SetFormation(Context.AllyBattleSquad.BattleFormation);
            Field.SetEnemiesCount(Context.EnemyBattleSquad.Units.Count());

            await UpdateGuardianAsync();
        }

        /// <summary>
        /// Units and the guardian are released and the lists cleared before OnFinalize fires, so
        /// its subscribers see empty lists. Resources, sound and time nodes are torn down after the
        /// event.
        /// </summary>
        public void Finalize(SceneModel model)
        {
            Camera = null;
            View = null;
            Tutorial = null;
            QuestContext = null;
            field = null;

            foreach (var unit in characters) unit.Release();
            characters.Clear();
            foreach (var unit in enemies) unit.Release();
            enemies.Clear();

            Guardian?.Release();
            Guardian = null;

            SupportUnits.Clear();

            ComputedResult = null;
            LastActionUnit = null;

            finalize.OnNext(Unit.Default);

            resource.Unload();
            AudioManager.Instance.StopSe();
            VoiceManager.Instance.StopVoice();

            TimeNode.Battle.Clear();
            TimeNode.BattleUI.Clear();

            // Particle systems are cleared only while a tutorial is active.
            if (TutorialInfo.Instance.IsTutorialActive())
                model.World.ClearParticleSystems();
        }

        public void Load(SceneModel model)
        {
        }

        /// <summary>
        /// Allies are created before enemies, one at a time, with no token, so no unit is skipped.
        /// Data is refreshed and the change is announced only after all units exist.
        /// </summary>
        public async Task LoadAsync(SceneModel model)
        {
            foreach (var entity in Context.AllyBattleSquad.Units.Where(e => e.IsAlive))
                await InitializeUnit(entity);
            foreach (var entity in Context.EnemyBattleSquad.Units.Where(e => e.IsAlive))
                await InitializeUnit(entity);

            UpdateData();

            //BattleUnitが追加されたら呼ぶ
            changeBattleUnits.OnNext(Unit.Default);
        }

        /// <summary>
        /// Refreshes each unit and then snapshots the auto settings again.
        /// </summary>
        public void UpdateData()
        {
            characters.ForEach(unit => unit.UpdateData());
            enemies.ForEach(unit => unit.UpdateData());

            UpdateCurrentAuto();
        }
        /// <summary>
        /// When a guardian exists, it is released before a new one is created; if the ally squad
        /// has no guardian, Guardian stays null.
        /// </summary>
        public async Task UpdateGuardianAsync()
        {
            // native resource releaseにつき、明示的にタイミングを指定
            if (Guardian != null)
            {
                Guardian.Release();
                Guardian = null;
            }

            if (Context.AllyBattleSquad.Guardian != null)
            {
                Guardian = new BattleGuardian();
                await Guardian.InitializeAsync(this, Context.AllyBattleSquad.Guardian);
            }
        }
        #endregion


        //　バトル用ボリュームデータの保存
        public void SaveBattleSettings()
        {
            // Starts the save inside a subscription and returns at once without waiting; any
            // exception from the save goes to the exception handler instead of the caller.
            Observable.ReturnUnit()
                .Subscribe(async x =>
                {
                    try
                    {
                        await OptionService.Instance.SaveBattleSettings();
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }
                });
        }

        // 味方のみの交代
        public async Task ChangeUnitAsync(StageUnitEntity entity, CancellationToken token)
        {
            // An existing ally is matched by index value and changed in place. If none matches, a
            // new unit is created without the token. The support entry is removed in both cases,
            // and removing an absent entry leaves the list unchanged.
            var unit = characters.FirstOrDefault(c => c.Entity.Index.Value == entity.Index.Value);
            if (unit == null)
            {
                await InitializeUnit(entity);
            }
            else
            {
                await unit.ChangeUnitAsync(this, entity, token);
            }

            // サポートの退場を登録
            SupportUnits.Remove(entity.Unit);
        }

        /// <summary>
        /// Carries a colour and length from ChangeBackgroundColor to its subscribers.
        /// </summary>
        public struct ChangeBgColorArgs
        {
            public Color color;
            public float length;
        }
    }
}
