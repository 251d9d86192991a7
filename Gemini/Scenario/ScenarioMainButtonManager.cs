/*
 * Deploys the scenario main button panel once and turns its button events into changes on the
 * shared ScenarioMainModel, on audio volume and on the manager's public callbacks.
 * OnDeployButtonPanel must run before the footer visibility methods, since they use the deployed
 * panel. Release drops the panel reference and clears the tutorial latch. Auto and skip are kept
 * mutually exclusive. The volume toggle either mutes BGM, SE and voice or restores them.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using Gemini.Resource;
using Gemini.Resource.Sound;
using UnityEngine;

namespace Gemini.Scenario
{
    public class ScenarioMainButtonManager
    {
        private ScenarioMainModel _scenarioMainModel;

        private ScenarioMainButtonPanel _buttonPanel;

        /// <summary>
        /// Once set by ShowFooterButtons, it stays set until Release.
        /// </summary>
        private bool isTutorialMode;

        public Action OnClickAuto { get; set; }
        public Action OnClickSkip { get; set; }
        public Action OnClickClose { get; set; }
        public Action OnClickLog { get; set; }
        public Action OnClickOption { get; set; }
        public Func<Task> OnClickScenarioSkip { get; set; }
        public bool IsMuted { get; private set; }

        public ScenarioMainButtonManager(ScenarioMainModel scenarioMainModel)
        {
            _scenarioMainModel = scenarioMainModel;
        }

        public ScenarioMainButtonPanel GetInstancePanel()
        {
            return _buttonPanel;
        }

        /// <summary>
        /// The panel is created only on the first call. Later calls reuse it but reassign every
        /// handler and call Bind again.
        /// </summary>
        public async Task<ScenarioMainButtonPanel> OnDeployButtonPanel(ScenarioMainButtonPanel buttonPanelPrefab, IDeployerComponent deployer, RectTransform sortingLayerUIRoot)
        {
            if (_buttonPanel == null)
            {
                _buttonPanel = await buttonPanelPrefab.Deploy(buttonPanelPrefab, deployer, new LayoutOption(),
                    sortingLayerUIRoot);
            }

            // Changing auto always clears skip, both in the model and on the skip button image, so
            // the two modes never show at once. The skip handler below does the same for auto.
            _buttonPanel.OnClickAuto = b =>
            {
                _scenarioMainModel.IsAutoPlay = b;
                _buttonPanel.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Skip, false);
                _scenarioMainModel.IsSkip = false;
                OnClickAuto?.Invoke();
            };

            _buttonPanel.OnClickSkip = b =>
            {
                _buttonPanel.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Auto, false);
                _scenarioMainModel.IsAutoPlay = false;
                _scenarioMainModel.IsSkip = b;
                OnClickSkip?.Invoke();
            };

            // Closing hides all footer buttons before the outside callback runs.
            _buttonPanel.OnClickClose = _ =>
            {
                HideFooterButtons();
                OnClickClose?.Invoke();
            };

            _buttonPanel.OnClickLog = _ =>
            {
                // Log clicks are dropped while the model does not allow the log panel.
                if (!_scenarioMainModel.CanVisibleLogPanel) return;

                OnClickLog?.Invoke();
            };

            _buttonPanel.OnClickOption = _ => { OnClickOption?.Invoke(); };

            // Awaits the external task when one is assigned; when none is assigned, nothing
            // happens.
            _buttonPanel.OnClickScenarioSkip = async _ =>
            {
                if (OnClickScenarioSkip != null)
                {
                    await OnClickScenarioSkip();
                }
            };

            // b is the new lit state of the volume button. Off means muted, and all three volumes
            // are set to 0. On restores the volumes from the stored player options, but only when
            // those options exist.
            _buttonPanel.OnClickVolume = b =>
            {
                IsMuted = !b;

                if (!b)
                {
                    AudioManager.Instance.BgmVolume = 0;
                    AudioManager.Instance.SeVolume = 0;
                    VoiceManager.Instance.VoiceVolume = 0;
                    return;
                }

                PlayerOption optionData = OptionService.Instance.OptionData;
                if (optionData != null && _scenarioMainModel != null)
                {
                    AudioManager.Instance.SetVolume(optionData);
                    VoiceManager.Instance.SetVolume(optionData);
                }
            };

            // Bind runs only after every handler has been assigned.
            _buttonPanel.Bind();

            return _buttonPanel;
        }

        /// <summary>
        /// The panel is not destroyed here; the next OnDeployButtonPanel call creates a new one.
        /// </summary>
        public void Release()
        {
            _buttonPanel = null;
            isTutorialMode = false;
        }

        public void VisibleFooterButtons()
        {
            ShowFooterButtons(true);
        }

        public void HideFooterButtons()
        {
            ShowFooterButtons(false);
        }

        /// <summary>
        /// Shows or hides all seven footer buttons, then lets the tutorial rule override two of
        /// them.
        /// </summary>
        private void ShowFooterButtons(bool show)
        {
            _buttonPanel.ShowLogButton(show);
            _buttonPanel.ShowOptionButton(show);
            _buttonPanel.ShowScenarioSkipButton(show);
            _buttonPanel.ShowAutoButton(show);
            _buttonPanel.ShowCloseButton(show);
            _buttonPanel.ShowSkipButton(show);
            _buttonPanel.ShowVolumeButton(show);

            // The override applies when a tutorial is active and its next step is 2, 4, or 6 and
            // above, or when the latch is already set. The scenario-skip and log buttons then
            // follow IsEpisodeScenario, even during a hide call. For example, next step 3 with no
            // latch leaves them as set above. Once latched, later calls keep overriding.
            if (TutorialInfo.Instance.IsTutorialActive() &&
                (TutorialInfo.Instance.GetNextTutorial().StepNumber >= 6
                 || TutorialInfo.Instance.GetNextTutorial().StepNumber == 2
                 || TutorialInfo.Instance.GetNextTutorial().StepNumber == 4) || isTutorialMode)
            {
                isTutorialMode = true;
                bool isEpisodeScenario = TutorialInfo.Instance.Param.IsEpisodeScenario;
                _buttonPanel.ShowScenarioSkipButton(isEpisodeScenario);
                _buttonPanel.ShowLogButton(isEpisodeScenario);
            }
        }
    }
}
