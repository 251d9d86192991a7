/*
 * Vertical list of description panels. AddTextPanel instantiates the text prefab, sets its text
 * and adds it under the key "0", "1", "2" and so on, in the order panels are added. When the list
 * is empty it shows its fixed empty-list message.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;

namespace Gemini.UnitDetail
{
    public class UnitDetailSkillMedalInfoList : ListBase
    {
        [SerializeField]
        UnitDetailSkillMedalInfoTextIconPanel textIconPanelPrefab;

        int counter = 0;

        public override string DefaultEmptyText { get { return "表示可能なスキルメダルがありません"; } }

        protected override BodyType UseBodyType { get { return BodyType.VericalLayoutGroup; } }

        public void AddTextPanel(string description)
        {
            var panel = UnityEngine.Object.Instantiate(textIconPanelPrefab);
            panel.SetDescriptionText(description);
            _listBody.Add(string.Format("{0}",counter), panel);
            counter++;
        }
    }
}
