/*
 * Holds a read-only profile of the player on the platform. The constructor sets every property
 * once and none has a setter, so a changed profile needs a new instance.
 */
namespace GeServerAgent.Model.Entity.ViewModel.Player
{
    /// <summary>The player's profile on the platform the game runs on.</summary>
    public class PlayerProfile
    {
        /// <summary>
        /// Birthday and Age are nullable, so a profile may lack them; every value is stored as
        /// passed, null included.
        /// </summary>
        public PlayerProfile(string id, string nickname, string aboutMe, System.DateTime? birthday, string address,
            string gender, int? age, string bloodType, string userType)
        {
            Id = id;
            Nickname = nickname;
            AboutMe = aboutMe;
            Birthday = birthday;
            Address = address;
            Gender = gender;
            Age = age;
            BloodType = bloodType;
            UserType = userType;
        }

        public string Id { get; }
        public string Nickname { get; }
        public string AboutMe { get; }
        public System.DateTime? Birthday { get; }
        public string Address { get; }
        public string Gender { get; }
        public int? Age { get; }
        public string BloodType { get; }
        public string UserType { get; }
    }
}
