/*
 * Tab icon for the affection event that can show or hide an extra logo object. ShowLogo calls
 * SetActive only when the requested state differs from the current one.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 親愛度イベントのタブコンポーネント
    /// </summary>
    public class DearEventTabPanel : TabMenuTabIcon
    {
        [SerializeField] private GameObject logoObj;

        /// <summary>
        /// 上位3位の警戒度ロゴの表示
        /// </summary>
        /// <param name="show">表示するか</param>
        public void ShowLogo(bool show)
        {
            if (logoObj.activeSelf != show)
            {
                logoObj.SetActive(show);
            }
        }
    }
}
