/*
 * Page model for the present screen that exposes the tab menu model; its Initialize and Finalize
 * do nothing.
 */
namespace Gemini
{
    public class PresentPageModel : PageModelBase
    {
        public Gemini.Present.PresentPageTabMenuModel TabMenu { get; } = new Gemini.Present.PresentPageTabMenuModel();

        public override void Initialize(SceneModel model)
        {

        }

        public override void Finalize(SceneModel model)
        {

        }
    }
}
