/*
 * A result view that shows a medal's name, its level prefixed with "Lv." and the previous level as
 * a bare number; for example, Init("x", 9, 10) shows "Lv.9" and "10".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PartyEnhanceSkillMedalResultContent : MonoBehaviour
    {
        [SerializeField]
        private Text medalNameText;

        [SerializeField]
        private Text lvText;

        [SerializeField]
        private Text prevLvText;

        public void Init(string medalName, int level, int prevLv)
        {
            medalNameText.text = medalName;
            lvText.text = $"Lv.{level}";
            prevLvText.text = prevLv.ToString();
        }
    }
}
