/*
 * List view data for an accessory vote cell carrying an optional callback; SetIcon ignores its
 * rect and only invokes Action, doing nothing when Action is null.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.ViewModel.Accessory;
    using GeServerAgent.Model.Service;
    using System;
    using UnityEngine;

    public class VoteWrapAccessoryListViewData : WrapAccessoryListViewData
    {
        public VoteWrapAccessoryListViewData(AccessoryEntity accessory, UsingSituationEnum usingSituation) : base(accessory, usingSituation)
        {
        }

        public Action Action { get; set; }

        public void SetIcon(RectTransform rect)
        {
            Action?.Invoke();
        }
    }
}
