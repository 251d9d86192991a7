/*
 * Gives the battle UI one-way event channels: each private UniRx Subject is exposed only as an
 * IObservable, and a matching method pushes a value into it. Subjects do not replay, so a view
 * that subscribes after a call misses that event. The two icon positions are plain stored values
 * with no notification.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using UnityEngine;
using UniRx;

namespace Gemini
{
    public class BattleViewModel
    {
        // バトルメダルラベル表示用
        Subject<MedalLabelArgs> showMedalLabel = new Subject<MedalLabelArgs>();
        /// <summary>
        /// Subscribers get the stream without being able to push into it or complete it; only
        /// ShowMedalLabel feeds it.
        /// </summary>
        public System.IObservable<MedalLabelArgs> OnShowMedalLabel { get { return showMedalLabel; } }
        public void ShowMedalLabel(BattleUnit unit, MedalEntity medalEntity)
        {
            // A fresh args object is built per call, pairing the unit with its medal.
            showMedalLabel.OnNext(new MedalLabelArgs { unit = unit, medalEntity = medalEntity });
        }
        
        // バトルメダルラベル非表示
        Subject<Unit> hideMedalLabel = new Subject<Unit>();
        public System.IObservable<Unit> OnHideMedalLabel { get { return hideMedalLabel; } }
        public void HideMedalLabel()
        {
            // Carries no data; Unit.Default is only the signal.
            hideMedalLabel.OnNext(Unit.Default);
        }
        
        // バトル演出用メッセージ表示
        Subject<string> showMessage = new Subject<string>();
        public System.IObservable<string> OnShowMessage { get { return showMessage; } }
        public void ShowMessage(string message)
        {
            showMessage.OnNext(message);
        }
        
        // バーストスキル演出用名前表示
        Subject<string> showBurstSkillName = new Subject<string>();
        public System.IObservable<string> OnShowBurstSkillName { get { return showBurstSkillName; } }
        public void ShowBurstSkillName(string name)
        {
            showBurstSkillName.OnNext(name);
        }

        /// <summary>
        /// Signal-only counterpart to showBurstSkillName.
        /// </summary>
        Subject<Unit> hideBurstSkillName = new Subject<Unit>();
        public System.IObservable<Unit> OnHideBurstSkillName { get { return hideBurstSkillName; } }
        public void HideBurstSkillName()
        {
            hideBurstSkillName.OnNext(Unit.Default);
        }
        
        Subject<BattleUnit> showStatusEffectDialog = new Subject<BattleUnit>();
        public System.IObservable<BattleUnit> OnShowStatusEffectDialog { get { return showStatusEffectDialog; } }
        public void ShowStatusEffectDialog(BattleUnit unit)
        {
            showStatusEffectDialog.OnNext(unit);
        }

        Subject<MedalEntity> showMedalDetailDialog = new Subject<MedalEntity>();
        public System.IObservable<MedalEntity> OnShowMedalDetailDialog { get { return showMedalDetailDialog; } }
        public void ShowMedalDetailDialog(MedalEntity medal)
        {
            showMedalDetailDialog.OnNext(medal);
        }
        
        Subject<RaidQuestEntity> showReliefDialog = new Subject<RaidQuestEntity>();
        public System.IObservable<RaidQuestEntity> OnShowReliefDialog { get { return showReliefDialog; } }
        public void ShowReliefDialog()
        {
            // The raid quest is read from RaidService when this runs, not when a view subscribed,
            // so the dialog gets whatever raid is current at call time.
            showReliefDialog.OnNext(RaidService.Instance.Raid.RaidQuest);
        }

        Subject<bool> showMedalType = new Subject<bool>();
        public System.IObservable<bool> OnShowMedalType => showMedalType;
        public void ShowMedalType(bool show)
        {
            showMedalType.OnNext(show);
        }

        Subject<bool> updateMedalBoard = new Subject<bool>();
        public System.IObservable<bool> OnUpdateMedalBoard => updateMedalBoard;
        public void UpdateMedalBoard(bool showBurstMedal)
        {
            updateMedalBoard.OnNext(showBurstMedal);
        }
        
        Subject<bool> commandBlock = new Subject<bool>();
        public System.IObservable<bool> OnCommandBlock { get { return commandBlock; } }
        /// <summary>
        /// Write-only: every assignment emits, even when the value repeats, and there is no getter
        /// to read the last state.
        /// </summary>
        public bool CommandBlock
        {
            set {
                commandBlock.OnNext(value);
            }
        }

        /// <summary>
        /// Set and read directly; changing these raises no event.
        /// </summary>
        public Vector3 GoldIconPosition { get; set; }
        public Vector3 TreasureBoxIconPosition { get; set; }

        /// <summary>
        /// 演出移行前透過処理の表示を受け取る
        /// </summary>
        private Subject<bool> showChangeTransition = new Subject<bool>();
        public System.IObservable<bool> OnShowChangeTransition => showChangeTransition;
        /// <summary>
        /// Same push pattern as the other channels, written in expression form.
        /// </summary>
        public void ShowChangeTransition(bool value) => showChangeTransition.OnNext(value);

        public class MedalLabelArgs
        {
            /// <summary>
            /// Public fields filled by ShowMedalLabel and read by subscribers of OnShowMedalLabel.
            /// </summary>
            public BattleUnit unit;
            public MedalEntity medalEntity;
        }
    }
}
