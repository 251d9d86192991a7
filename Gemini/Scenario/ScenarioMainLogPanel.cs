/*
 * Shows the scenario backlog list and forwards back clicks. OnDeploy creates the list only once,
 * through ScenarioDialogPrefabCache, sized to scenarioLogListRoot's width, and binds both buttons
 * to OnClickBack. OnUndeploy drops the list reference and the callback, so the next deploy builds
 * a new list.
 */
namespace Gemini.Scenario
{
    using System;
    using System.Threading.Tasks;
    using Gemini.Config;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScenarioMainLogPanel : DeployableComponentBase
    {
        [SerializeField] private RectTransform scenarioLogListRoot = default;
        [SerializeField] private Button backButton = default;
        [SerializeField] private Button uiBlockButton = default;

        private Gemini.Scenario.ScenarioLogList _scenarioLogList;
        
        public Action OnClickBack { get; set; }

        /// <summary>
        /// Does nothing until OnDeploy has created the list; ClearAllLog behaves the same way.
        /// </summary>
        public void AddLogIcon(string characterName, string scenario, bool isChoice = false, Action onPlayVoice = null)
        {
            _scenarioLogList?.AddIcon(characterName, scenario, isChoice, onPlayVoice);
        }

        public void PlayVoice(string voiceName)
        {
            // Stops the current voice first, so the log voice replaces whatever is playing.
            SingletonMonoBehaviour<Gemini.Resource.Sound.VoiceManager>.Instance.StopVoice();
            SingletonMonoBehaviour<Gemini.Resource.Sound.VoiceManager>.Instance.PlayVoice(VoiceConfig.GetVoiceAssetUrl(voiceName, false), 1f);
        }

        public void ClearAllLog()
        {
            _scenarioLogList?.ClearAllLog();
        }

        private void Bind()
        {
            backButton.OnClick(_ => OnClickBack?.Invoke(), 0.5f);
            // The background block button closes the log the same way the back button does.
            uiBlockButton.OnClick(_ => OnClickBack?.Invoke(), 0.5f);
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (_scenarioLogList == null)
            {
                _scenarioLogList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ScenarioDialogPrefabCache>.Instance.DeployScenarioLogList(this,
                    new ListLayoutOption {Width = (int) scenarioLogListRoot.rect.width}, scenarioLogListRoot);
            }
            Bind();
        }

        public override void OnUndeploy()
        {
            _scenarioLogList = null;
            OnClickBack = null;
        }
    }
}
