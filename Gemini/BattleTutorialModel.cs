/*
 * Acts as a message hub between battle tutorial scenario steps and the battle screen. Each event
 * pairs a private UniRx Subject with a public IObservable and a method that pushes one value
 * through OnNext. Since Subjects keep no value, subscribers only get messages sent after they
 * subscribe. Alongside these, plain flags hold switches that readers poll rather than observe. The
 * command layer state is the only one kept both as a readable value and as a stream.
 */
using UniRx;
using System;
using System.Collections.Generic;
using Gemini.Scenario;

namespace Gemini
{
    public class BattleTutorialModel
    {
        /// <summary>
        /// Every event below follows the same shape: a Subject is written only through its send
        /// method and read only through the observable property.
        /// </summary>
        private Subject<ScenarioFocusBattleMedal> _scenarioFocusBattleMedal
            = new Subject<ScenarioFocusBattleMedal>();
        public IObservable<ScenarioFocusBattleMedal> OnScenarioFocusBattleMedal
        {
            get { return _scenarioFocusBattleMedal; }
        }
        /// <summary>
        /// The message is forwarded unchanged, and nothing is queued if no one is subscribed yet.
        /// </summary>
        public void SendMessageScenarioFocusBattleMedal(ScenarioFocusBattleMedal message)
        {
            _scenarioFocusBattleMedal.OnNext(message);
        }

        //最終回避アニメーションのスタート
        private Subject<Unit> _scenarioFocusBattleMedalAnimation
            = new Subject<Unit>();
        public IObservable<Unit> OnScenarioFocusBattleMedalAnimation
        {
            get { return _scenarioFocusBattleMedalAnimation; }
        }
        public void PlayScenarioFocusBattleMedalAnimation()
        {
            _scenarioFocusBattleMedalAnimation.OnNext(Unit.Default);
        }

        //最終回避アニメーションのストップ
        private Subject<Unit> _scenarioFocusBattleMedalAnimationStop
            = new Subject<Unit>();
        public IObservable<Unit> OnScenarioFocusBattleMedalAnimationStop
        {
            get { return _scenarioFocusBattleMedalAnimationStop; }
        }
        public void StopScenarioFocusBattleMedalAnimation()
        {
            _scenarioFocusBattleMedalAnimationStop.OnNext(Unit.Default);
        }


        //フォーカスメダル
        private Subject<ScenarioFocusMedalBoard> _scenarioFocusMedalBoard
            = new Subject<ScenarioFocusMedalBoard>();
        public IObservable<ScenarioFocusMedalBoard> OnScenarioFocusMedalBoard
        {
            get { return _scenarioFocusMedalBoard; }
        }
        public void SendScenarioFocusMedalBoard(ScenarioFocusMedalBoard message)
        {
            _scenarioFocusMedalBoard.OnNext(message);
        }

        //フォーカスメダルリストア
        private Subject<Unit> _scenarioRestoreMedalBoard
            = new Subject<Unit>();
        public IObservable<Unit> OnScenarioRestoreMedalBoard
        {
            get { return _scenarioRestoreMedalBoard; }
        }
        public void SendScenarioRestoreMedalBoard()
        {
            _scenarioRestoreMedalBoard.OnNext(Unit.Default);
        }

        /// <summary>
        /// Carries a list of squad numbers as one batch per send, not one value per squad.
        /// </summary>
        private Subject<IEnumerable<int>> _removeSquadNumberList
            = new Subject<IEnumerable<int>>();

        public IObservable<IEnumerable<int>> OnRemoveSquadNumberList
        {
            get { return _removeSquadNumberList; }
        }
        /// <summary>
        /// The sequence is passed through as given, so any lazy sequence is enumerated by each
        /// subscriber separately.
        /// </summary>
        public void SendRemoveSquadNumberList(IEnumerable<int> item)
        {
            _removeSquadNumberList.OnNext(item);
        }
        /// <summary>
        /// ダメージ数表示の可否
        /// </summary>
        public bool IsVisibleDmgNum { get; set; } = true;

        /// <summary>
        /// Like the other flags, this defaults to true and raises no event when changed.
        /// </summary>
        public bool IsPermissionRetire { get; set; } = true;

        /// <summary>
        /// メダルのクリック可否
        /// </summary>
        public bool CanClickMedals { get; set; } = true;


        //戦闘コントローラー開始時に表示する敵の戦闘コマンドレイヤーを非表示にした後のアクション
        private Subject<Unit> commandShown = new Subject<Unit>();
        public IObservable<Unit> OnCommandShown
        {
            get { return commandShown; }
        }

        public void InvokeCommandShown()
        {
            commandShown.OnNext(Unit.Default);
        }

        //戦闘コマンド表示初期状態
        public BattleCommandLayer.State BattelCommandLayerState { get; set; }

        private Subject<BattleCommandLayer.State> _btcState
            = new Subject<BattleCommandLayer.State>();
        public IObservable<BattleCommandLayer.State> OnBattelCommandLayer
        {
            get { return _btcState; }
        }
        /// <summary>
        /// The property is assigned before OnNext, so subscribers reading BattelCommandLayerState
        /// during the callback see the new state.
        /// </summary>
        public void SetBattleCommandLayer(BattleCommandLayer.State state)
        {
            BattelCommandLayerState = state;
            _btcState.OnNext(state);
        }

        /// <summary>
        /// Describes a callback only by name and target object; this model publishes it and leaves
        /// resolving and invoking it to subscribers.
        /// </summary>
        public class BattleInvokeMethodInfo
        {
            /// <summary>
            /// コールバック用のメソッド名
            /// </summary>
            public string MethodName { get; set; }

            /// <summary>
            /// コールバック用のメソッド名を保有しているオブジェクト
            /// </summary>
            public System.Object ObjectType { get; set; }
        }

        private Subject<BattleInvokeMethodInfo> _invokeMethod = new Subject<BattleInvokeMethodInfo>();
        public IObservable<BattleInvokeMethodInfo> OnInvokeMethod
        {
            get { return _invokeMethod; }
        }
        /// <summary>
        /// 独自メソッドの呼び出し
        /// </summary>
        /// <param name="arg"></param>
        public void Invoke(BattleInvokeMethodInfo arg)
        {
            // Publishing is the whole effect here; if nothing subscribes, the request is dropped.
            _invokeMethod.OnNext(arg);
        }


    }
}
