/*
 * Extension that maps a MissionTabType to its Japanese tab label, one fixed string per named
 * member, callable as tabType.GetTabName().
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public static class MissionTabTypeEx
    {
        public static string GetTabName(this MissionTabType missionTabType)
        {
            switch (missionTabType)
            {
                case MissionTabType.Main:
                {
                    return "メイン";
                }
                case MissionTabType.Daily:
                {
                    return "デイリー";
                }
                case MissionTabType.Weekly:
                {
                    return "ウィークリー";
                }
                case MissionTabType.Event:
                {
                    return "イベント";
                }
                case MissionTabType.Campaign:
                {
                    return "キャンペーン";
                }
                case MissionTabType.Other:
                {
                    return "その他";
                }
                // Any value outside the six named members, such as an integer cast to the enum,
                // gets a fallback label instead of an exception.
                default:
                {
                    return "未定義";
                }
            }
        }
    }
}
