/*
 * Holds the party page's shared state and message channels: the child models for the tab menu,
 * frame window, detail panels and each tab, the current view layer, and subjects that pass unit,
 * accessory and delegated-action events between screens. PartyPageBinder subscribes to
 * OnCurrentViewLayer and the detail-panel requests, and forwards the unit detail panel's lock and
 * accessory callbacks into ChangeUnitParamter and InvokeUnitAccessoryChange. A private transition
 * flag drives the view's NonAnimationBlock. IsTransitionInFrame and RegisterExceptionEvent both
 * write to that flag, but it reaches the view only after Initialize has subscribed.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;


namespace Gemini.Party
{
    /// <summary>
    /// PartyPageModel
    /// </summary>
    public class PartyPageModel : PageModelBase
    {
        // タブメニューのタブタイプ
        public static readonly PartyTabType DefaultTabType = PartyTabType.Edit;

        /// <summary>
        /// Each child model is created with the page model and exposed without a setter, so
        /// references the binder keeps from PageBind stay valid for the model's whole lifetime.
        /// </summary>
        public PartyPageTabMenuModel TabMenu { get; } = new PartyPageTabMenuModel();
        public FrameWindowModel FrameWindow { get; } = new FrameWindowModel();
        public UnitDetailPanelModel UnitDetailPanel { get; } = new UnitDetailPanelModel();
        public AccessoryDetailPanelModel AccessoryDetailPanel { get; } = new AccessoryDetailPanelModel();
        public GuardianDetailPanelModel GuardianDetailPanel { get; } = new GuardianDetailPanelModel();
        public LimitBreakPanelModel LimitBreakPanel { get; } = new LimitBreakPanelModel();
        /// <summary>
        /// ChangeTabReflesh in the binder reaches this instance through SceneModel.FindModel and
        /// reads and clears its IsGuardianUpdated flag.
        /// </summary>
        public PartyEditModel PartyEditModel { get; } = new PartyEditModel();
        public PartyEnhanceModel EnhancePanel { get; } = new PartyEnhanceModel();
        public PartyStatusRaisingModel StatusRaisingPanel { get; } = new PartyStatusRaisingModel();

        /// <summary>
        /// ユニットスキル画面の表示
        /// パーティー画面からの遷移でユニット個別のパーティー編成を扱うか
        /// </summary>
        public bool IsTransitionQuestParty;
        /// <summary>
        /// ユニット強化の候補ユニットをレア度や能力が高いユニットを自動選択するか
        /// </summary>
        public bool IsEnhanceAutoSelectDesc;

        public bool isNotDisplayAbility;

        /// <summary>
        /// 初期表示するタブ
        /// </summary>
        public PartyTabType InitializeTabType { get; set; }

        /// <summary>
        /// 詳細にて且つ能力更新があったユニット（強化、神気の雫会得など）
        /// </summary>
        public long? TargetPlayerUnitId { get; set; }

        /// <summary>
        /// On true, the flag is set one frame later so the non-animation block is lifted only after
        /// the current frame finishes; on false it is cleared immediately.
        /// </summary>
        public void IsTransitionInFrame(bool value)
        {
            if (value)
            {
                // The observable emits once on the next frame and then completes. The subscription
                // is not kept, so a scheduled true cannot be cancelled.
                Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_unit =>
            {
                isTransition.Value = true;
            });
            }

            // A false passed in the same frame as an earlier true is applied at once, but the
            // delayed true still lands one frame later and wins.
            if (!value)
            {
                isTransition.Value = false;
            }
        }

        /// <summary>
        /// 表示する画面の変更通知
        /// </summary>
        readonly ReactiveProperty<ViewLayerFlagName> _currentViewLayer = new ReactiveProperty<ViewLayerFlagName>();
        /// <summary>
        /// The setter always notifies, so assigning the same layer again still re-runs the binder's
        /// view-layer handler.
        /// </summary>
        public ViewLayerFlagName CurrentViewLayer
        {
            get { return _currentViewLayer.Value; }
            set { _currentViewLayer.SetValueAndForceNotify(value); }
        }
        /// <summary>
        /// A ReactiveProperty replays its current value to each new subscriber, so the binder's
        /// view-layer handler also runs once as soon as PageBind subscribes.
        /// </summary>
        public IObservable<ViewLayerFlagName> OnCurrentViewLayer => _currentViewLayer;

        /// <summary>
        /// Starts true, so the view's non-animation block begins off once Initialize subscribes.
        /// </summary>
        private ReactiveProperty<bool> isTransition = new ReactiveProperty<bool>(true);

        #region 「変更対象のユニットが切り替わった」の通知

        /// <summary>
        /// Subjects do not replay, so a subscriber added after ChangeUnitParamter has fired misses
        /// that unit.
        /// </summary>
        readonly Subject<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> _onUnitParameterChanged = new Subject<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity>();

        public IObservable<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> OnUnitParameterChanged => _onUnitParameterChanged;
        /// <summary>
        /// The binder calls this from the unit detail panel's lock or unlock callback and ignores
        /// the lock flag; only the unit is sent on.
        /// </summary>
        public void ChangeUnitParamter(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit)
        {
            _onUnitParameterChanged.OnNext(unit);
        }

        #endregion

        #region 「選択ユニットが削除された」の通知

        /// <summary>
        /// Carries only the player unit id, so subscribers must look up or drop their own copy of
        /// the unit.
        /// </summary>
        readonly Subject<long> deleteUnit = new Subject<long>();

        public IObservable<long> OnDeleteUnit => deleteUnit;
        public void InvokeDeleteUnit(long playerUnitId)
        {
            deleteUnit.OnNext(playerUnitId);
        }

        #endregion

        #region 「アクセサリー装備変更がされた」の通知

        /// <summary>
        /// Sends the unit whose accessory changed; the binder feeds it from the unit detail panel's
        /// OnAccessoryChanged callback.
        /// </summary>
        readonly Subject<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> _unitAccessoryChanged = new Subject<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity>();

        public IObservable<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> OnUnitAccessoryChanged => _unitAccessoryChanged;
        public void InvokeUnitAccessoryChange(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit)
        {
            _unitAccessoryChanged.OnNext(unit);
        }

        #endregion

        #region 「アクセサリー装備変更がされた」の通知

        /// <summary>
        /// Unlike the subject above, this one sends the accessory entity itself rather than the
        /// unit wearing it.
        /// </summary>
        readonly Subject<GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity> _accessoryChanged = new Subject<GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity>();

        public IObservable<GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity> OnAccessoryChanged => _accessoryChanged;
        public void InvokeAccessoryChange(GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity accessory)
        {
            _accessoryChanged.OnNext(accessory);
        }

        #endregion

        #region ゲーム進行監視

        /// <summary>
        /// A guardian can be sold only if it is unlocked and not placed in either the normal or the
        /// guest squad.
        /// </summary>
        public bool CanSellGuardian(GeServerAgent.Model.Entity.ViewModel.Guardian.GuardianEntity guardian)
        {
            // The checks run from cheapest to costliest, so a locked guardian never reaches the
            // two squad lookups.
            if (guardian.IsLock) return false;
            if (GuardianService.Instance.IsOrganizedGardianInSquad(guardian.PlayerGuardianId)) return false;
            if (GuardianService.Instance.IsOrganizedGardianInGuestSquad(guardian.PlayerGuardianId)) return false;

            return true;
        }

        public bool CanSellAccessory(GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity accessory)
        {
            // Locked or equipped accessories cannot be sold.
            if (accessory.IsLock || accessory.IsEquipped()) return false;

            return true;
        }

        /// <summary>
        /// 5xx系の挙動を受信した場合に、その他のボタン押下を禁止するイベントを登録する処理
        /// </summary>
        /// <param name="register"></param>
        public void RegisterExceptionEvent(bool register)
        {
            // ホーム画面に遷移できなくなったため、このクラスのClearメソッドでは解除しきれない
            IDisposable transitionStream = null;

            if (register)
            {
                // When the exception handler first fires, the flag becomes true, which clears
                // NonAnimationBlock through the Initialize subscription.
                transitionStream = SingletonMonoBehaviour<ExceptionHandler>.Instance.OnEventOccurs.Subscribe(_ =>
                {
                    isTransition.Value = true;

                    // Disposing from inside its own callback makes the subscription fire once. By
                    // the time an event arrives, the captured local already holds the
                    // subscription.
                    transitionStream?.Dispose();
                    transitionStream = null;
                }).AddTo(this);
            }
            else
            {
                // The local starts as null on every call, so this branch has no subscription from
                // an earlier call to dispose.
                transitionStream?.Dispose();
                transitionStream = null;
            }
        }
        #endregion

        /// <summary>
        /// Until this runs, writes to the transition flag change nothing on the view.
        /// </summary>
        public override void Initialize(SceneModel model)
        {
            // The view is blocked whenever a transition is not allowed.
            isTransition.Subscribe(isTransition => { model.View.NonAnimationBlock = !isTransition; });
        }

        /// <summary>
        /// Once disposed, this subject throws on OnNext in UniRx, so ChangeUnitParamter must not be
        /// called after Finalize.
        /// </summary>
        public override void Finalize(SceneModel model)
        {
            // Only this subject is disposed here; the others live as long as the model.
            _onUnitParameterChanged.Dispose();
        }

        #region 装備 or 強化 時の処理を委譲する通知

        /// <summary>
        /// A sender passes an argument object and whoever subscribes to OnInvokeMethod does the
        /// equip or enhance work, so the sender needs no reference to the handler.
        /// </summary>
        readonly Subject<PartyPageInvokeMethodBase> _invokeMethod = new Subject<PartyPageInvokeMethodBase>();

        public IObservable<PartyPageInvokeMethodBase> OnInvokeMethod => _invokeMethod;
        public void Invoke(PartyPageInvokeMethodBase arg)
        {
            _invokeMethod.OnNext(arg);
        }

        #endregion
    }
}
