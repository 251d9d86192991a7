/*
 * Shows the unlock conditions of a place. The parameter carries the place name and its missions.
 * On each show, the panel is deployed once from the prefab and then filled with them. Errors from
 * deploying or filling go to the shared exception handler, because an async void method cannot
 * pass them to a caller.
 */
using GeServerAgent.Model.Entity.ViewModel.Mission;

using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class ExpeditionReleaseConditionDialog : DialogComponentBase<ExpeditionReleaseConditionDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public string PlaceName { get; }
            public IEnumerable<MissionEntity> Missions { get; }
            public ShowParameter(string placeName, IEnumerable<MissionEntity> missions)
            {
                this.PlaceName = placeName;
                this.Missions = missions;
            }
        }

        [SerializeField]
        private ExpeditionReleaseConditionPanel expeditionReleaseConditionPanelPrefab = null;
        private ExpeditionReleaseConditionPanel _expeditionReleaseConditionPanel = null;

        /// <summary>
        /// Because this is async void, it returns at the first await, so the panel is filled only
        /// after the deploy completes.
        /// </summary>
        protected override async void OnDialogShow(ShowParameter param)
        {
            try
            {
                // パネルの取得
                if (_expeditionReleaseConditionPanel == null)
                {
                    // The panel is deployed here, since OnDialogDeploy does nothing. Later shows
                    // reuse the panel and only refill it.
                    _expeditionReleaseConditionPanel = await expeditionReleaseConditionPanelPrefab.Deploy<ExpeditionReleaseConditionPanel>(expeditionReleaseConditionPanelPrefab, this);
                }
                _expeditionReleaseConditionPanel.Initialized(param.PlaceName, param.Missions);
            }
            catch (System.Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }
        protected override void OnDialogHide()
        {

        }
        protected override Task OnDialogDeploy() => Task.CompletedTask;
        protected override void OnDialogUndeploy()
        {

        }
    }

}
