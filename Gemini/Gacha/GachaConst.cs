namespace Gemini.Gacha
{
    /// <summary>Fixed values of the gacha screens.</summary>
    public static class GachaConst
    {
        /// <summary>A payment for this many draws is a single draw; more is a multi-draw.</summary>
        public const int SingleDrawCount = 1;
    }
}
