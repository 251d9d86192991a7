using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>A word of the player's title (degree), as the title settings list it.</summary>
    public interface IProfileDegreeWordForList
    {
        long ItemId { get; }
        string Word { get; }
        /// <summary>When the player gained the word.</summary>
        DateTime CreatedAt { get; }
    }
}
