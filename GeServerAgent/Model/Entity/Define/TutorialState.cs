namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Tutorial step; the master data's step numbers are cast to it directly.
    /// </summary>
    public enum TutorialState
    {
        S_1_EpisodeKurena_1 = 1,
        S_2_EpisodeKurena_2 = 2,
        S_3_EpisodeOrlaya_1 = 3,
        S_4_BattleOrlaya_2 = 4,
        S_5_EpisodeOrlaya_2 = 5,
        S_6_Gacha_1 = 6,
        S_7_EpisodeLiesel_1 = 7,
        S_8_EpisodeLiesel_2 = 8,
        S_9_EpisodeLiesel_3 = 9,
        EndTutorial_1 = 10,
        EpisodeKurena_Extra_1 = 11,
        EpisodeKurena_Extra_2 = 12,
    }
}
