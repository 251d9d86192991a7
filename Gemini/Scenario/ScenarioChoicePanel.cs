/*
 * Shows one choice label. When the button is clicked, the same label string is passed to the
 * optional callback, which is how the caller learns which choice was picked.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioChoicePanel : MonoBehaviour
    {
        [SerializeField] private Button choiceButton;
        public Button Button => choiceButton;

        [SerializeField] private Text choiceText;

        public void SetButtonInfo(string choiceText, Action<string> callBack = null)
        {
            this.choiceText.text = choiceText;

            // ボタンイベント
            choiceButton.OnClick(_ => { callBack?.Invoke(choiceText); }
            );
        }
    }
}
