using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The kinds of quest the quest context tells apart at a battle's end; each converts to the
    /// QuestType of that kind.
    /// </summary>
    public enum ContextQuestType
    {
        Event = QuestType.Event,
        Dungeon = QuestType.Dungeon,
        Raid = QuestType.Raid,
        /// <summary>A reprinted event's story stages.</summary>
        EventStory = QuestType.ReprintRegular,
        /// <summary>The hard stages played like event stages.</summary>
        HardQuest = QuestType.Extra,
        Collab = QuestType.Adventure,
    }
}
