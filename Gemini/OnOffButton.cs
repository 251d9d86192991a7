/*
 * Tracks a checked state in IsOn and mirrors it by showing or hiding onImage; TurnOn and TurnOff
 * always set both together. IsOn starts false, and the image's visibility is not adjusted until
 * one of them is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// チェック機能付きのボタン
    /// </summary>
    public class OnOffButton : MonoBehaviour
    {
        [SerializeField]
        public Button button = default;

        [SerializeField]
        public Image onImage = default;

        /// <summary>
        /// ボタンのUIコンポーネント
        /// </summary>
        public Button Button{ get{ return this.button; } }

        /// <summary>
        /// チェックボタンのチェック状態を取得する
        /// </summary>
        public bool IsOn { get; private set; }

		/// <summary>
        /// チェックボタンのチェック状態をONにする
        /// </summary>
        public void TurnOn()
        {
            this.onImage.gameObject.SetActive(true);
            this.IsOn = true;
        }

        /// <summary>
        /// チェックボタンのチェック状態をOFFにする
        /// </summary>
        public void TurnOff()
        {
            this.onImage.gameObject.SetActive(false);
            this.IsOn = false;
        }
    }
}
