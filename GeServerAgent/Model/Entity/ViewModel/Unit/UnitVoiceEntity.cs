using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>A voice line of a unit, heard once the unit's friendship reaches FriendshipPoint.</summary>
    public class UnitVoiceEntity
    {
        public long Id { get; set; }
        public long UnitId { get; set; }
        public VoiceType VoiceType { get; set; }
        public int FriendshipPoint { get; set; }
    }
}
