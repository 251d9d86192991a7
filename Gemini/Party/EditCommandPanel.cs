/*
 * Command panel that forwards clicks on seven buttons to settable Action properties and shows one
 * of three button groups based on ViewMode. OnDeploy registers the click handlers, and each one
 * reads its property only when clicked, so callbacks can be assigned before or after deployment
 * and an unset one is simply skipped. The ViewMode subscription activates partyRoot for
 * MemberUnits, supportRoot for Support and guestRoot for GuestUnits, and any other mode hides all
 * three. The subscription is tied to this component with AddTo, and OnUndeploy does nothing
 * further.
 */
using System;
using GeServerAgent;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Threading.Tasks;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    public class EditCommandPanel : DeployableComponentBase
    {
        [SerializeField] Button autoOrganizeButton;
        [SerializeField] Button partyBreakupButton;
        [SerializeField] Button partyCopyButton;
        [SerializeField] Button supportBreakupButton;
        [SerializeField] Button supportButton;
        [SerializeField] Button guestAutoOrganizeButton;
        [SerializeField] Button guestBreakupButton;

        [SerializeField] GameObject partyRoot;
        [SerializeField] GameObject supportRoot;
        [SerializeField] GameObject guestRoot;

        /// <summary>
        /// Display mode chosen by the owner; changing it switches which button group is active.
        /// </summary>
        public ReactiveProperty<Mode> ViewMode { get; } = new ReactiveProperty<Mode>();

        /// <summary>
        /// Callbacks invoked by the button handlers; each is read at click time, so reassigning one
        /// takes effect on the next click.
        /// </summary>
        public Action OnAutoOrganizeButtonClick { get; set; }
        public Action OnPartyBreakupButtonClick { get; set; }
        public Action OnPartyCopyButtonClick { get; set; }
        public Action OnSquadBreakupButtonClick { get; set; }
        public Action OnSupportBreakupButtonClick { get; set; }
        public Action OnOkButtonClick { get; set; }
        public Action OnSupportButtonClick { get; set; }
        public Action OnGuestAutoButtonClick { get; set; }
        public Action OnGuestBreakupButtonClick { get; set; }

        /// <summary>
        /// Wires all seven buttons and the mode subscription; this should run once per deployment,
        /// since calling it again would register the handlers a second time.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            autoOrganizeButton.OnClick((_) => OnAutoOrganizeButtonClick?.Invoke());
            partyBreakupButton.OnClick((_) => OnPartyBreakupButtonClick?.Invoke());
            partyCopyButton.OnClick((_) => OnPartyCopyButtonClick?.Invoke());
            supportBreakupButton.OnClick((_) => OnSupportBreakupButtonClick?.Invoke());
            supportButton.OnClick((_) => OnSupportButtonClick?.Invoke());
            guestAutoOrganizeButton.OnClick((_) => OnGuestAutoButtonClick?.Invoke());
            guestBreakupButton.OnClick((_) => OnGuestBreakupButtonClick?.Invoke());

            // A UniRx ReactiveProperty also emits its current value on subscribe, so the roots
            // match ViewMode right after deployment, not only after the first change.
            ViewMode.Subscribe((mode) =>
            {
                partyRoot.SetActive(mode == Mode.MemberUnits);
                supportRoot.SetActive(mode == Mode.Support);
                guestRoot.SetActive(mode == Mode.GuestUnits);
            }).AddTo(this);

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
