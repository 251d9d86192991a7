/*
 * One numbered pager slot. Setting PartyNo updates its label, and ChangeState shows either the on
 * or the off image and lets only the visible one catch raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class QuestPartyNumber : MonoBehaviour
    {
        [SerializeField] private int partyNo;
        [SerializeField] private Text partyNoText;
        [SerializeField] private Image onButton;
        [SerializeField] private Image offButton;
        /// <summary>
        /// Holds the last value passed to ChangeState.
        /// </summary>
        [SerializeField] private bool state;

        public int PartyNo
        {
            get { return partyNo; }
            set
            {
                partyNo = value;
                partyNoText.text = partyNo.ToString();
            }
        }

        internal void ChangeState(bool isOn)
        {
            state = isOn;
            onButton.raycastTarget = isOn;
            onButton.gameObject.SetActive(isOn);
            offButton.raycastTarget = !isOn;
            offButton.gameObject.SetActive(!isOn);
        }
    }
}
