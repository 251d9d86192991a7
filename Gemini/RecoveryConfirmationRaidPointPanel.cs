/*
 * Shows a single confirmation line that asks whether to use the named item, with the name placed
 * before the fixed question.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RecoveryConfirmationRaidPointPanel : MonoBehaviour
    {
        [SerializeField] private Text informationText = default;

        public void Initialize(string itemName)
        {
            informationText.text = itemName + "を使用しますか？";
        }
    }
}
