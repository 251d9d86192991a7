/*
 * Provides a deployable panel with an episode button and a present button. On deploy, it rescales
 * and moves the panel on wider-than-default screens. It forwards each click to a settable
 * callback. It also subscribes to the office page's tutorial streams so the tutorial can be handed
 * the actual button objects. Each subscription is tied to three lifetimes: this component, its
 * Disposables and the page model. ViewComponents shows or hides both buttons together.
 */
using System;
using System.Threading.Tasks;
using Gemini.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Office
{
    public class DearEventCommandPanel : DeployableComponentBase
    {
        [SerializeField]
        private Button episodeButton;
        [SerializeField]
        private Button presentButton;

        /// <summary>
        /// Both callbacks are invoked through null-conditional calls, so a click with no callback
        /// assigned does nothing.
        /// </summary>
        public Action OnEpisodeButtonClick { get; set; }
        public Action OnPresentButtonClick { get; set; }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                // On wide screens the panel is pinned at anchored position (770, 7) after being
                // scaled, instead of keeping its layout position.
                this.GetComponent<RectTransform>().anchoredPosition = new Vector2(770f, 7f);
            }
            episodeButton.OnClick(_ => OnEpisodeButtonClick?.Invoke());
            presentButton.OnClick(_ => OnPresentButtonClick?.Invoke());

            // The tutorial subscriptions below expect an OfficePageModel in the scene; if
            // FindModel returns null, the next statement throws.
            var pageModel = SceneModel.FindModel<OfficePageModel>();
            // When the tutorial publishes this event, the handler receives the present button; a
            // null argument or null SendPresentButton skips the call.
            pageModel.Tutorial.CommandPanel.OnDearEventCommandPanelPresentButton
                .Subscribe(arg => arg?.SendPresentButton?.Invoke(presentButton))
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(pageModel);
            
            pageModel.Tutorial.CommandPanel.OnDearEventCommandPanelEpisodeButton
                .Subscribe(arg =>
                {
                    // The present button is switched first, and this happens even when arg is
                    // null; only then is the episode button handed to the tutorial.
                    TutorialInfo.Instance.SwitchActivateButton(presentButton);
                    arg?.SendEpisodeButton?.Invoke(episodeButton);
                })
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(pageModel);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Toggles only the buttons' game objects, leaving the panel itself active.
        /// </summary>
        public void ViewComponents(bool isShow)
        {
            episodeButton.gameObject.SetActive(isShow);
            presentButton.gameObject.SetActive(isShow);
        }

        public override void OnUndeploy()
        {
        }
    }
}
