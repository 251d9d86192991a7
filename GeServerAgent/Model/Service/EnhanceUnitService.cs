namespace GeServerAgent.Model.Service
{
    public partial class EnhanceUnitService
    {
        public static EnhanceUnitService Instance { get; } = new EnhanceUnitService();
    }
}
