/*
 * Base for friend list entries; it turns a friend's last login time into a relative label, using
 * local time.
 */
using GeServerAgent.Model.Entity.ViewModel.Friend;
using System;
using System.Text;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// フレンド一覧
    /// </summary>
    public class FriendPrefabBase : MonoBehaviour
    {
        /// <summary>
        /// 最終ログイン時間を表示形式に変換して取得する
        /// </summary>
        /// <param name="friend"></param>
        /// <returns></returns>
        protected string GetLoginDescription(FriendEntity friend)
        {
            // The largest nonzero unit wins: 1 day 5 hours gives "1日前", 3 h 59 min gives "3時間前",
            // and under a minute gives "先ほど". A login time in the future makes every part
            // negative, so it also gives "先ほど".
            TimeSpan ts = DateTime.Now - friend.LoginTime;
            var sb = new StringBuilder();

            //日付
            if (0 < ts.Days)
            {
                sb.Append($"{ts.Days}日前");
            }
            else if (0 < ts.Hours)
            {
                sb.Append($"{ts.Hours}時間前");
            }
            else if (0 < ts.Minutes)
            {
                sb.Append($"{ts.Minutes}分前");
            }
            else
            {
                sb.Append("先ほど");
            }
            return sb.ToString();
        }
    }
}
