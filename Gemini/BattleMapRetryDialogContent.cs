/*
 * Fills the retry confirmation with the stamina cost, the resulting stamina and the meal toggle.
 * The resulting value is current minus required, so 50 and 10 give "ST 50 → 40" with 40 in red.
 * Each toggle change plays the button sound and then forwards the new value to the callback, which
 * may be null.
 */
namespace Gemini
{
    using System;
    using Gemini.Resource.Sound;
    using UnityEngine;
    using UnityEngine.UI;

    public class BattleMapRetryDialogContent : MonoBehaviour
    {
        [SerializeField] private Text messageText = default;
        [SerializeField] private Text staminaText = default;
        [SerializeField] private Toggle mealToggle = default;

        public void Initialize(int currentStamina, int requiredStamina, bool mealToggleEnabled, bool mealToggleValue, Action<bool> mealToggleCallback)
        {
            this.messageText.text = $"STを{requiredStamina}消費して同じ部隊で\nもう一度クエストをプレイしますか？";
            this.staminaText.text = $"ST {currentStamina} → <color=red>{currentStamina - requiredStamina}</color>";
            this.mealToggle.gameObject.SetActive(mealToggleEnabled);
            this.mealToggle.isOn = mealToggleValue;
            this.mealToggle.onValueChanged.AddListener((b) =>
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
                mealToggleCallback?.Invoke(b);
            });
        }
    }
}
