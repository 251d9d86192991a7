/*
 * Icon in the copy confirmation list that only shows a party's number and name. Selecting or
 * unselecting it changes nothing, since both hooks are empty.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini.Party
{
    public class PartyCopyPartyIcon : IconBase
    {
        [SerializeField]
        private Text partyNumber;

        [SerializeField]
        private Text partyName;

        public void Initialize(int number, string name)
        {
            partyNumber.text = number.ToString();
            partyName.text = name;
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
