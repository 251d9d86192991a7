/*
 * Hosts the vote ranking panel. Deploying creates the panel from its prefab only once and keeps it
 * for later deploys. Showing stores the section contents and section id as Parameter, and
 * Initialize hands that Parameter to the panel. Show must run before Initialize, and Initialize
 * only after deploy has created the panel. Undeploying clears Parameter but keeps the panel.
 */
using GeServerAgent.Model.Entity.ViewModel.Vote;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class VoteEventRankingDialog : DialogComponentBase<VoteEventRankingDialog.ShowParameter>
    {
        /// <summary>
        /// 投票排行榜用プレハブ
        /// </summary>
        [SerializeField]
        private VoteEventRankingPanel voteEventRankingPanelPrefab;

        /// <summary>
        /// パネル本体
        /// </summary>
        private VoteEventRankingPanel _voteEventRankingPanel;

        public VoteEventRankingDialog.ShowParameter Parameter;



        protected override async Task OnDialogDeploy()
        {
            // The null check makes repeated deploys reuse the existing panel instead of creating
            // another one.
            if (this._voteEventRankingPanel == null)
            {
                var layoutOption = new LayoutOption();

                this._voteEventRankingPanel = await this.voteEventRankingPanelPrefab
                    .Deploy(this.voteEventRankingPanelPrefab, this, layoutOption);
            }
        }
        protected override void OnDialogHide() { }
        protected override void OnDialogShow(ShowParameter param)
        {
            // Only stores the parameter; the panel receives it when Initialize is called.
            Parameter = param;
        }
        /// <summary>
        /// Carries the section-to-contents map and a section id. Both are set only through the
        /// constructor.
        /// </summary>
        public class ShowParameter
        {
            public Dictionary<VoteEventSectionEntity, System.Collections.Generic.HashSet<VoteEventSectionContentEntity>> VoteContents { get; private set; }

            public long SectionId { get; private set; }

            /// <summary>
            /// 排行榜表示したいVoteContents
            /// </summary>
            /// <param name="content"></param>
            public ShowParameter(Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> content, long sectionId)
            {
                VoteContents = content;

                SectionId = sectionId;
            }

        }

        public void Initialize()
        {
            // Passes the current Parameter, which is null after undeploy or before any Show.
            _voteEventRankingPanel.Initialize(this.Parameter);
        }
        protected override void OnDialogUndeploy()
        {
            Parameter = null;
        }
    }
}
