namespace GeServerAgent.Model.Entity.ViewModel.Present
{
    /// <summary>The server's answer to receiving presents.</summary>
    public class PresentOpenResultEntity
    {
        /// <summary>The player now holds a ticket of a gacha that is open.</summary>
        public bool HasAvailableGachaTicket { get; set; }
        /// <summary>What the server has to say about the presents (some were sold or not received); empty when nothing.</summary>
        public string ReceivedMessage { get; set; }
    }
}
