/*
 * Shows the outcome of one expedition. The parameter bundles the squad, the result, the current
 * point reward entry, the gauge rate and a deployer for later panels. OnDialogDeploy creates the
 * result panel once from the serialized prefab. OnDialogShow passes every parameter value through
 * SetDialogInfo to that panel, so deploy has to finish before show.
 */
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 遠征結果確認ダイアログコンポーネント.
    /// </summary>
    public class ExpeditionResultDialog : DialogComponentBase<ExpeditionResultDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public ExpeditionSquadEntity ExpeditionSquadEntity { get; }
            public ExpeditionResultEntity ExpeditionResultEntity { get; }
            public ExpeditionPointRewardEntity ExpeditionPointRewardEntity { get; }
            /// <summary>
            /// The gauge fill that the panel starts from, before the gained points are animated.
            /// </summary>
            public float PointRewardRate { get; }
            /// <summary>
            /// Passed on to the panel so that its re-expedition button can deploy the unit
            /// selection panel.
            /// </summary>
            public IDeployerComponent Deployer { get; }

            public ShowParameter(ExpeditionSquadEntity squadInfo, ExpeditionResultEntity resultInfo, ExpeditionPointRewardEntity pointRewardInfo, float rewardRate, IDeployerComponent deployer)
            {
                ExpeditionSquadEntity = squadInfo;
                ExpeditionResultEntity = resultInfo;
                ExpeditionPointRewardEntity = pointRewardInfo;
                PointRewardRate = rewardRate;
                Deployer = deployer;
            }
        }

        [SerializeField]
        private ExpeditionResultPanel ExpeditionResultPanel = null;

        // 生成したパネル
        private ExpeditionResultPanel _expeditionResultPanel = null;

        /// <inheritdoc/>
        protected override async Task OnDialogDeploy()
        {
            if (_expeditionResultPanel == null)
            {
                // The null check stops a repeated deploy from creating a second panel.
                _expeditionResultPanel = await this.ExpeditionResultPanel.Deploy<ExpeditionResultPanel>(this.ExpeditionResultPanel, this);
            }
        }

        /// <inheritdoc/>
        protected override void OnDialogHide()
        {
        
        }

        /// <inheritdoc/>
        protected override void OnDialogShow(ExpeditionResultDialog.ShowParameter param)
        {
            SetDialogInfo(param.ExpeditionSquadEntity, param.ExpeditionResultEntity, param.ExpeditionPointRewardEntity, param.PointRewardRate, param.Deployer);
        }

        /// <inheritdoc/>
        protected override void OnDialogUndeploy()
        {
        
        }

        /// <summary>
        /// ダイアログ情報を設定する.
        /// </summary>
        /// <param name="squadInfo">表示する隊情報</param>
        public void SetDialogInfo(ExpeditionSquadEntity squadInfo, ExpeditionResultEntity resultInfo, ExpeditionPointRewardEntity pointRewardInfo, float rewardRate, IDeployerComponent deployer)
        {
            // Needs the panel created by OnDialogDeploy, because before that the field is null.
            _expeditionResultPanel.SetDisplayInfo(squadInfo, resultInfo, pointRewardInfo, rewardRate, deployer);
        }
    }
}
