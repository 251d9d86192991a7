/*
 * Backs one scenario choice button: SetPushButton fills its caption and stores a label and a
 * callback. OnPushButton passes this instance to that callback. Clear empties the caption and the
 * label, drops the callback and deactivates the game object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;

namespace Gemini.Scenario
{
    /// <summary>
    /// シナリオの選択ボタン格納クラス
    /// </summary>
    public class ButtonInfo : MonoBehaviour
    {
        [SerializeField]
        private Button button;
        public Button Button
        {
            get => button;
        }
        [SerializeField]
        private Text text;
        public Text Text
        {
            get => text;
        }

        /// <summary>
        /// Set by SetPushButton and emptied by Clear; the push callback receives this instance and
        /// can read it from there.
        /// </summary>
        public string LabelName
		{
            get;
            set;
		}
        private Action<ButtonInfo> onPush;

        /// <summary>
        /// セッター
        /// </summary>
        /// <param name="title">ボタンのタイトル</param>
        /// <param name="label"></param>
        /// <param name="inPush"></param>
        public void SetPushButton(string title, string label, Action<ButtonInfo> inPush)
        {
            text.text = title;
            LabelName = label;
            onPush = inPush;
        }

        /// <summary>
        /// 設定されたボタンが押されたときに使用
        /// </summary>
        public void OnPushButton()
        {
            onPush?.Invoke(this);
            // Dropping the callback after invoking it makes each SetPushButton good for one press;
            // later presses do nothing until the button is set again.
            onPush = null;
        }

        /// <summary>
        /// デフォルト値Clear
        /// </summary>
        public void Clear()
        {
            text.text = "";
            LabelName = "";
            onPush = null;
            this.gameObject.SetActive(false);
        }
    }

}
