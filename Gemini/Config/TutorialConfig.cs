/*
 * Stores fixed unit IDs and variation numbers used by the tutorial.
 */
namespace Gemini.Config
{
    /// <summary>
    /// These values are static readonly, not const, so they are read at run time rather than copied
    /// into callers when they compile.
    /// </summary>
    public static class TutorialConfig
    {
        /// <summary>シェフのUnitId</summary>
        public static readonly long ChefUnitId = 4004041000;
        /// <summary>シェフのvariationNo</summary>
        public static readonly int ChefVariationNo = 0;
        /// <summary>釣り人のUnitId</summary>
        public static readonly long AnglerUnitId = 3004040300;
        /// <summary>釣り人のvariationNo</summary>
        public static readonly int AnglerVariationNo = 0;

        /// <summary>
        /// チュートリアル章内で使用するUnitId
        /// なりたい依頼ミッションの受注したときにでる「ユニットが増えました」で使用するUnitIdを参照
        /// </summary>
        public static readonly long EpisodeUnitId = 4001010100;
    }
}
