using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile.Item
{
    /// <summary>A stamp for the player's profile, as the stamp settings list it.</summary>
    public interface IProfileStampForList
    {
        long ItemId { get; }
        string ResourcePath { get; }
        /// <summary>When the player gained the stamp.</summary>
        DateTime CreatedAt { get; }
    }
}
