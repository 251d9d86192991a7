using System;

namespace GeServerAgent.Model.Entity.ViewModel.Profile.Item
{
    /// <summary>A background theme for the player's profile, as the theme settings list it.</summary>
    public interface IProfileThemeForList
    {
        long ItemId { get; }
        string Name { get; }
        string ResourcePath { get; }
        /// <summary>The small picture shown in the list.</summary>
        string SampleResourcePath { get; }
        /// <summary>When the player gained the theme.</summary>
        DateTime CreatedAt { get; }
    }
}
