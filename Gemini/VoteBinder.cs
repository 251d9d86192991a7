/*
 * Hosts the vote page. On each entry it blocks non-animated input. The first entry only creates
 * the main panel from a prefab, wires it to the page and scene models and the background image,
 * deploys it, builds its tabs and passes it any BGM setting. Every entry then reloads the panel's
 * contents and restores the earlier blocker state. Leaving the page asks the panel to reset its
 * tab highlight and drop its cached layers and contents.
 */
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteBinder : PageBinderBase<VotePageModel, VotePagePreloader>
    {
        [SerializeField] private VoteMainPanel mainPanel;
        private VoteMainPanel _mainPanel;
        public override SceneFlag MySceneFlag => SceneFlag.Vote;

        protected override UiSceneType? MySceneType => _mySceneType;
        private UiSceneType? _mySceneType = UiSceneType.VoteIndex;

        [SerializeField] private Image backgroundImage;

        protected override DestinationPageType MyPageType => default(DestinationPageType);

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            // The previous blocker value is saved so the end of this method puts it back as found
            // rather than forcing it to false.
            var beforeBlockerState = SceneModel.View.NonAnimationBlock;
            SceneModel.View.NonAnimationBlock = true;
            
            if (null == _mainPanel)
            {
                // Runs once per binder, because later entries find _mainPanel set. Tab building
                // and the default BGM are therefore set up only on the first entry.
                _mainPanel = Instantiate(mainPanel, transform);
                _mainPanel.Bind(PageModel);
                _mainPanel.SceneModel = SceneModel;
                _mainPanel.BackgroundImage = backgroundImage;
                await _mainPanel.OnDeploy(this, null);
                await _mainPanel.InitializeTab(transform, this);

                if (HasBgmSetting())
                {
                    _mainPanel.SetDefaultBgmSetting(GetBgmSetting());
                }
            }
            
            // Runs on every entry, after first-time setup, because it reloads section contents and
            // rebuilds the first section layer that OnLeavePage let go of.
            await _mainPanel.Initialize(this);
            
            SceneModel.View.NonAnimationBlock = beforeBlockerState;
        }

        protected override Task OnLeavePage()
        {
            // The panel exists only after a first OnEnterPage, so leaving before that does
            // nothing.
            if (_mainPanel != null)
            {
                _mainPanel.OnLeavePage();
            }
            return Task.CompletedTask;
        }

        protected override void PageBind(SceneModel model)
        {
        }
    }
}
