/*
 * List view data for a guardian vote cell carrying an optional callback; SetIcon ignores its rect
 * and only invokes Action, doing nothing when Action is null.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Guardian;
    using GeServerAgent.Model.Service;
    using System;
    using UnityEngine;

    public class VoteWrapGuardianListViewData : WrapGuardianListViewData
    {
        public VoteWrapGuardianListViewData(GuardianEntity guardian, UsingSituationEnum usingSituation) : base(guardian, usingSituation)
        {
        }

        public Action Action { get; set; }

        public void SetIcon(RectTransform rect)
        {
            Action?.Invoke();
        }
    }
}
