/*
 * Shows a list of point rewards in a dialog. OnDialogDeploy creates the panel once from the
 * serialized prefab and keeps it. OnDialogShow then passes the parameter's reward list to that
 * panel, so deploy must finish before show.
 */
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 進行度報酬ダイアログコンポーネント.
    /// </summary>
    public class ExpeditionPointRewardDialog : DialogComponentBase<ExpeditionPointRewardDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public List<ExpeditionPointRewardEntity> rewardList;

            public ShowParameter(List<ExpeditionPointRewardEntity> pointRewardList)
            {
                // Copies the caller's list, so later changes to that list do not change what this
                // parameter holds. A null list makes the List constructor throw.
                this.rewardList = new List<ExpeditionPointRewardEntity>(pointRewardList);
            }
        }

        [SerializeField]
        private ExpeditionPointRewardPanel expeditionPointRewardPanel = null;

        // 生成したパネル
        private ExpeditionPointRewardPanel _expeditionRewardPanel = null;

        /// <inheritdoc/>
        protected override async Task OnDialogDeploy()
        {
            // The null check stops a repeated deploy from creating a second panel.
            if (_expeditionRewardPanel == null)
            {
                _expeditionRewardPanel = await expeditionPointRewardPanel.Deploy<ExpeditionPointRewardPanel>(expeditionPointRewardPanel, this);
            }
        }

        /// <inheritdoc/>
        protected override void OnDialogHide()
        {

        }

        /// <inheritdoc/>
        protected override void OnDialogShow(ExpeditionPointRewardDialog.ShowParameter param)
        {
            SetDialogInfo(param.rewardList);
        }

        /// <inheritdoc/>
        protected override void OnDialogUndeploy()
        {

        }

        /// <summary>
        /// ダイアログ情報を設定する.
        /// </summary>
        /// <param name="pointRewardList">表示する報酬リスト</param>
        public void SetDialogInfo(List<ExpeditionPointRewardEntity> pointRewardList)
        {
            // Needs OnDialogDeploy to have run first, because until then the panel field is null.
            _expeditionRewardPanel.SetDisplayInfo(pointRewardList);
        }
    }
}
