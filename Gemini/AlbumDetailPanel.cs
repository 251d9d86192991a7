/*
 * Fills the album's scenario list and plays a scenario when its icon is clicked. OnDeploy creates
 * the list that both Refresh overloads clear and refill, so Refresh must run after deploy. The
 * story overload fetches scenarios for a tab and title and records the ordered resource ids that
 * may follow each one. On click it saves the audio, opens the scenario dialog with the follow-on
 * ids, and restores the audio when playback ends. The UI-scene overload does the same for a plain
 * list of resource ids, without follow-on playback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Service;
using Gemini.Resource;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class AlbumDetailPanel : DeployableComponentBase
    {
        public override bool UseFrameWindow => true;

        private AlbumDetailList _albumDetailList;

        private ReactiveProperty<EventScenarioEntity> _selectedStage = new ReactiveProperty<EventScenarioEntity>();
        public ReactiveProperty<EventScenarioEntity> SelectedStage => _selectedStage;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            await InitializeList();
        }

        public override void OnUndeploy()
        {
            _albumDetailList.Clear();
        }

        private async Task InitializeList()
        {
            var option = new ListLayoutOption
            {
                Width = 194,
                MarginLeft = 35,
                MarginTop = 33,
                MarginBottom = 33
            };

            // Deployed from a cached prefab; every other method here uses this list, so it must
            // exist before either Refresh runs.
            _albumDetailList = await ListPrefabCache.Instance.DeployAlbumDetailList(this, option);
        }

        public void Refresh(AlbumMainPanel.Tab tab, EventTitleEntity title)
        {
            // Clearing first keeps icons from a previous title from staying beside the new ones.
            _albumDetailList.Clear();

            var scenarios = GetStoryScenarios(tab, title.Id, title.IsPrologue);
            var ScenarioResourceIds = new List<string>();

            // For a non-prologue title every scenario's id is collected up front. For the
            // prologue, the loop adds only the ids that pass the filter. Either way the id list
            // lines up one-to-one with the icons shown.
            if (!title.IsPrologue)
            {
                scenarios.ForEach(a =>
                {
                    ScenarioResourceIds.Add(a.ScenarioResourceId);
                });
            }

            // index counts icons actually added, from 0. useCounter counts every prologue
            // scenario, from 1, for the filter check.
            var index = 0;
            var useCounter = 0;

            foreach (var scenario in scenarios)
            {
                if (title.IsPrologue)
                {
                    useCounter++;

                    if (AlbumDetailPanelPrologueFilterConfig.IsTargetPrologueIndex(useCounter))
                    {
                        // A filtered prologue entry gets no icon, no resource id and no index
                        // step.
                        continue;
                    }
                    ScenarioResourceIds.Add(scenario.ScenarioResourceId);
                }

                var instance = _albumDetailList.AddIcon(scenario);

                // The 1-based position among the shown icons. It is the label on non-event tabs
                // and the number of ids to drop when clicked.
                var scenarioIndex = index + 1;
                if (tab == AlbumMainPanel.Tab.Event)
                {
                    // Event tab labels use the scenario's own number rather than its list
                    // position.
                    instance.SetNameText(scenario.ScenarioNumber.ToString());
                }
                else
                {
                    instance.SetNameText(scenarioIndex.ToString());
                }

                instance.UseWideFrameOnSelect = true;
                // The handler reads ScenarioResourceIds when clicked, so it sees the list after
                // the loop has filled it.
                instance.OnClick = async _stage =>
                {
                    _albumDetailList.Select(_stage.Id.ToString());

                    // Audio is saved before the dialog opens and restored by either end path
                    // below.
                    ScenarioPlayerManager.Instance.SaveAudioClip();

                    var assignmentScnnarioList = new List<string>(ScenarioResourceIds);
                    // Drops this scenario and all before it, leaving the ones that may follow.
                    // Example: five scenarios with the third clicked gives scenarioIndex 3, so
                    // only ids four and five remain.
                    assignmentScnnarioList.RemoveRange(0, scenarioIndex);

                    if (tab == AlbumMainPanel.Tab.Event)
                    {
                        // イベントストーリー再生時に、再生中のイベントストーリーが抜けないようにチェック
                        var scenarioNumber = new List<int>();
                        // Reads the last two characters of each following id as a number. Ids must
                        // end in two digits, or Substring or int.Parse throws.
                        foreach (var resourceId in assignmentScnnarioList)
                        {
                            var length = resourceId.Length;
                            var substr = resourceId.Substring(length - 2);
                            scenarioNumber.Add(int.Parse(substr));
                        }

                        var foundIndex = 0;
                        // Looks for a jump of more than one in the numbering. foundIndex ends at
                        // the position after the last such jump. Example: 3, 4, 6 gives foundIndex
                        // 2, so only 3 and 4 are kept.
                        for (int i = 0; i < scenarioNumber.Count - 1; i++)
                        {
                            if (scenarioNumber[i + 1] - scenarioNumber[i] > 1)
                            {
                                foundIndex = i + 1;
                            }
                        }

                        var selected = int.Parse(_stage.ScenarioResourceId.Substring(_stage.ScenarioResourceId.Length - 2));

                        if (foundIndex != 0)
                        {
                            assignmentScnnarioList.RemoveRange(foundIndex, assignmentScnnarioList.Count - foundIndex);
                        }
                        // If the first following number is more than one past the selected one,
                        // nothing follows. Example: selected 2 and next 5 clears the list.
                        if (scenarioNumber.Count > 0 && scenarioNumber[0] - selected > 1)
                        {
                            assignmentScnnarioList.Clear();
                        }
                    }

                    // Set by continuous play and read when playback ends, to move the selection to
                    // the last scenario played.
                    string lastScenarioId = null;
                    var scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
                    scenarioMainDialog.Show(new Scenario.ScenarioMainDialog.ShowParameterType(true)
                    {
                        ScenarioResourceId = _stage.ScenarioResourceId,
                        ScenarioResourceIdList = assignmentScnnarioList,
                        IsTutorialFlag = false,
                        IsBackSceneFlag = true,
                        IsDenialSystem = true,
                        OnScenarioEnd = () =>
                        {
                            scenarioMainDialog.Hide();
                            ScenarioPlayerManager.Instance.RestoreAudioClipAndPlayBgm();
                            // Selects the icon of the last continuously played scenario; when
                            // nothing matches, the clicked icon stays selected.
                            var selectedScenario = scenarios.FirstOrDefault(x => x.ScenarioResourceId == lastScenarioId);
                            if (selectedScenario != null)
                            {
                                _albumDetailList.Select(selectedScenario.Id.ToString());
                            }
                        },
                        OnContinuousPlay = () =>
                        {
                            // Asks the player to confirm. Confirming plays on and records the last
                            // id. Declining selects the last played scenario, if found, then hides
                            // the dialog and restores the audio.
                            this.SceneModel.View.ShowConfirmDialog("再生確認", "次のシナリオを連続して再生することができます。\n再生しますか？",
                                async () =>
                                {
                                    lastScenarioId = await scenarioMainDialog.ContinuousPlay();
                                },
                                () =>
                                {
                                    var selectedScenario = scenarios.FirstOrDefault(x => x.ScenarioResourceId == lastScenarioId);
                                    if (selectedScenario != null)
                                    {
                                        _albumDetailList.Select(selectedScenario.Id.ToString());
                                    }
                                    scenarioMainDialog.Hide();
                                    ScenarioPlayerManager.Instance.RestoreAudioClipAndPlayBgm();
                                }, "再生");
                        }
                    });
                };

                index++;
            }

            // Scrolls to the top and shows the panel only after the list is filled.
            _albumDetailList.ScrollToTop();
            gameObject.SetActive(true);
        }

        public void Refresh(UiSceneScenarioEntity uiSceneScenario)
        {
            _albumDetailList.Clear();
            var ScenarioResourceIds = uiSceneScenario.ScenarioResourceIds;
            var uiSceneType = uiSceneScenario.UiSceneType;
            var count = 1;
            foreach (var resource in ScenarioResourceIds)
            {
                // Copied each iteration, so each handler keeps its own 1-based number for
                // rebuilding the icon's key.
                var index = count;
                var instance = _albumDetailList.AddIcon(uiSceneType, index, resource, async scenarioResourceId =>
                {
                    // Same key format as AddIcon, so the clicked icon becomes selected.
                    _albumDetailList.Select($"{uiSceneType}_{index}");
                    ScenarioPlayerManager.Instance.SaveAudioClip();
                    var scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
                    // Only the clicked resource id is passed; no follow-on list or continuous-play
                    // handler is given.
                    scenarioMainDialog.Show(new Scenario.ScenarioMainDialog.ShowParameterType(true)
                    {
                        ScenarioResourceId = scenarioResourceId,
                        IsTutorialFlag = false,
                        IsBackSceneFlag = true,
                        IsDenialSystem = true,
                        OnScenarioEnd = () =>
                        {
                            scenarioMainDialog.Hide();
                            ScenarioPlayerManager.Instance.RestoreAudioClipAndPlayBgm();
                        }
                    });
                });

                instance.SetNameText(index.ToString());
                instance.UseWideFrameOnSelect = true;

                count++;
            }

            _albumDetailList.ScrollToTop();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The Main tab reads main story scenarios for the title, or tutorial scenarios for the
        /// prologue (the title id is then unused). The Event tab reads event scenarios. Any other
        /// tab gets an empty list.
        /// </summary>
        private List<EventScenarioEntity> GetStoryScenarios(AlbumMainPanel.Tab tab, long titleId, bool isPrologue = false)
        {
            var services = ScenarioService.Instance;

            switch (tab)
            {
                case AlbumMainPanel.Tab.Main:
                    if (!isPrologue)
                    {
                        return services.GetMainStoryScenarios(titleId);
                    }
                    else
                    {
                        return services.GetTutorialScenarios();
                    }
                case AlbumMainPanel.Tab.Event:
                    return services.GetEventStoryScenarios(titleId);
            }

            return new List<EventScenarioEntity>();
        }
    }
}
