/*
 * Maps a tournament type to the unit shown beside reward sizes, e.g. CentiMeter gives "(cm)" and
 * Count gives "(匹)".
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    /// <summary>
    /// 大会種別の拡張
    /// </summary>
    public static class TournamentTypeEx
    {
        /// <summary>
        /// 報酬獲得サイズ単位を返す
        /// </summary>
        /// <param name="type">大会種別</param>
        /// <returns>報酬獲得のときのサイズの単位</returns>
        public static string GetUnit(this TournamentType type)
        {
            switch (type)
            {
                case TournamentType.CentiMeter:
                    return "(cm)";
                case TournamentType.Point:
                    return "(pt)";
                case TournamentType.Count:
                    return "(匹)";
                default:
                    // Any other type yields an empty string, so callers can append the result
                    // without checking for a unit.
                    return string.Empty;
            }
        }

    }
}
