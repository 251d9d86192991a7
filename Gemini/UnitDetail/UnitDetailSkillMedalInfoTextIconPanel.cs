/*
 * List entry that only displays a description string; its select and unselect hooks are empty, so
 * selecting it changes nothing here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.UnitDetail
{
    public class UnitDetailSkillMedalInfoTextIconPanel : IconBase
    {
        [SerializeField]
        Text descriptionText;

        public void SetDescriptionText(string description)
        {
            descriptionText.text = description;
        }
        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
