using System;
using UnityEngine;

namespace Gemini.Scenario.Editor
{
    /// <summary>
    /// シナリオを中止して良いか確認するダイアログ
    /// </summary>
    public class StopDialog : MonoBehaviour
    {
        /// <summary>
        /// 再生を停止した時に実行する処理
        /// </summary>
        public Action OnClickStop { get; set; }

        /// <summary>
        /// 再生を停止する
        /// </summary>
        public void OnStop()
        {
            // Does nothing when no stop handler is set.
            this.OnClickStop?.Invoke();
        }

    }
}
