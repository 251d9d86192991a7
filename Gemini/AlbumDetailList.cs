/*
 * Builds scenario list entries by instantiating the icon prefab, setting it up and registering it
 * in the list body under a string key. The list later selects icons by that key.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Service;
using Gemini.Resource;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class AlbumDetailList : ListBase
    {
        [SerializeField] private AlbumDetailIcon albumDetailIcon;

        public override string DefaultEmptyText => "シナリオがありません";

        public AlbumDetailIcon AddIcon(EventScenarioEntity scenario)
        {
            var instance = Instantiate(albumDetailIcon);
            instance.Refresh(scenario);
            // The key is the scenario id as text; AlbumDetailPanel selects icons by this same key.
            _listBody.Add(scenario.Id.ToString(), instance);
            return instance;
        }

        public AlbumDetailIcon AddIcon(UiSceneType uiSceneType, int index, string scenarioResourceId, System.Action<string> callBack)
        {
            // The key is the scene type and the 1-based index, joined by an underscore; the
            // panel's click handler rebuilds it to select the icon.
            var id = $"{uiSceneType}_{index}";
            var instance = Instantiate(albumDetailIcon);
            instance.Refresh(scenarioResourceId, callBack);
            _listBody.Add(id, instance);
            return instance;
        }
    }
}
