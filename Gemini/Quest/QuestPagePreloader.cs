/*
 * Prepares the quest page by loading the background image named in the page model's setting and
 * then showing it.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;

namespace Gemini.Quest
{
    public class QuestPagePreloader : PagePreloaderBase<QuestModel>
    {

        public override BackgroundImageSetting BackgroundImageSetting
        {
            get
            {
                return this.PageModel.GetBgSetting();
            }
        }

        protected override async Task PagePreload()
        {
            // The change is awaited before display, so the new image is the one shown.
            await this.SceneModel.World.ChangeBackground(this.BackgroundImageSetting.imagePath);
            this.SceneModel.World.DisplayedBackground(true);
        }
    }
}
