/*
 * Holds a serialized Image and Text so callers can set an icon and its label on this object
 * directly; TextValue reads and writes the Text component's string without keeping a copy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 画像とテキストの登録
    /// </summary>
    public class ImageWithText : MonoBehaviour
    {
        /// <summary>
        /// アイコン画像
        /// </summary>
        [SerializeField]
        private Image image;
        public Image Image { get { return image; } }

        /// <summary>
        /// 表示するテキスト
        /// </summary>
        [SerializeField]
        private Text text;
        public string TextValue { get { return text.text; } set { text.text = value; } }
    }
}
