/*
 * Wraps the first-download confirmation panel in a dialog. On deploy it turns the dimmer off and
 * creates the panel from the prefab once, keeping it in _dialogPanel. On show it passes the
 * caller's arguments to that panel. On undeploy it drops the reference, so the next deploy builds
 * a fresh panel. Show depends on deploy having run first, because OnDialogShow uses _dialogPanel
 * without a null check.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class BatchDownloadConfirmDialog : DialogComponentBase<BatchDownloadConfirmDialog.DialogArgs>
    {
        /// <summary>
        /// Callbacks the panel invokes at points in its flow: OnMovieStart when a movie begins,
        /// OnDownloadStart just before the progress dialog opens, and OnComplete when the chosen
        /// path ends. SceneModel is used to show the low-storage message.
        /// </summary>
        public class DialogArgs
        {
            public System.Action OnMovieStart { get; private set; }
            public System.Action OnDownloadStart { get; private set; }
            public System.Action OnComplete { get; private set; }
            public SceneModel SceneModel;
            public DialogArgs(Action onMovieStart, Action onDownloadStart, Action onComplete, SceneModel model)
            {
                this.OnMovieStart = onMovieStart;
                this.OnDownloadStart = onDownloadStart;
                this.OnComplete = onComplete;
                this.SceneModel = model;
            }
        }
        [SerializeField]
        private BatchDownloadConfirmDialogPanel dialogPanelPrefab;

        private BatchDownloadConfirmDialogPanel _dialogPanel;
        /// <summary>
        /// ダイアログ表示時に実行される処理。
        /// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.ShowDialog"/>が実行された際に実行されます。
        /// </summary>
        /// <param name="param">表示時の引数オブジェクト。</param>
        protected override void OnDialogShow(BatchDownloadConfirmDialog.DialogArgs param)
        {
            this._dialogPanel.Refresh(param);
        }

        /// <summary>
        /// ダイアログ非表示時に実行される処理。
        /// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.HideDialog"/>が実行された際に実行されます。
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// ダイアログ接続時に実行される処理。
        /// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.DeployDialog"/>が実行された際に実行されます。
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            Dimmer.Enabled = false;
            // The null check stops repeated deploys from creating a second panel; the reference is
            // cleared only in OnDialogUndeploy.
            if (this._dialogPanel == null)
            {
                this._dialogPanel = await this.dialogPanelPrefab.Deploy<BatchDownloadConfirmDialogPanel>(this.dialogPanelPrefab, this, new LayoutOption());
            }
        }

        /// <summary>
        /// ダイアログ切断時に実行される処理。
        /// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.UndigneDialog"/>が実行された際に実行されます。
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            this._dialogPanel = null;
        }
    }
}
