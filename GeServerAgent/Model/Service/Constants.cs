namespace GeServerAgent.Model.Service
{
    /// <summary>The library's fixed names that the game hands back to it.</summary>
    public static class Constants
    {
        /// <summary>How a story stage is started: with the player's own squads only, or with another player's squad as guest.</summary>
        public enum AreaStartType
        {
            NewGame,
            AnotherUser,
        }
    }
}
