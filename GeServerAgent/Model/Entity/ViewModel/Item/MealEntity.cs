namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A dish a squad takes along on a sally or an expedition.</summary>
    public class MealEntity
    {
        public BaseItemEntity Item { get; set; }
    }
}
