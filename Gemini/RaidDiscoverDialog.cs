/*
 * Page dialog that announces a discovered raid. On deploy it creates its panel once, with a bottom
 * margin of 5, and turns the dimmer off. On show it stores the parameters and forwards their close
 * callback to the panel. On undeploy it clears the shared static instance field.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// レイド出現ダイアログ
    /// これはページダイアログ
    /// </summary>
    public class RaidDiscoverDialog : PageDialogComponentBase<BattleMapModel, RaidDiscoverDialog.ShowParameter>
    {

        [SerializeField] private RaidDiscoverDialogPanel dialogPanelPrefab;

        /// <summary>
        /// Created in OnDialogDeploy and kept across shows.
        /// </summary>
        RaidDiscoverDialogPanel _dialogPanel;

        internal DeployerBinder Parent
        {
            get
            {
                // A direct cast, so it throws InvalidCastException when the deployer is not a
                // DeployerBinder.
                return (DeployerBinder)this.Deployer;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; OnDialogUndeploy resets it to null.
        /// </summary>
        private static RaidDiscoverDialog _dialogInstance;

        public override bool Animation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Holds the most recent show parameters so other code in the assembly can read them after
        /// Show.
        /// </summary>
        internal ShowParameter Param;

        /// <summary>
        /// ダイアログのShowの実装
        /// </summary>
        /// <param name="param"></param>
        protected override void OnDialogShow(ShowParameter param)
        {
            this.Param = param;

            // Before the panel is deployed, the parameters are stored but the close callback is
            // not forwarded.
            if (this._dialogPanel != null)
            {
                // ここにダイアログのShowを直接呼ぶ
                this._dialogPanel.Show(param.CloseCallback);
            }
        }

        /// <summary>
        /// ダイアログの隠し
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// ダイアログの出現時の呼ばれるメソッド
        /// </summary>
        /// <returns></returns>
        protected override async Task OnDialogDeploy()
        {
            if (this._dialogPanel == null)
            {
                var layoutOption = new LayoutOption();

                layoutOption.MarginBottom = 5;

                this._dialogPanel = await dialogPanelPrefab.Deploy<RaidDiscoverDialogPanel>(dialogPanelPrefab, this, layoutOption);
            }

            // Runs on every deploy, including when the panel already exists.
            this.Dimmer.Enabled = false;
        }

        /// <summary>
        /// ダイアログの削除
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            _dialogInstance = null;
        }
        /// <summary>
        /// ダイアログのShowメソッドに入る設定値
        /// </summary>
        public class ShowParameter
        {
            public GeServerAgent.Model.Entity.ViewModel.Quest.RaidQuestEntity DiscoverRaid { get; set; }

            /// <summary>
            /// 新しうエリアが出現したか否か
            /// </summary>
            public bool IsAppearNewZone { get; set; }

            /// <summary>
            /// Forwarded to the panel's Show; the panel decides when it is invoked and with which
            /// value.
            /// </summary>
            public Action<bool> CloseCallback { get; set; }

            /// <summary>
            /// Only the raid is set here; IsAppearNewZone stays false and CloseCallback stays null
            /// unless assigned afterwards.
            /// </summary>
            public ShowParameter(GeServerAgent.Model.Entity.ViewModel.Quest.RaidQuestEntity discover)
            {
                this.DiscoverRaid = discover;
            }
        }
    }
    
}
