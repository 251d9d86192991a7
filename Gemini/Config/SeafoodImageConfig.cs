/*
 * Turns a resource ID into a sprite name by removing any ".png" it contains.
 */
using System;
using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// 海産物の画像情報の取得定義
    /// </summary>
    public static class SeafoodImageConfig
    {
        #region Method
        /// <summary>
        /// スプライト名を取得する
        /// </summary>
        /// <returns>名称</returns>
        /// <param name="resourceId">リソースID</param>
        public static string GetSpriteName(string resourceId)
        {
            // Null and empty input both return an empty string.
            if(string.IsNullOrEmpty(resourceId))
            {
                return string.Empty;
            }
            else
            {
                //リソースID指定時に.pngがついてくるケースへの対応
                if(resourceId.Contains(".png"))
                {
                    // Replace removes every case-sensitive occurrence, so "fish_02.png" becomes
                    // "fish_02" and ".PNG" is left as is.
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
