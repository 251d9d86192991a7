/*
 * A thin wrapper around a dialog panel. OnClickClose reads and writes the panel's own property, so
 * a value assigned here is the one the panel's close button invokes. SetList forwards the objects
 * straight to the panel's fitter.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Raid;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini.GameEvent
{
    public class EventDetailPanelSetting
    {
        private EventDetailDialogPanel _eventDetailDialogPanel;

        /// <summary>
        /// There is no backing field: get and set act on the wrapped panel, so the constructor must
        /// receive a non-null panel before this property is used.
        /// </summary>
        public System.Action OnClickClose
        {
            get => _eventDetailDialogPanel.OnClickClose;
            set => _eventDetailDialogPanel.OnClickClose = value;
        }
        public System.Action OnClickReward { get; set; }
        public System.Action OnClickHowToPlay { get; set; }

        public EventDetailPanelSetting(EventDetailDialogPanel eventDetailDialogPanel)
        {
            _eventDetailDialogPanel = eventDetailDialogPanel;
        }

        public void SetList(List<RectTransform> objects)
        {
            _eventDetailDialogPanel.SetList(objects);
        }

        public void Initialize()
        {
        }
    }
}
