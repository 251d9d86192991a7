namespace GeServerAgent.Model.Service
{
    public partial class UnitService
    {
        public static UnitService Instance { get; } = new UnitService();
    }
}
