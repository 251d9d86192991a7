namespace Gemini.Scenario
{
    /// <summary>
    /// 立ち絵を置くスロットの番号。CharacterSlotManager のスロットは 0 から数える。
    /// </summary>
    public static class STAND_GO
    {
        public const int NO_1 = 0;
    }
}
