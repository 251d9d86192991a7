using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile
{
    /// <summary>A plate the player's title is shown on, as the title settings list it.</summary>
    public interface IDegreePlateForList
    {
        long ItemId { get; }
        string ResourcePath { get; }
        /// <summary>When the player gained the plate.</summary>
        DateTime CreatedAt { get; }
    }
}
