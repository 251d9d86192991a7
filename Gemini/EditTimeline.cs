using UnityEngine.Timeline;
using System.Linq;
namespace Gemini
{
    /// <summary>
    /// UnityのTimelineを編集します
    /// </summary>
    public class EditTimeline
    {
        /// <summary>
        /// Trackから指定したClipを取得する
        /// </summary>
        /// <param name="trackAsset">取得先のトラック</param>
        /// <param name="clipDisplayName">取得するClipの表示名</param>
        /// <returns>該当のClip 見つからない場合はNull</returns>
        public TimelineClip GetClip(TrackAsset trackAsset, string clipDisplayName)
        {
            // A null name is treated as empty; with duplicate names the first clip wins, and null
            // means no match.
            return trackAsset.GetClips().FirstOrDefault(c => c.displayName == (clipDisplayName ?? ""));
        }
    }
}
