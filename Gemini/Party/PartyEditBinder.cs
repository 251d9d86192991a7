/*
 * Keeps the party edit screen in step with the tab menu. Choosing the Edit or GuestEdit tab sets
 * PartyEditModel.ViewMode. Each later ViewMode change reloads the squads, picks the matching panel
 * tab mode and switches the party panel. GetSquadsVariable reads squads straight from the server
 * model for whichever tab is current.
 */
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Squad;

namespace Gemini.Party
{
    public class PartyEditBinder
    {
        public PartyEditViewLayer PartyEditView { get; private set; }
        public PartyPageModel PartyPageModel { get; private set; }
        public PartyEditModel PartyEditModel { get { return PartyPageModel.PartyEditModel; } }

        public PartyEditBinder(PartyEditViewLayer view, PartyPageModel model)
        {
            PartyEditView = view;
            PartyPageModel = model;
        }

        public void Bind()
        {
            // Force-notifying means that re-selecting a tab whose mode already equals ViewMode
            // still runs the refresh below. Tabs other than Edit and GuestEdit are filtered out
            // and leave the mode alone. AddTo ties both subscriptions to the lifetime of the view.
            PartyPageModel.TabMenu.OnCurrentTab
                .Where((PartyTabType tab) => { return tab == PartyTabType.Edit || tab == PartyTabType.GuestEdit; })
                .Subscribe((PartyTabType tab) => 
                {
                    PartyEditModel.PartyEditMode mode = tab == PartyTabType.Edit ? PartyEditModel.PartyEditMode.Party : PartyEditModel.PartyEditMode.Guest;
                    PartyEditModel.ViewMode.SetValueAndForceNotify(mode);
                })
                .AddTo(PartyEditView);

            // Skips the value present at subscribe time, so Bind itself triggers no reload; only
            // values set afterwards, such as by the tab subscription above, do.
            PartyEditModel.ViewMode
                .SkipLatestValueOnSubscribe()
                .Subscribe((PartyEditModel.PartyEditMode mode) => 
                {
                    // ViewMode already holds the new mode here, so RefreshSquads loads guest or
                    // party squads to match it.
                    PartyEditModel.RefreshSquads();

                    switch (mode)
                    {
                        case PartyEditModel.PartyEditMode.Party:
                            PartyEditModel.PanelTabMode.Value = Mode.MemberUnits;
                            break;

                        case PartyEditModel.PartyEditMode.Guest:
                            PartyEditModel.PanelTabMode.Value = Mode.GuestUnits;
                            break;
                    }

                    // The panel can be null here, and then only the model is updated.
                    PartyEditView.PartyPanel?.SwitchMode(mode);
                })
                .AddTo(PartyEditView);
        }

        public System.Collections.Generic.List<SquadEntity> GetSquadsVariable()
        {
            PartyTabType tab = PartyPageModel.TabMenu.CurrentTab;
            // Only GuestEdit reads guest squads; every other tab falls through to the squads of
            // the active party number.
            switch (tab)
            {
                case PartyTabType.GuestEdit:
                    return GeServerAgent.ServerProvider.Model.GuestSquad.GetGuestSquads();
            }

            int number = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;
            return GeServerAgent.ServerProvider.Model.Party.GetSquads(number, true);
        }
    }
}
