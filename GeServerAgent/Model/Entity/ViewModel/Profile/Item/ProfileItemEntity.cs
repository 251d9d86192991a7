using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile.Item
{
    /// <summary>
    /// A profile item the player holds (title word, plate, stamp or theme), filled from the
    /// player's profile items and the profile item master.
    /// </summary>
    public class ProfileItemEntity : IProfileStampForList, IProfileThemeForList, IDegreePlateForList, IProfileDegreeWordForList
    {
        public long ItemId { get; set; }
        public string Name { get; set; }
        public string Word { get; set; }
        public string ResourcePath { get; set; }
        public string SampleResourcePath { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
