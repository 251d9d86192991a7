/*
 * Wraps the status-raising result panel as a dialog. Deployment creates the panel once from its
 * prefab. Showing clears the dimmer's alpha and stores the parameter, which Refresh then hands to
 * the panel, so Refresh must follow a show. Hiding runs the caller's OnClose callback.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.StatusRaising;
using static GeServerAgent.ServerProvider;
using Gemini.Party;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// ステータス底上げ結果（おすわりさせる）ダイアログ
    /// </summary>
    public class UnitStatusRaisingResultDialog : DialogComponentBase<UnitStatusRaisingResultDialog.ShowParameter>
    {
        [SerializeField]
        private UnitStatusRaisingResultDialogPanel panelPrefab;
        private UnitStatusRaisingResultDialogPanel _panel;

        private ShowParameter _parameter;

        public async Task Refresh()
        {
            await _panel.Show(_parameter);
        }

        /// <summary>
        /// 表示時
        /// </summary>
        protected override void OnDialogShow(ShowParameter parameter)
        {
            // Makes the dimmer fully transparent; the null-conditional calls let a dialog without
            // a dimmer or image pass through.
            Dimmer?.Image?.SetAlpha(0f);

            // Stored for Refresh and OnDialogHide; until a show has happened it is null, and both
            // of those would throw.
            _parameter = parameter;
        }

        /// <summary>
        /// 非表示時
        /// </summary>
        protected override void OnDialogHide()
        {
            // OnClose may be null, but the stored parameter itself must exist.
            _parameter.OnClose?.Invoke();
        }

        /// <summary>
        /// [OnDialogDeploy] ダイアログ展開時のイベント
        /// </summary>
        /// <returns></returns>
        protected override async Task OnDialogDeploy()
        {
            // Re-deploying the dialog keeps the existing panel instead of creating a second one.
            if (this._panel == null)
            {
                this._panel = await panelPrefab
                    .Deploy<UnitStatusRaisingResultDialogPanel>(panelPrefab, this, new LayoutOption());
            }
        }

        /// <summary>
        /// [OnDialogUndeploy] ダイアログ破棄時のイベント
        /// </summary>
        protected override void OnDialogUndeploy()
        {
        }

        /// <summary>
        /// ダイアログ表示引数
        /// </summary>
        public class ShowParameter
        {
            /// <summary>
            /// Immutable: both values are set only in the constructor.
            /// </summary>
            public StatusRaisingResult StatusRaisingResult { get; }

            public Action OnClose { get; }

            public ShowParameter(
                StatusRaisingResult statusRaisingResult,
                Action onClose)
            {
                StatusRaisingResult = statusRaisingResult;
                OnClose = onClose;
            }
        }
    }
}
