/*
 * List view data for a unit vote cell with an optional Action; SetIcon ignores the rect and
 * invokes Action only when it is set.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Unit;
    using GeServerAgent.Model.Service;
    using System;
    using UnityEngine;

    public class WrapVoteUnitListViewData : WrapUnitListViewData
    {
        public WrapVoteUnitListViewData(UnitEntity unit, UsingSituationEnum usingSituation) : base(unit, usingSituation)
        {
        }

        public Action Action { get; set; }

        public void SetIcon(RectTransform rect)
        {
            Action?.Invoke();
        }
    }
}
