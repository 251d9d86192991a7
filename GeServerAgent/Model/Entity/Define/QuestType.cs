/*
 * Quest kinds valued 0 to 19 with no gaps, and several names for most of the early kinds.
 */
namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Kind of quest; the other names of a kind share its value.
    /// </summary>
    public enum QuestType
    {
        /// <summary>
        /// None (0) is also the value of a default QuestType, so an unset field reads as None.
        /// </summary>
        None = 0,
        Area = 1,
        Regular = 1,
        Main = 1,
        NormalQuest = 1,
        MainQuest = 1,
        MainStory = 1,
        Event = 2,
        EventQuest = 2,
        Dungeon = 3,
        ChapterDungeon = 3,
        DungeonQuest = 3,
        DUNGEON = 3,
        DayOfWeek = 4,
        WeekDay = 4,
        DayOfWeekDungeon = 4,
        DayOfWeekQuest = 4,
        /// <summary>
        /// Raid and EventRaid share the value 5, so this value alone cannot tell an event raid from
        /// any other raid.
        /// </summary>
        Raid = 5,
        RaidQuest = 5,
        RAID = 5,
        RAID_BOSS = 5,
        EventRaid = 5,
        ReprintRegular = 6,
        EventReprintRegular = 6,
        ReprintEvent = 6,
        ReprintRegularQuest = 6,
        /// <summary>
        /// From Sub (7) on, each kind has a single name.
        /// </summary>
        Sub = 7,
        Train = 8,
        Arena = 9,
        VersusNumbers = 10,
        TrialQuest = 11,
        EndlessFrontier = 12,
        Extra = 13,
        Stage = 14,
        Basic = 15,
        Adventure = 16,
        Story = 17,
        Revive = 18,
        Underworld = 19,
    }
}
