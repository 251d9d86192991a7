using System;

namespace GeServerAgent.Model.Service.Internal
{
    /// <summary>
    /// Tells the game when the player's core data (level, money, stamina...) changed.
    /// </summary>
    public static class PlayerDataWatcher
    {
        public static Action OnPlayerCoreDataUpdated { get; set; }

        internal static void NotifyPlayerCoreDataUpdated()
        {
            OnPlayerCoreDataUpdated?.Invoke();
        }
    }
}
