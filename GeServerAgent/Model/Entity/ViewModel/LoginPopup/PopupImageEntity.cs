namespace GeServerAgent.Model.Entity.ViewModel.LoginPopup
{
    /// <summary>An image shown in a popup when the player logs in.</summary>
    public class PopupImageEntity
    {
        public long PopupImageId { get; set; }
        public string ImageResourceId { get; set; }
    }
}
