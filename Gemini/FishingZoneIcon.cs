/*
 * Shows one fishing zone with a main button and a pair of info toggle buttons. Refresh stores the
 * zone, sets its name and binds all three buttons, each passing the stored zone to its own
 * callback. The owner sets the toggle state through ChangeInfoButton, which keeps exactly one of
 * the off and on buttons visible.
 */
using System;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingZoneIcon : IconBase
    {
        [SerializeField]
        private Text zoneName;

        [SerializeField]
        private Button infoOffButton;
        public Button InfoOffButton { get => infoOffButton; }

        [SerializeField]
        private Button infoOnButton;
        public Button InfoOnButton { get => infoOnButton; }

        public FishingZoneEntity fishingZoneEntity { get; private set; }

        public Action<FishingZoneEntity> OnClick { get; set; }

        public Action<FishingZoneEntity> InfoOffClick { get; set; }

        public Action<FishingZoneEntity> InfoOnClick { get; set; }

        public void Refresh(FishingZoneEntity fishingZone)
        {
            Initialize(fishingZone);
        }

        private void Initialize(FishingZoneEntity fishingZone)
        {
            fishingZoneEntity = fishingZone;

            zoneName.text = fishingZone.Name;

            Bind();
        }

        /// <summary>
        /// isPushed true shows the on button and hides the off one; false does the reverse.
        /// </summary>
        public void ChangeInfoButton(bool isPushed)
        {
            infoOffButton.gameObject.SetActive(!isPushed);
            infoOnButton.gameObject.SetActive(isPushed);
        }

        private void Bind()
        {
            // Each handler reads fishingZoneEntity at click time, so callbacks set by the owner
            // see the zone from the latest Refresh.
            IconButton.OnClick(button =>
            {
                OnClick?.Invoke(fishingZoneEntity);
            }, 0.5f, null);

            infoOffButton.OnClick(button =>
            {
                InfoOffClick?.Invoke(fishingZoneEntity);
            }, 0.5f, null);

            infoOnButton.OnClick(button =>
            {
                InfoOnClick?.Invoke(fishingZoneEntity);
            }, 0.5f, null);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
