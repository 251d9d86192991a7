/*
 * Shows the item screen inside the office page. The item panel is deployed and initialized with
 * the scene model on the first layer entry of a page visit and reused after that. Leaving the page
 * drops the reference, so the next visit deploys and initializes a fresh panel.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini.Office
{
    public class ItemViewLayer : PageViewLayerBase<OfficePageModel>
    {
        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;

        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.ItemMain;
        protected override UiSceneType? MySceneType => UiSceneType.DearEvent;

        protected override DestinationPageType MyPageType => default(DestinationPageType);

        [SerializeField] private ItemMainPanel pagePanel;
        private ItemMainPanel _pagePanel;

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Initialize is awaited only after a new deploy; later entries in the same page visit
            // reuse the initialized panel as it is.
            if (null == _pagePanel)
            {
                var panel = await pagePanel.Deploy(pagePanel, this, new LayoutOption()
                {
                    Width = 842,
                    Height = 520,
                    MarginLeft = 145,
                    MarginTop = 7,
                    UseCenterAnchor = true
                });
                _pagePanel = panel;
                await _pagePanel.Initialize(SceneModel);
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
            _pagePanel = null;
            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
        }
    }
}
