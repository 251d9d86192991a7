namespace GeServerAgent.Model.Entity.ViewModel.Party
{
    /// <summary>The party the player has chosen, whose squads the party screen edits.</summary>
    public class PartyEntity
    {
        public int PartyNumber { get; set; }
        public string Name { get; set; }
    }
}
