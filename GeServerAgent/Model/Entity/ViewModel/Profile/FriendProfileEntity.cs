/*
 * Holds another player's profile and guest squad, and hands the profile to code that works through
 * IFriendProfile by way of an explicit member.
 */
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>Another player's profile as the server answers it.</summary>
    public class FriendProfileEntity : IFriendProfile
    {
        public long FriendId { get; set; }
        public string PlayerName { get; set; }
        public int PlayerLevel { get; set; }
        public long FavoriteUnitId { get; set; }
        public int FavoriteUnitFrindship { get; set; }
        public PlayerProfileEntity PlayerProfile { get; set; }
        public GuestSquadEntity Squad { get; set; }

        /// <summary>
        /// Returns the same PlayerProfileEntity typed as IPlayerProfile, so callers that go through
        /// the interface and callers that use the class directly read one object.
        /// </summary>
        IPlayerProfile IFriendProfile.PlayerProfile => PlayerProfile;
    }
}
