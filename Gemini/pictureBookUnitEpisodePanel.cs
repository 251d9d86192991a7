/*
 * Lists a unit's scenario episodes and plays them. CreateScenarios clears the list and adds one
 * icon per scenario returned by ScenarioService, wiring both the icon and its playback button to
 * PlayScenario. PlayScenario selects the icon and stops for unreleased scenarios. For prohibited
 * scenarios it offers a jump to the R-rated version. Otherwise it asks the service to record the
 * view, and only on success does it clear the new mark, save the current audio, open the scenario
 * dialog and invoke ReadScenario. OnDeploy must create the list before CreateScenarios runs.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.ApiTask.Scenario;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Scenario;

namespace Gemini
{
    /// <summary>
    /// ユニットのエピソード一覧を表示する
    /// </summary>
    public class PictureBookUnitEpisodePanel : DeployableComponentBase
    {
        PlayerList _playerList;
        /// <summary>
        /// Called right after a scenario dialog is shown, with no null check, so it must be
        /// assigned before any scenario plays.
        /// </summary>
        public Action ReadScenario;

        public override bool UseFrameWindow { get { return false; } }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var option = new ListLayoutOption()
            {
                Width = 757,
                StretchHeight = true
            };

            _playerList = await ListPrefabCache.Instance.DeployPlayerList(this, option);
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                ScreenUtil.SetPosition(gameObject, null, new Vector2(42, 40), new Vector2(0, -160));
            }
        }

        public async Task CreateScenarios(UnitEntity unit)
        {
            // Clearing first means a call for another unit replaces the previous episodes instead
            // of appending to them.
            _playerList.Clear();

            foreach (var scenario in await ScenarioService.Instance.GetUnitScenarios(unit.UnitId.Value))
            {
                // 話リストを追加
                var icon = _playerList.AddIcon(scenario);
                icon.UseWideFrameOnSelect = true;

                // クリック時
                icon.IconButton.OnClick(_ =>
                {
                    PlayScenario(scenario, icon);
                });
                // 再生ボタンクリック時
                icon.PlaybackButton.OnClick(_ =>
                {
                    PlayScenario(scenario, icon);
                });

                // リリースしていたらNewマークを付ける
                if (scenario.IsReleased)
                {
                    icon.ShowNewIcon(scenario.IsNew);
                }
            }
        }

        /// <summary>
        /// Selection happens before the release check, so unreleased entries still highlight but
        /// play nothing.
        /// </summary>
        async void PlayScenario(UnitScenarioEntity scenario, PlayerIcon icon)
        {
            _playerList.Select(scenario.Id.ToString());

            //リリースされていなかったら見れない
            if (!scenario.IsReleased)
            {
                return;
            }
            if (scenario.IsProhibited)
            {
                // Prohibited scenarios never reach ViewUnitScenario; only the confirm button has
                // an action, which opens the R-rated version.
                this.SceneModel.View.ShowConfirmDialog(
                    "確認",
                    EpisodePanel.GoToR18Message,
                    () =>
                    {
                        EpisodePanel.openR18Version();
                    },
                    null,
                    "R指定版へ行く"
                    );
                return;
            }
            // Everything below depends on the service returning true; on false the new mark stays
            // and nothing plays.
            if (await ScenarioService.Instance.ViewUnitScenario((long)scenario.Id))
            {
                icon.ShowNewIcon(false);
                // The saved clip is restored and BGM resumed in OnScenarioEnd.
                ScenarioPlayerManager.Instance.SaveAudioClip();

                // シナリオを再生
                var scenarioMainDialog = await ScenarioDialogPrefabCache.Instance.DeployScenarioMainDialog(this);
                scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(isAudio: true)
                {
                    ScenarioResourceId = scenario.ResourceId,
                    IsBackSceneFlag = true,
                    OnScenarioEnd = () =>
                    {
                        ScenarioPlayerManager.Instance.RestoreAudioClipAndPlayBgm();

                        // シナリオの終了時に自分で閉じる
                        scenarioMainDialog.Hide();
                    }
                });

                // Runs right after Show returns, not when the scenario ends.
                ReadScenario();
            }
        }

        public override void OnUndeploy()
        {
        }
    }
}
