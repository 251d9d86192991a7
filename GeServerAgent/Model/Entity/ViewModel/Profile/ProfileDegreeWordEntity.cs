using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>A title word the player holds, and which of the three places of the title it may take.</summary>
    public class ProfileDegreeWordEntity : IProfileDegreeWordForList
    {
        public long ItemId { get; set; }
        public string Word { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsFirst { get; set; }
        public bool IsSecond { get; set; }
        public bool IsThird { get; set; }
    }
}
