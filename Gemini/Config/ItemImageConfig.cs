/*
 * Turns a resource ID into a sprite name by removing any ".png" it contains.
 */
using System;
using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// アイテムの画像情報の取得定義
    /// </summary>
    public static class ItemImageConfig
    {
        #region Method
        /// <summary>
        /// スプライト名を取得する
        /// </summary>
        /// <returns>名称</returns>
        /// <param name="resourceId">リソースID</param>
        public static string GetSpriteName(string resourceId)
        {
            // Null and empty input both return an empty string instead of throwing.
            if(string.IsNullOrEmpty(resourceId))
            {
                return string.Empty;
            }
            else
            {
                //リソースID指定時に.pngがついてくるケースへの対応
                if(resourceId.Contains(".png"))
                {
                    // Replace removes every occurrence and is case-sensitive: "icon_01.png"
                    // becomes "icon_01", while ".PNG" is left as is.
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
