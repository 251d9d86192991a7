namespace GeServerAgent.Model.Service
{
    public partial class PartyService
    {
        public static PartyService Instance { get; } = new PartyService();
    }
}
