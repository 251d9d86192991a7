namespace GeServerAgent.Model.Service
{
    public partial class GuardianService
    {
        public static GuardianService Instance { get; } = new GuardianService();
    }
}
