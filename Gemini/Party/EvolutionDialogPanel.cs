/*
 * Shows the message for a finished evolution. Deploy sets the title and makes the OK button hide
 * the parent dialog. Refresh writes a three-line message built from the parameter's MaxLevel, and
 * ClearText empties it again.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Utility;

namespace Gemini.Party
{
    /// <summary>
    /// 進化実行
    /// </summary>
    public class EvolutionDialogPanel : DialogPanelBase<EvolutionDialog, EvolutionDialog.ShowParameter>
    {
        /// <summary>
        /// フレームを使用するか
        /// </summary>
        public override bool UseDialogFrame
        {
            // The getter returns true, so this panel is shown inside the dialog frame.
            get { return true; }
        }

        /// <summary>
        /// パネルの構築
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = "神化完了";

            // Hiding leaves the message text as it was; only ClearText or the next Refresh
            // replaces it.
            closeButtonHolder.Deploy(this).OnClick(_ =>
            {
                _parentDialog.Hide();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// パネルの解体
        /// </summary>
        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// 表示更新
        /// </summary>
        /// <param name="showParameter">Show parameter.</param>
        public void Refresh(EvolutionDialog.ShowParameter showParameter)
        {
            // Only MaxLevel is read from the parameter; the other two lines are fixed, so the
            // message differs only in the level cap.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append($"Lv.上限が{showParameter.MaxLevel}になりました。").AppendLine();
            sb.Append($"Lvが1になりました。").AppendLine();
            sb.Append($"立ち絵が追加されました。");
            
            this.text.text = sb.ToString();
        }

        /// <summary>
        /// 表示クリア
        /// </summary>
        public void ClearText()
        {
            this.text.text = string.Empty;
        }

        //-- inspector --//
        [SerializeField]
        Text text;                             // 結果内容テキスト
        [SerializeField]
        ButtonHolderMediumWide closeButtonHolder;   // OKボタン
    }
}
