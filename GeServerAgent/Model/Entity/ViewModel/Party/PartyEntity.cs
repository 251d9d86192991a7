using GeServerAgent.Security;

namespace GeServerAgent.Model.Entity.ViewModel.Party
{
    /// <summary>The party the player has chosen, whose squads the party screen edits.</summary>
    public class PartyEntity
    {
        public SecretInt PartyNumber { get; set; } = 0;
        public string Name { get; set; }
    }
}
