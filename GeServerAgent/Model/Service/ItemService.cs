namespace GeServerAgent.Model.Service
{
    public partial class ItemService
    {
        public static ItemService Instance { get; } = new ItemService();
    }
}
