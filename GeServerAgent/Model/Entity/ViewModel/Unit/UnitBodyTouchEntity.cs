namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>A part of a unit's body on the home screen and the voice and face a touch plays.</summary>
    public class UnitBodyTouchEntity
    {
        public long UnitId { get; set; }
        public string VoiceResourceId { get; set; }
        public int EmoteFace { get; set; }
        /// <summary>The touch area on the home screen: position and size.</summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int W { get; set; }
        public int H { get; set; }
    }
}
