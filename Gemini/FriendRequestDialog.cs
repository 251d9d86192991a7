/*
 * Dialog shell around the friend request panel. It deploys the panel once, resizes it for wider
 * WebGL screens, hands the show parameters to the panel's Initialize, and makes a tap on the
 * dimmed background end quest processing with false.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// フレンド申請確認ダイアログ
    /// </summary>
    class FriendRequestDialog : DialogComponentBase<FriendRequestDialog.ShowParameterType>
    {
        [SerializeField]
        private FriendRequestPanel friendRequestPanelPrefab;
        
        FriendRequestPanel _friendRequestPanel;

        protected override async Task OnDialogDeploy()
        {
            // The panel is created only while no reference is held; OnDialogUndeploy clears the
            // reference so the next deploy builds a new one.
            if (null == this._friendRequestPanel)
            {
                this._friendRequestPanel = await friendRequestPanelPrefab.Deploy<FriendRequestPanel>(friendRequestPanelPrefab, this);

                ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(this._friendRequestPanel.transform);
            }
        }
        
        protected override void OnDialogHide()
        {
        }
        
        protected override void OnDialogShow(ShowParameterType param)
        {
            this._friendRequestPanel.Initialize(param);

            // A tap on the dimmer calls the callback with false, but unlike the panel's close
            // button it does not hide the dialog.
            Dimmer.Button.OnClick(_ =>
            {
                param.EndQuestProcessing?.Invoke(false);
            });
        }

        protected override void OnDialogUndeploy()
        {
            this._friendRequestPanel = null;
        }

        public class ShowParameterType
        {
            public GuestSquadEntity guest;
            /// <summary>
            /// Called with false by the dimmer and by both panel buttons; every call site
            /// null-checks it, so it may be left unset.
            /// </summary>
            public Func<bool, Task> EndQuestProcessing;
        }
    }
}
