/*
 * Shows a vote event popup for the event whose id is in Param. Deploying leaves the panel
 * inactive. Initialize needs Param set first: it looks up the vote event, wires the vote, ranking,
 * event stage and detail buttons, loads the event background sprite, creates one ticket icon per
 * ticket entry, and only then activates the panel. The created ticket icons are tracked in
 * iconList, so undeploying can destroy them and clear Param.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using Gemini.Vote;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteEventPanel : DialogPanelBase<VoteEventDialog, VoteEventDialog.ShowParameter>
    {
        /// <summary>
        /// 弹框中显示的投票券图标预制体
        /// </summary>
        [SerializeField]
        private VoteEventPanelTicketIcon VoteEventPanelTicketIcon;

        /// <summary>
        /// 投票券图标显示的父对象
        /// </summary>
        [SerializeField]
        private Transform Contents;

        /// <summary>
        /// 投票按钮
        /// </summary>
        [SerializeField]
        private Button VoteButton;

        /// <summary>
        /// 详细按钮
        /// </summary>
        [SerializeField]
        private Button DetailButton;

        /// <summary>
        /// 排行榜按钮
        /// </summary>
        [SerializeField]
        private Button RankingButton;

        /// <summary>
        /// 投票活动关卡按钮
        /// </summary>
        [SerializeField]
        private Button EventStageButton;

        /// <summary>
        /// 活动背景图片
        /// </summary>
        [SerializeField]
        private Image BackGroundImage;

        /// <summary>
        /// Prefab used to create the event detail dialog each time the detail button is clicked.
        /// </summary>
        [SerializeField]
        EventDetailDialog eventDialogPrefab;
        /// <summary>
        /// Holds the most recently created detail dialog; each click replaces this reference.
        /// </summary>
        EventDetailDialog _eventDialog;

        /// <summary>
        /// 弹框中显示的投票券图标列表
        /// </summary>
        private System.Collections.Generic.List<VoteEventPanelTicketIcon> iconList = new System.Collections.Generic.List<VoteEventPanelTicketIcon>();

        /// <summary>
        /// Tells the dialog base not to draw its frame around this panel.
        /// </summary>
        public override bool UseDialogFrame => false;

        public VoteEventDialog.ShowParameter Param { get; set; }


        /// <summary>
        /// 弹框展开时的处理
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The panel stays inactive until Initialize has loaded the background and built the
            // tickets. If Initialize returns early, the panel stays hidden.
            gameObject.SetActive(false);

            ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(this.gameObject.transform);

            return Task.CompletedTask;
        }

        /// <summary>
        /// 设定按钮点击后的处理
        /// </summary>
        private void Bind()
        {
            // Clears the listeners on all four buttons before new handlers are added, so a second
            // Bind starts from empty onClick lists.
            this.VoteButton.onClick.RemoveAllListeners();
            this.RankingButton.onClick.RemoveAllListeners();
            this.EventStageButton.onClick.RemoveAllListeners();
            this.DetailButton.onClick.RemoveAllListeners();
            // 跳转到投票页面
            this.VoteButton.OnClick(async _ =>
            {
                // The parent dialog is hidden only after the vote scene load has finished.
                await this.SceneModel.Loader.Load(SceneFlag.Vote);

                this._parentDialog.Hide();
            });

            // 跳转到排行榜页面
            this.RankingButton.OnClick(async _ =>
            {
                // 点击多次会导致销毁全局按钮导致问题，所以这里阻挡一下多次点击
                var beforeBlockerState = SceneModel.View.NonAnimationBlock;

                // Saves the earlier block state and turns the block on while the ranking data is
                // fetched. Both exits restore the saved value rather than false, so a block that
                // was already on stays on.
                SceneModel.View.NonAnimationBlock = true;

                VotePageModel model = this.SceneModel.FindModel<VotePageModel>();

                // A null or empty result means there are no sections to rank, so no ranking dialog
                // is opened.
                var VoteContents = await model.RegisterContents();

                //所有section都未开催则非表示
                if (VoteContents == null || !VoteContents.Any())
                {
                    SceneModel.View.NonAnimationBlock = beforeBlockerState;

                    return;
                };

                // The first dictionary entry's section id is passed as the starting section.
                await model.MakeRankDialog(this, VoteContents, VoteContents.First().Key.Id);

                SceneModel.View.NonAnimationBlock = beforeBlockerState;
            });

            // 跳转到投票活动关卡
            this.EventStageButton.OnClick(async _ =>
            {
                // Loads the event-type quest, then hides the parent dialog once loading completes.
                await SceneModel.Loader.LoadQuestAsync(this.SceneModel, QuestType.Event);

                this._parentDialog.Hide();
            });

            // 弹出活动详细界面
            var eventEntity = EventService.Instance.GetEvent(EventType.Vote);

            // Without a vote event entity, the detail button gets no handler, and its listeners
            // were already removed above. The other three buttons are already bound at this point.
            if (eventEntity == null)
            {
                return;
            }

            this.DetailButton.OnClick(async _ =>
            {
                // Each click deploys a new detail dialog and then shows it for the event's id.
                _eventDialog = await EventDetailDialog.DeployAsDialog(eventDialogPrefab, this, null, null);

                _eventDialog.Show(new EventDetailDialog.ShowParameterType() { EventId = eventEntity.Id });
            });
        }


        public async Task Initialize()
        {

            // A missing Param or an unknown vote event id leaves the panel inactive and unbound.
            if (this.Param == null) { return; }

            var voteEvent = VoteEventService.Instance.GetByVoteId(this.Param.VoteEventId);

            if (voteEvent == null) { return; }

            this.Bind();

            //图片

            this.BackGroundImage.sprite = await BackgroundImageSetting.CreateInstance("Event/" + voteEvent.BackgroundResourceId).Load();

            //券

            SetTicket(Param.VoteEventId);

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// 券显示
        /// </summary>
        /// <param name="voteEventId"></param>
        private void SetTicket(long voteEventId)
        {
            // A null ticket list creates no icons.
            var items = VoteEventService.Instance.GetTicketByVoteId(voteEventId);

            if (items == null) { return; }

            foreach (var item in items)
            {
                // Each ticket gets its own icon under Contents. The icon is stored in iconList so
                // OnPanelUndeploy can destroy it.
                var icon = GameObject.Instantiate(VoteEventPanelTicketIcon, Contents.transform);

                icon.Refresh(item);

                iconList.Add(icon);
            }
        }


        /// <summary>
        /// 弹框消失时的处理
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            // Destroys every ticket icon this panel created, then drops the list and the
            // parameters.
            iconList.ForEach(icon => { GameObject.Destroy(icon.gameObject); });
            iconList = null;
            this.Param = null;
        }

    }
}
