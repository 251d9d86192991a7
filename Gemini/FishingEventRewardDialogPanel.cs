/*
 * Header panel of the ranking reward dialog. It sets the title and wires the close button at
 * deploy, and Initialize later fills the rank text and close callback from the dialog arguments.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Area;
    using GeServerAgent.Model.Entity.ViewModel.Fishing;
    using static GeServerAgent.Model.Service.QuestService;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// ランキング報酬ダイアログのパネル
    /// </summary>
    public class FishingEventRewardDialogPanel
        : DialogPanelBase<FishingEventRewardDialog, FishingEventRewardDialog.DialogArgs>
    {
        #region Serialize Field
        [SerializeField]
        private Text rankingNumber;
        [SerializeField]
        private Button closeButton;
        #endregion // Serialize Field

        #region Member
        public Action OnClose;
        private string title = "ランキング報酬編成";
        #endregion // Member

        /// <summary>
        /// ダイアログフレームを使用するか否か
        /// </summary>
        public override bool UseDialogFrame => true;

        /// <summary>
        /// Deploy(async)
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns>-</returns>
        protected override global::System.Threading.Tasks.Task OnPanelDeploy(
            IDeployerComponent deployer,
            LayoutOption layoutOption)
        {
            this.Title = title;
            // The button invokes whatever OnClose holds at click time, so a callback set by a
            // later Initialize is used; with none set, the click does nothing.
            closeButton.OnClick(_ =>
            {
                OnClose?.Invoke();
            });
            return global::System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Undeploy
        /// </summary>
        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="args">引数</param>
        public void Initialize(FishingEventRewardDialog.DialogArgs args)
        {
            // Replaces any earlier callback, so each show closes with its own action.
            OnClose = args.OnClose;
            // A null rank shows the non-participant text; otherwise the number gets the rank
            // suffix, e.g. Rank 3 shows "3位".
            if (!args.Rank.HasValue)
            {
                this.rankingNumber.text = "未参加";
            }
            else
            {
                this.rankingNumber.text = args.Rank.ToString() + "位";
            }
        }
    }
}
