/*
 * Shows one scenario as a selectable icon with a name label. Two Refresh overloads set it up. One
 * stores a scenario entity, shows its name and passes that entity to OnClick when pressed. The
 * other passes a resource id to a given callback when pressed.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using Gemini.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class AlbumDetailIcon : IconBase
    {
        [SerializeField] private Text Name;

        public EventScenarioEntity EventScenarioEntity { get; private set; }

        public Action<EventScenarioEntity> OnClick { get; set; }

        public void Refresh(EventScenarioEntity scenario)
        {
            Initialize(scenario);
        }

        private void Initialize(EventScenarioEntity scenario)
        {
            EventScenarioEntity = scenario;
            Name.text = scenario.Name;
            Bind();
        }

        private void Bind()
        {
            IconButton.OnClick(button =>
            {
                // OnClick is read at click time, not at bind time, so the panel can assign it
                // after Refresh.
                OnClick?.Invoke(EventScenarioEntity);
            });
        }

        public void Refresh(string scenarioResourceId, Action<string> clickCallBack)
        {
            Bind(scenarioResourceId, clickCallBack);
        }

        private void Bind(string scenarioResourceId, Action<string> clickCallBack)
        {
            IconButton.OnClick(button =>
            {
                clickCallBack?.Invoke(scenarioResourceId);
            });
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void SetNameText(string text)
        {
            // Overwrites the name Refresh put in the label, so call it after Refresh; the given
            // text is wrapped in a fixed prefix and suffix.
            Name.text = "第" + text + "話";
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
