namespace Gemini.Scenario
{
    /// <summary>
    /// Sort orders of what a scenario shows, for CharacterSortOrder.Sort.
    /// </summary>
    public static class SortType
    {
        public const int Character = 1;
    }
}
