/*
 * Shows the album screen as a view layer of the DearEvent scene. On entering the layer, it deploys
 * the serialized album panel into a fixed layout box and binds it to the scene model. The panel
 * reference is cached, so it is deployed once per page visit. Leaving the page clears that
 * reference, so the next entry deploys and binds a new panel. The other lifecycle hooks complete
 * at once without doing anything.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using System.Threading.Tasks;

namespace Gemini.Office
{
    public class AlbumViewLayer : PageViewLayerBase<OfficePageModel>
    {
        public override SceneFlag MySceneFlag => SceneFlag.DearEvent;
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.AlbumMain;
        protected override UiSceneType? MySceneType => UiSceneType.DearEventAlbum;
        protected override DestinationPageType MyPageType => DestinationPageType.DearEventAlbum;

        [SerializeField]
        private AlbumMainPanel mainPanel;

        private AlbumMainPanel _pagePanel;

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // The guard is reset only by OnLeavePage, so re-entering the layer within one page
            // visit reuses the same panel.
            if (null == _pagePanel)
            {
                // The panel is placed in an 842 by 520 box, 145 from the left and 7 from the top,
                // with a center anchor.
                var panel = await mainPanel.Deploy(mainPanel, this
                    , new LayoutOption
                    {
                        Width = 842,
                        Height = 520,
                        MarginLeft = 145,
                        MarginTop = 7,
                        UseCenterAnchor = true
                    }
                );

                _pagePanel = panel;
                // Binding runs only after the awaited deploy has finished, so the panel exists
                // before it receives the model.
                _pagePanel.Bind(SceneModel);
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
            // Dropping the reference makes the next OnEnterViewLayer deploy again instead of
            // reusing this panel.
            _pagePanel = null;
            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
        }

    }
}
