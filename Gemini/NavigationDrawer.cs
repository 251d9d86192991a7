/*
 * Keeps one static touch switch for the drawer, which other code turns off and on through
 * SetTouchEnabled.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// デバッグ用のナビゲーションドロワー。SceneRoot が起動時に生成する。
    /// ゲーム内 WebView の表示中などはタッチを受け付けない。
    /// </summary>
    public class NavigationDrawer : MonoBehaviour
    {
        /// <summary>
        /// Static, so every drawer instance shares this flag; it starts enabled.
        /// </summary>
        private static bool touchEnabled = true;

        public static void SetTouchEnabled(bool enabled)
        {
            touchEnabled = enabled;
        }
    }
}
