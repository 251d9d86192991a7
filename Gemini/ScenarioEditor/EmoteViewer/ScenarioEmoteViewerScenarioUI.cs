/*
 * Toggles the scenario UI root on each value-changed event; isHide starts true, so the first event
 * shows it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.ScenarioEditor.EmoteViewer
{
    public class ScenarioEmoteViewerScenarioUI : MonoBehaviour
    {
        [SerializeField] private GameObject ScenarioUIRoot;

        private bool isHide = true;

        public void OnValueChanged()
        {
            isHide = !isHide;
            Show(isHide);
        }

        private void Show(bool isHide)
        {
            ScenarioUIRoot.SetActive(!isHide);
        }
    }
}
