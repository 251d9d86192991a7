namespace GeServerAgent.Model.Service
{
    public partial class MoneyService
    {
        public static MoneyService Instance { get; } = new MoneyService();
    }
}
