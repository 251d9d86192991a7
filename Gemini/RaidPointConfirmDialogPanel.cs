/*
 * Panel shown when RP is short. The recovery button spends one RP recovery item, identified by the
 * constant id, reports the result, then hides the parent dialog; the cancel button only hides it.
 * Args stored by OnDialogShow are used only to run OnRecover after a successful recovery.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;

namespace Gemini
{
    public class RaidPointConfirmDialogPanel : DialogPanelBase<RaidPointConfirmDialog, RaidPointConfirmDialog.DialogArgs>
    {
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private Button recoveryButton;
        /// <summary>
        /// Null until OnDialogShow runs, which is why the recovery callback reads it with
        /// null-conditionals.
        /// </summary>
        private RaidPointConfirmDialog.DialogArgs _dialogArgs;

        //RP回復薬ハーフ
        private const long RpRecoverHalf = 80002001L;

        public override bool UseDialogFrame
        {
            get { return true; }
        }

        public void Clear()
        {
        }

        /// <summary>
        /// ダイアログを表示してよい
        /// </summary>
        /// <param name="args"></param>
        public void OnDialogShow(RaidPointConfirmDialog.DialogArgs args)
        {
            _dialogArgs = args;
        }

        /// <summary>
        /// Handlers are attached each time the panel is deployed; the method does no asynchronous
        /// work and returns a completed task.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "RPが不足しています";

            this.recoveryButton.OnClick(async _ =>
            {
                try
                {
                    {
                        // Looks the item up by recovery type and the constant id. Only a positive
                        // quantity proceeds to use it.
                        var item = ItemService.Instance.GetItem(ItemType.Recovery, RpRecoverHalf);

                        if (item.Quantity > 0)
                        {
                            // Always spends exactly one item per press.
                            var usageState = await ItemService.Instance.UseRecoveryItem(item.ItemType, item.Id, 1);
                            if (usageState == ItemUsageState.Correct)
                            {
                                // OnRecover runs only after the user closes the success message,
                                // not as soon as the item is used.
                                SceneModel.View.ShowMessageDialog(
                                    "確認",
                                    "回復しました。",
                                    () =>
                                    {
                                        _dialogArgs?.OnRecover?.Invoke();
                                    });
                            }
                            else if (usageState == ItemUsageState.Expiration)
                            {
                                // Expired items get their own message; any other usage state falls
                                // through with no message before the dialog is hidden.
                                await SceneModel.View.ShowMessageDialogAsync("確認", "アイテムの使用期限が過ぎています");
                            }
                        }
                        else
                        {
                            // Both callbacks are null, so the confirm dialog only informs and
                            // triggers nothing.
                            SceneModel.View.ShowConfirmDialog(
                                    "確認",
                                    "RP回復薬ハーフを持っていません。",
                                    null,
                                    null);
                        }
                    }
                    // Runs after every outcome above, including when the item is missing. If an
                    // exception is thrown it is skipped, and the handler below receives the
                    // exception while the dialog stays open.
                    this._parentDialog.Hide();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });

            this.cancelButton.OnClick(_ =>
            {
                this._parentDialog.Hide();
            });

            // Screens wider than the default aspect shrink the panel by the shared wide-screen
            // scale.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault()) gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
