/*
 * Icon that shows exactly one of two message objects, chosen by MessageType.
 */
using UnityEngine;

namespace Gemini
{
    public class SquadMessageIcon : QuestIconBase
    {
        public enum MessageType
        {
            summonRaid,
            vsNumbers
        }

        [SerializeField]
        private Transform summonRaidMessage;
        [SerializeField]
        private Transform vsNumbersMessage;

        public override string GetIconKey()
        {
            // Interpolates 0 twice, so every instance returns the constant key "0_0".
            return $"{0}_{0}";
        }

        public void SwitchMessage(MessageType messageType)
        {
            summonRaidMessage.gameObject.SetActive(messageType == MessageType.summonRaid);
            vsNumbersMessage.gameObject.SetActive(messageType == MessageType.vsNumbers); 
        }
    }
}
