namespace GeServerAgent.Model.Entity.ViewModel.Title
{
    /// <summary>What the title screen shows and plays; an empty id means the game's own default.</summary>
    public class TitleResourceEntity
    {
        public string BackgroundResourceId { get; set; }
        public string StartButtonResourceId { get; set; }
        public string BgmResourceId { get; set; }
    }
}
