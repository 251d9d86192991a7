/*
 * Turns a resource ID into a sprite name by removing ".png".
 */
using System;
using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// 育成素材系アイテムの画像情報の取得定義
    /// </summary>
    public static class StatusRaisingItemImageConfig
    {
        #region Method
        /// <summary>
        /// Null or empty input gives an empty string. Otherwise every case-sensitive ".png" is
        /// removed, so "mat_03.png" becomes "mat_03".
        /// </summary>
        public static string GetSpriteName(string resourceId)
        {
            if (string.IsNullOrEmpty(resourceId))
            {
                return string.Empty;
            }
            else
            {
                //リソースID指定時に.pngがついてくるケースへの対応
                if (resourceId.Contains(".png"))
                {
                    return resourceId.Replace(".png", string.Empty);
                }
                else
                {
                    return resourceId;
                }
            }
        }
        #endregion
    }
}
