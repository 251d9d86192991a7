using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SampleMissionPanel : MonoBehaviour
    {
        [SerializeField]
        Text missionName;
        [SerializeField]
        Button startButton;

        public Button StartButton => startButton;

        /// <summary>
        /// Only sets the label; the start button's click handling is left to whoever holds
        /// StartButton.
        /// </summary>
        public void SetMissionName(string name)
        {
            missionName.text = name;
        }
    }
}
