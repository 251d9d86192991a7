namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A bait the player fishes with.</summary>
    public class FishingBaitEntity : BaseItemEntity
    {
    }
}
