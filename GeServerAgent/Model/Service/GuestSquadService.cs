namespace GeServerAgent.Model.Service
{
    public partial class GuestSquadService
    {
        public static GuestSquadService Instance { get; } = new GuestSquadService();
    }
}
