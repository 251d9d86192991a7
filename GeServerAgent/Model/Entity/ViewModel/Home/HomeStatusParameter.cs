namespace GeServerAgent.Model.Entity.ViewModel.Home
{
    /// <summary>
    /// The player's figures the home header shows: level and experience, money, stamina and raid
    /// points with the seconds until each recovers by one.
    /// </summary>
    public class HomeStatusParameter
    {
        public int Level { get; set; }
        /// <summary>Experience gained within the level so far, and the experience the next level begins at.</summary>
        public long NextLevelExp { get; set; }
        public long NextLevelExpTarget { get; set; }
        public long Gold { get; set; }
        public int Gems { get; set; }
        public int Stamina { get; set; }
        public int StaminaMax { get; set; }
        /// <summary>How high items may raise the stamina, over its maximum.</summary>
        public int StaminaRecoveryLimit { get; set; }
        public int StaminaRecoveryTime { get; set; }
        public int RaidPoint { get; set; }
        public int RaidPointMax { get; set; }
        public int RaidPointRecoveryTime { get; set; }
    }
}
