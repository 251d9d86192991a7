/*
 * Guardian vote cell with a point text and its own icon root. Refresh keeps the given data, builds
 * the guardian icon under iconRoot on first use or refreshes it when the guardian changed, then
 * makes its button interactable and hides the plus value text on every call.
 */
namespace Gemini
{
    using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Model.Entity.ViewModel.Guardian;
    using GeServerAgent.Model.Entity.ViewModel.Unit;
    using GeServerAgent.Model.Service;
    using static GeServerAgent.ServerProvider;
    using GeServerAgent.Utility;
    using UniRx;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class VoteWrapGuardianIcon : WrapGuardianIcon
    {
        [SerializeField]
        private Transform iconRoot;

        [SerializeField]
        private Text point;

        public void SetPoint(long quantity)
        {
            point.text = quantity.ToString();
        }

        public override void Refresh(WrapGuardianListViewData data)
        {
            // Stored first, as the branches below read the guardian through Data.
            _data = data;

            // The guardian icon and its click handler are made only once; a recycled cell refreshes
            // the icon with the guardian of its current _data.
            if (_guardianIcon == null)
            {
                _guardianIcon = GuardianIcon.GetInstance(Data.Guardian, iconRoot, GuardianIcon.UsingSituation.EnhanceList);
                _guardianIcon.IconButton.OnClick(OnClick);
            }
            else if (_guardianIcon.Guardian != Data.Guardian)
            {
                _guardianIcon.Refresh(Data.Guardian);
            }

            // Applied on every Refresh whichever branch ran, so a reused icon ends in the same
            // state as a new one.
            _guardianIcon.IconButton.interactable = true;
            _guardianIcon.PlusValueText.enabled = false;
        }
    }
}
