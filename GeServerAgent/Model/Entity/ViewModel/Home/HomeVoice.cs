using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Home
{
    /// <summary>A line a home character says, with the face it makes.</summary>
    public class HomeVoice
    {
        public long UnitId { get; set; }
        public HomeVoiceType HomeVoiceType { get; set; }
        public string ResourceId { get; set; }
        public EmoteFaceType EmoteFace { get; set; }
    }
}
