/*
 * Holds the state of the party edit screen as reactive properties that views observe: the edit
 * mode, the panel tab mode, the current party and five squad slots. RefreshSquads reloads the
 * party and its squads from the server model according to ViewMode and writes them into the slots
 * through SetSquads. Two subjects broadcast guardian refresh and update requests, each keyed by
 * squad number.
 */
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Gemini.Party
{
    public class PartyEditModel
    {
        public enum PartyEditMode
        {
            Party = 0,
            Guest = 1,
        }

        public bool IsGuardianUpdated { get; set; } = false;

        private Subject<int> refreshGuardian = new Subject<int>();
        public System.IObservable<int> OnRefreshGuardian { get { return this.refreshGuardian; } }
        /// <summary>
        /// Pushes the squad number to current subscribers of OnRefreshGuardian only, because a
        /// subject keeps no value for later subscribers; UpdateGuardian below works the same way.
        /// </summary>
        public void RefreshGuardian(int squadNumber) { this.refreshGuardian.OnNext(squadNumber); }

        private Subject<int> updateGuardian = new Subject<int>();
        public System.IObservable<int> OnUpdateGuardian { get { return this.updateGuardian; } }
        public void UpdateGuardian(int squadNumber) { this.updateGuardian.OnNext(squadNumber); }

        public ReactiveProperty<Mode> PanelTabMode { get; } = new ReactiveProperty<Mode>(Mode.MemberUnits);

        public ReactiveProperty<PartyEditMode> ViewMode { get; } = new ReactiveProperty<PartyEditMode>(PartyEditMode.Party);
        public ReactiveProperty<PartyEntity> Party { get; } = new ReactiveProperty<PartyEntity>();
        /// <summary>
        /// There are always exactly five slots, and PartyPanel addresses squad number n at index n
        /// - 1.
        /// </summary>
        public List<ReactiveProperty<SquadEntity>> Squads { get; } = new List<ReactiveProperty<SquadEntity>>() {
            new ReactiveProperty<SquadEntity>(),
            new ReactiveProperty<SquadEntity>(),
            new ReactiveProperty<SquadEntity>(),
            new ReactiveProperty<SquadEntity>(),
            new ReactiveProperty<SquadEntity>(),
        };


        public void SetSquads(List<SquadEntity> squads)
        {
            for (int i = 0; i < this.Squads.Count; ++i)
            {
                // Copies by position. With three squads, slots 0 to 2 get them and slots 3 and 4
                // become null; squads past the fifth are ignored.
                this.Squads[i].Value = i < squads.Count ? squads[i] : null;
            }
        }
        public void RefreshSquads()
        {
            List<SquadEntity> squads = null;
            if (this.ViewMode.Value == PartyEditMode.Guest)
            {
                // Guest mode has no party, so Party is cleared before the slots are filled.
                this.Party.Value = null;
                squads = GeServerAgent.ServerProvider.Model.GuestSquad.GetGuestSquads();
            }
            else
            {
                this.Party.Value = GeServerAgent.ServerProvider.Model.Party.GetParty();
                // Party mode takes the party number from the freshly read party, not from
                // ActivePartyNumber.
                squads = GeServerAgent.ServerProvider.Model.Party.GetSquads(this.Party.Value.PartyNumber, false);
            }
            this.SetSquads(squads);
        }

        /// <summary>
        /// Returns a snapshot of the five current values, nulls included; later slot changes do not
        /// alter the returned list.
        /// </summary>
        public List<SquadEntity> GetSquadsValue() { return this.Squads.Select((ReactiveProperty<SquadEntity> rea) => { return rea.Value; }).ToList(); }
    }
}
