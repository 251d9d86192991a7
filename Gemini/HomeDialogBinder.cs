/*
 * Runs the home screen's sequence of forced dialogs from HomeModel state changes. One subscription
 * shows the blocker outside Ready. Four others each handle one state: raid defeat rewards, friend
 * points, completed panel missions and expired items. Each shows its dialog when there is
 * something to show and otherwise skips it. Every path ends in one call to home.GoToNextState,
 * either from a dialog callback or directly, so the model moves on to the next state. All
 * subscriptions are added to Disposables.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Quest;
using static Gemini.ParagraphLayout;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeDialogBinder : DeployerBinder
    {
        [SerializeField]
        private GameObject blocker;

        public override void Bind(SceneModel model)
        {
            // Stored so that the later handlers can open dialogs through SceneModel.View.
            this.SceneModel = model;

            var home = model.FindModel<HomeModel>();

            // ホームの状態強制に並列する部分
            home.OnCurrentState
                .Subscribe(_ =>
                {
                    // Home input is blocked in every state except Ready, including while dialogs
                    // show.
                    blocker.gameObject.SetActive(!(home.CurrentState == HomeState.Ready));
                })
                .AddTo(Disposables);

            // 強制：レイドバトルの敗北報酬ダイアログ
            home.OnCurrentState
                .Where(s => s == HomeState.InRaidDefeat)
                .Subscribe(async s =>
                {
                    // A null or empty reward list means there is nothing to show, so the dialog is
                    // skipped.
                    if (home.Status.RaidRewardResuls != null && home.Status.RaidRewardResuls.Any())
                    {
                        // Advancing is left to onHide, so the next state starts only after the
                        // dialog closes.
                        await RaidDefeatDialog.ShowDialog(new RaidDefeatDialog.DialogArgs
                        {
                            RaidRewardResult = home.Status.RaidRewardResuls,
                            IsHome = true,
                            onHide = home.GoToNextState,
                        }, this);
                    }
                    else
                    {
                        // The skip path must still advance, because nothing else here moves the
                        // model out of InRaidDefeat.
                        home.GoToNextState();
                    }
                }).AddTo(Disposables);

            // 強制：フレンドポイントダイアログ
            home.OnCurrentState
                .Where(s => s == HomeState.InFriendPoint)
                .Subscribe(s =>
                {
                    // With no points received, the dialog is skipped.
                    if (home.Status.ReceivedPoint > 0)
                    {
                        // For example, GranterCount 3 and ReceivedPoint 50 put 3 into the
                        // called-as-guest count and 50 into the points line.
                        var message = $"あなたの部隊が{home.Status.GranterCount}名にゲストとして呼ばれました！\n手に入れたフレンドポイント：{home.Status.ReceivedPoint}";
                        SceneModel.View.ShowMessageDialog("フレンドポイント入手", message, () =>
                        {
                            home.GoToNextState();
                        });
                    }
                    else
                    {
                        home.GoToNextState();
                    }
                }).AddTo(Disposables);

            // ミッションダイアログを開く一回のみ
            home
                .OnCurrentState
                .Where(s => s == HomeState.InPanelMissionCompleted)
                .Subscribe(s =>
                {
                    // 判定はダイアログを開かずに取得できるものでしか出来ないので
                    // 今回WEBで送られてきた情報を利用して確認を行う。

                    if (MissionService.Instance.GetMissionSheetsCanCallenge().Any(sheet => sheet.State == MissionState.CompleteNotReceive))
                    {
                        var message = "ミッションを達成しました\n報酬を受け取りに行きますか?";
                        // Confirming opens PanelMissionDialog and advances the state at once,
                        // without waiting for that dialog to close. Cancelling only advances.
                        SceneModel.View.ShowConfirmDialog("ミッションクリア!", message,
                            // 開かずに済むならいいのだが、、、
                            () => { SceneModel.View.ShowDialog("PanelMissionDialog", null); home.GoToNextState(); },
                            // キャンセル時は状態遷移
                            () => home.GoToNextState());
                    }
                    else
                    {
                        home.GoToNextState();
                    }
                })
                .AddTo(Disposables);

            // アイテム使用期限期限切れ時の強制ダイアログ
            home.OnCurrentState
                .Where(s => s == HomeState.InItemExpired)
                .Subscribe(s =>
                {
                    // Only the Surrender state shows the expiry notice.
                    if (home.Status.ItemReceiveState == ItemReceiveState.Surrender)
                    {
                        this.SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。", () =>
                        {
                            home.GoToNextState();
                        });
                    }
                    else
                    {
                        // Any ItemReceiveState other than Surrender advances without a dialog.
                        home.GoToNextState();
                    }
                }).AddTo(Disposables);
        }
    }
}
