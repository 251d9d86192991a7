using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>The plates and title words the player holds, as the title settings list them.</summary>
    public class ProfileDegreeEntity
    {
        public List<IDegreePlateForList> degreePlateViewEntity { get; set; } = new List<IDegreePlateForList>();
        public List<ProfileDegreeWordEntity> degreeWordViewEntity { get; set; } = new List<ProfileDegreeWordEntity>();
    }
}
