namespace Gemini.Scenario
{
    public partial class CharacterSortOrder
    {
        /// <summary>
        /// The order the emote stands are sorted at: that of the characters.
        /// </summary>
        public const int listScEmStand = SortType.Character;
    }
}
