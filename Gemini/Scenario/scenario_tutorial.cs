/*
 * Two scenario commands make tutorial targets clickable under a 0.6-alpha mask. The first hands
 * the home footer office button to the tutorial. It leaves its state when the office page reports
 * the deployed-unit panel. If no office page model was found, it leaves at once, or when the
 * DearEvent scene finishes loading. The second drops any pending ScFocusOfficePresentIcon from the
 * loader's dispose list and advances when the present icon it receives is clicked. It also blocks
 * the cancel and dimmer hit areas of the item confirmation dialog.
 */
using System;
using System.Linq;
using Gemini.Config;
using Gemini.Office;
using Gemini.ScenarioEditor;
using Gemini.Tutorial;
using UniRx;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    /// <summary>
    /// ホームフッター執務室ボタンをクリック可配置にする設定用
    /// </summary>
    [ScenarioCommand(Category = "System", DisplayName = "Click Home Footer Office Button Setting"
          , SimpleDescription = "ホームフッターの執務室ボタンをクリック可能にする設定")]
    public class ScClickHomeFooterOfficeButton : ScClickObjectBase
    {
        /// <summary>
        /// ホームフッター執務室ボタンをクリック可配置にする設定
        /// </summary>
        protected override void OnStartState(ScenarioMainModel model)
        {
            // Without a HomeModel the command advances at once, before the mask is set.
            var homeModel = FindModel<HomeModel>();
            if (homeModel == null)
            {
                ToNextState();
                return;
            }

            SetMaskAlpha(0.6f);

            System.Action<UnityEngine.UI.Button> sendTutorialFooterButtonAction =
                (UnityEngine.UI.Button btn) =>
                {
                    homeModel.TutorialModel.RemoveButtonClickList(btn);
                };
            homeModel.TutorialModel.Footer.InvokeHomeFooterOfficeButton(
                new HomeFooterOfficeButtonForTutorial()
                {
                    SendFooterOfficeButtonToScenario = sendTutorialFooterButtonAction
                });

            // Declared before it is assigned so the lambda can null itself after advancing, which
            // makes any later invoke a no-op.
            Action onLoadOffice = null;

            // Looked up only once at start, so the check inside onLoadOffice uses this value even
            // after the scene load fires.
            var officePageModel = FindModel<OfficePageModel>();

            // デアリングイベントシーンにて実行
            // 非プレイアブルの場合は、次のステートへ
            onLoadOffice = () =>
            {
                // When an office page model exists, the OnDeployedUnitListPanel subscription
                // leaves the state instead.
                if (officePageModel != null) return;

                // プレイアブルが表示されていないためスキップ
                ToNextState();
                onLoadOffice = null;
                return;
            };

            // プレイアブルが出ていればステートを抜ける
            officePageModel?.Tutorial.DearEvent.OnDeployedUnitListPanel
                .Subscribe(_ =>
                {
                    ToNextState();
                });


            // Runs the check now: with no office page model it advances and nulls itself, so the
            // scene-load callback cannot advance a second time.
            onLoadOffice?.Invoke();

            // 遷移イベントを持ってくる
            IDisposable officeSceneStream = null;

            officeSceneStream = model.SceneModel.Loader.OnLoadCompleted
                .Where(s => s == SceneFlag.DearEvent)
                .Subscribe(_ =>
                {
                    // If OnLoadCompleted emitted during Subscribe, officeSceneStream would still
                    // be null here, hence the null-conditional.
                    officeSceneStream?.Dispose();
                    officeSceneStream = null;
                    onLoadOffice?.Invoke();
                });
        }

        /// <summary>
        /// 実行処理
        /// </summary>
        /// <param name="model">シナリオメインモデル</param>
        /// <param name="delta">差分</param>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // Nothing runs per frame; progress comes only from the subscriptions set up in
            // OnStartState.
            return;
        }
    }

    /// <summary>
    /// 独自命令: 執務室のPresentIconをクリック可能にする設定
    /// </summary>
    [ScenarioCommand(Category = "System", DisplayName = "Click Office PresentIcon Setting"
          , SimpleDescription = "執務室のPresentIconをクリック可能にする設定")]
    public class ScClickOfficePresentIcon : ScClickObjectBase, IDisposable
    {
        private Action _onDispose = null;

        private IDisposable _dialogStream = null;

        /// <summary>
        /// 執務室PresentIcon実行命令
        /// </summary>
        protected override void OnStartState(ScenarioMainModel model)
        {
            // The focus command is removed from the dispose list before it is disposed, so the
            // list no longer holds it.
            var presentIcon = commandLoader.DisposeList
                .Where(d => d is ScFocusOfficePresentIcon).FirstOrDefault();
            if (presentIcon != null)
            {
                commandLoader.DisposeList.Remove(presentIcon);
                presentIcon.Dispose();
            }

            var officePage = FindModel<OfficePageModel>();
            if (officePage == null)
            {
                ToNextState();
                return;
            }

            SetMaskAlpha(0.6f);

            // Holds the icon click subscription; _onDispose releases it from whichever comes
            // first, the click or Dispose.
            CompositeDisposable clickStream = new CompositeDisposable();
            _onDispose = () =>
            {
                clickStream?.Dispose();
                clickStream = null;
            };

            System.Action<ItemIcon> sendPresentIcon =
                (ItemIcon icon) =>
                {
                    icon.IconButton.OnClickNoSe((UnityEngine.UI.Button _) =>
                    {
                        // Releasing and nulling _onDispose before advancing means a later Dispose
                        // finds nothing left to release.
                        _onDispose?.Invoke();
                        _onDispose = null;
                        ToNextState();
                    }, 0.5f, clickStream);

                    TutorialInfo.Instance.Param.ListScrollToTop?.Invoke();
            };

            // Only a dialog whose title text equals ItemConfirmationTitle matches, and the stream
            // disposes itself after the first match.
            _dialogStream = model.SceneModel.View.Tutorial.CommonDialogLayer.OnSendCommonDialog
                .Where(dialog => dialog != null && dialog.Title.text == DearEventPresentBinderConfig.ItemConfirmationTitle)
                .Subscribe(dialog =>
                {
                    foreach (var graphic in dialog.CancelButton.GetComponentsInChildren<Graphic>(true))
                    {
                        graphic.raycastTarget = false;
                    }

                    // The dimmer is blocked too, so tapping outside the dialog cannot close it
                    // either.
                    dialog.CancelButton.targetGraphic.raycastTarget = false;
                    dialog.DimmerButton.targetGraphic.raycastTarget = false;

                    _dialogStream?.Dispose();
                    _dialogStream = null;
                });

            // The binder is given sendPresentIcon, which wires the click handler onto the ItemIcon
            // it passes back.
            officePage.Tutorial.PresentBinder.InvokePresentIcon(
                new DearEventPresentIconSelectInfo() { ListNumber = 0, SendPresentIcon = sendPresentIcon });
        }

        /// <summary>
        /// 実行命令
        /// </summary>
        /// <param name="model">メインモデル</param>
        /// <param name="delta">DeltaTime</param>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            //リストを先頭にする
            TutorialInfo.Instance.Param.ListScrollToTop?.Invoke();
        }

        /// <summary>
        /// 終了命令
        /// </summary>
        /// <param name="model">シナリオメインモデル</param>
        public override void OnFinish(ScenarioMainModel model)
        {
            // Cleared so the scroll callback that OnExecute calls every frame does not stay set
            // after this command ends.
            TutorialInfo.Instance.Param.ListScrollToTop = null;
            base.OnFinish(model);
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // Covers teardown before any click or dialog arrives; each field is nulled so repeated
            // calls do nothing.
            _dialogStream?.Dispose();
            _dialogStream = null;

            _onDispose?.Invoke();
            _onDispose = null;
        }
    }
}
