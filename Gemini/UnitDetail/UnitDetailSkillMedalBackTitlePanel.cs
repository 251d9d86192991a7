/*
 * Writes a given title string into its serialized Text component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.UnitDetail
{
    public class UnitDetailSkillMedalBackTitlePanel : MonoBehaviour
    {
        [SerializeField]
        Text titleText;
        public void SetTitleText(string title)
        {
            this.titleText.text = title;
        }
    }
}
