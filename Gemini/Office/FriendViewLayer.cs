/*
 * Shows the friend screen. On the first layer entry of each page visit, the friend panel is
 * deployed and bound to the scene and FriendModel. The friend list reloads on every entry, and a
 * check for recent requests runs only right after the panel is deployed.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UniRx;

namespace Gemini.Office
{
    public class FriendViewLayer : PageViewLayerBase<OfficePageModel>
    {
        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.FriendMain;
        protected override UiSceneType? MySceneType => UiSceneType.DearEvent;
        protected override DestinationPageType MyPageType => DestinationPageType.Friend;

        [SerializeField] private FriendMainPanel pagePanel;
        private FriendMainPanel _pagePanel;

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            var friendModel = SceneModel.FindModel<FriendModel>();
            // Captured before the deploy so that the recent-request check below runs only on the
            // entry that created the panel.
            var needsDeploy = (null == _pagePanel);

            if (needsDeploy)
            {
                var panel = await pagePanel.Deploy(pagePanel, this, new LayoutOption()
                {
                    MarginLeft = 145,
                    Width = 1120,
                    Height = 520,
                    MarginTop = 7,
                    UseCenterAnchor = true
                });
                _pagePanel = panel;
                _pagePanel.Bind(SceneModel, friendModel);
            }

            // Runs on every entry, including returns to a panel that is already deployed.
            await friendModel.LoadFriendsAsync();

            if (needsDeploy)
            {
                await friendModel
                    .CheckFriendAsync(FriendRequestStatusType.Recent);
            }
        }

        protected override Task OnLeaveViewLayer()
        {
            return Task.CompletedTask;
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            // Clearing the reference makes the next page visit redeploy the panel, rebind it and
            // repeat the recent-request check.
            _pagePanel = null;
            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
        }
    }
}
