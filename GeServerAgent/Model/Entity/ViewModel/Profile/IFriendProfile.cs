using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>Another player's profile with the squad they lend as a guest.</summary>
    public interface IFriendProfile
    {
        string PlayerName { get; }
        int PlayerLevel { get; }
        long FavoriteUnitId { get; }
        int FavoriteUnitFrindship { get; }
        IPlayerProfile PlayerProfile { get; }
        /// <summary>The squad the player lends as a guest.</summary>
        GuestSquadEntity Squad { get; }
    }
}
