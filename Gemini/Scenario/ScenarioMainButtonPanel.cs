/*
 * Owns the seven scenario control buttons and maps each ButtonPanelType to its serialized panel,
 * switching their visibility, raycast targets and event images. Callers set the OnClick properties
 * and then call Bind, which hands each delegate to its panel. OnUndeploy clears those delegates
 * and the tutorial lock. ShowAllButtons applies the requested state to every button and then lets
 * tutorial rules override it. Once the tutorial step threshold is met, scenario skip and log
 * follow the episode flag for the rest of the deployment, and a UI tutorial hides everything.
 * OnEnable only picks shown or hidden when no tutorial is active.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    /// <summary>
    /// Scenario本編で出すボタンPanel
    /// </summary>
    public class ScenarioMainButtonPanel : DeployableComponentBase
    {
        /// <summary>
        /// Used as the key for GetButtonPanel; a value without a case there maps to null.
        /// </summary>
        public enum ButtonPanelType
        {
            Option,
            Log,
            Auto,
            Close,
            Skip,
            Volume,
            ScenarioSkip,
        }

        [SerializeField] private ScenarioButtonPanel optionButton;
        [SerializeField] private ScenarioButtonPanel logButton;
        [SerializeField] private ScenarioButtonPanel autoButton;
        [SerializeField] private ScenarioButtonPanel closeButton;
        [SerializeField] private ScenarioButtonPanel skipButton;
        [SerializeField] private ScenarioButtonPanel volumeButton;
        [SerializeField] private ScenarioButtonPanel scenarioSkipButton;
        
        /// <summary>
        /// Holds the last state passed to ShowAllButtons. The single-button Show methods leave it
        /// unchanged, so it reflects the last bulk request rather than each button's current state.
        /// </summary>
        private bool isVisible = false;

        // スキップボタンのみUIチュートリアルの進行で表示が切り替わるため、別で管理する
        private bool isTutorialMode = false;
        
        // リストで管理してターゲットの有効、無効を管理する
        private List<ScenarioButtonPanel> _scenarioButtonList = new List<ScenarioButtonPanel>();
        
        /// <summary>
        /// Blocks or restores clicks on every button by toggling raycastTarget on its target
        /// graphic, leaving the buttons' visibility as it is.
        /// </summary>
        public void SwitchRaycastTargetButtonPanels(bool enable)
        {
            // An empty list means it has not been built yet; it is filled from the serialized
            // fields on first use.
            if (_scenarioButtonList.Count <= 0)
            {
                _scenarioButtonList = new List<ScenarioButtonPanel>
                {
                    optionButton,
                    logButton,
                    autoButton,
                    closeButton,
                    skipButton,
                    volumeButton,
                    scenarioSkipButton,
                };
            }
            // Each panel's Button must have a targetGraphic assigned, since it is dereferenced
            // directly.
            foreach (var buttonPanel in _scenarioButtonList)
            {
                buttonPanel.Button.targetGraphic.raycastTarget = enable;
            }
        }
        
        /// <summary>
        /// Bind reads these at the moment it runs and passes their current values on. Assigning a
        /// handler after Bind does not reach the button until Bind is called again.
        /// </summary>
        public Action<bool> OnClickOption { get; set; }
        public Action<bool> OnClickLog { get; set; }
        public Action<bool> OnClickAuto { get; set; }
        public Action<bool> OnClickClose { get; set; }
        public Action<bool> OnClickSkip { get; set; }
        public Action<bool> OnClickVolume { get; set; }
        public Action<bool> OnClickScenarioSkip { get; set; }

        public bool IsVisible => isVisible;

        /// <summary>
        /// スキップボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowSkipButton(bool show)
        {
            // SetActive is skipped when the object is already in the requested state. Every Show
            // method below follows the same pattern.
            if (GetButtonPanel(ButtonPanelType.Skip).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Skip).gameObject.SetActive(show);
            }
        }

        public void OnEnable()
        {
            // During an active tutorial the current visibility is left untouched on enable.
            // Otherwise a UI tutorial hides all buttons and normal play shows them.
            if (!TutorialInfo.Instance.IsTutorialActive())
            {
                if (ScenarioPlayerManager.IsUiTutorial)
                {
                    HideAllButtons();
                }
                else
                {
                    VisibleAllButtons();
                }
            }
        }

        /// <summary>
        /// メイン表示で使用する表示用ボタンの表示
        /// </summary>
        public void VisibleAllButtons()
        {
            ShowAllButtons(true);
        }

        /// <summary>
        /// メイン表示で使用する表示用ボタンの非表示
        /// </summary>
        public void HideAllButtons()
        {
            ShowAllButtons(false);
        }

        /// <summary>
        /// メイン表示で使用する表示用ボタンの表示・非表示
        /// </summary>
        public void ShowAllButtons(bool show)
        {
            // Every button is set before the tutorial rules run, so a button that the rules then
            // hide can be activated and deactivated within this one call.
            ShowLogButton(show);
            ShowOptionButton(show);
            ShowScenarioSkipButton(show);
            ShowAutoButton(show);
            ShowCloseButton(show);
            ShowSkipButton(show);
            ShowVolumeButton(show);
            // Recorded before the overrides below, so it keeps the requested state even when those
            // overrides hide some buttons.
            isVisible = show;

            // チュートリアルでステップ6以降の場合は表示を切り替える
            // また、一度切り替えた場合はそのままチュートリアルモードで固定する
            if ((TutorialInfo.Instance.IsTutorialActive() && TutorialInfo.Instance.GetNextTutorial().StepNumber >= 6)
                || isTutorialMode)
            {
                // Once set, the flag stays true until OnUndeploy, so later calls keep applying
                // this override even after the tutorial stops being active. Example: at step 6
                // with IsEpisodeScenario false, ShowAllButtons(true) shows all seven buttons and
                // then hides scenario skip and log.
                isTutorialMode = true;
                var action = TutorialInfo.Instance.Param.IsEpisodeScenario;
                ShowScenarioSkipButton(action);
                ShowLogButton(action);
            }

            // Checked last so a UI tutorial wins over both the requested state and the tutorial
            // override. With it set, all seven buttons end hidden even when show is true.
            if (ScenarioPlayerManager.IsUiTutorial)
            {
                ShowLogButton(false);
                ShowOptionButton(false);
                ShowScenarioSkipButton(false);
                ShowAutoButton(false);
                ShowCloseButton(false);
                ShowSkipButton(false);
                ShowVolumeButton(false);
            }
        }

        /// <summary>
        /// シナリオスキップボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowScenarioSkipButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.ScenarioSkip).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.ScenarioSkip).gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// メッセージ自動送りボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowAutoButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.Auto).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Auto).gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// サウンド設定ボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowVolumeButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.Volume).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Volume).gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// テキスト非表示ボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowCloseButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.Close).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Close).gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// ログボタン表示
        /// </summary>
        /// <param name="show"></param>
        public void ShowLogButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.Log).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Log).gameObject.SetActive(show);
            }
        }

        public void ShowOptionButton(bool show)
        {
            if (GetButtonPanel(ButtonPanelType.Option).gameObject.activeSelf != show)
            {
                GetButtonPanel(ButtonPanelType.Option).gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// 画像を切り替える
        /// </summary>
        /// <param name="buttonType"></param>
        /// <param name="active"></param>
        public void OnChangeImageButton(ButtonPanelType buttonType, bool active)
        {
            // The null-conditional covers an unmapped type, for which GetButtonPanel returns null.
            GetButtonPanel(buttonType)?.OnChangeImageButton(active);
        }

        /// <summary>
        /// Reports whether the button's GameObject is active, not which image it shows. An unmapped
        /// type throws NullReferenceException here.
        /// </summary>
        public bool IsImageOnActive(ButtonPanelType buttonType)
        {
            return GetButtonPanel(buttonType).gameObject.activeSelf;
        }

        /// <summary>
        /// Bind
        /// </summary>
        public void Bind()
        {
            // The first argument is true for auto, skip and volume and false for the other four;
            // it is passed unchanged to each panel's SetButton.
            GetButtonPanel(ButtonPanelType.Option).SetButton(false, OnClickOption);
            GetButtonPanel(ButtonPanelType.Log).SetButton(false, OnClickLog);
            GetButtonPanel(ButtonPanelType.Auto).SetButton(true, OnClickAuto);
            GetButtonPanel(ButtonPanelType.Close).SetButton(false, OnClickClose);
            GetButtonPanel(ButtonPanelType.Skip).SetButton(true, OnClickSkip);
            GetButtonPanel(ButtonPanelType.Volume).SetButton(true, OnClickVolume);
            GetButtonPanel(ButtonPanelType.ScenarioSkip).SetButton(false, OnClickScenarioSkip);
        }

        /// <summary>
        /// The default branch returns null. Callers other than OnChangeImageButton use the result
        /// without a null check.
        /// </summary>
        public ScenarioButtonPanel GetButtonPanel(ButtonPanelType buttonType)
        {
            switch (buttonType)
            {
                case ButtonPanelType.Auto:
                    return autoButton;
                case ButtonPanelType.Skip:
                    return skipButton;
                case ButtonPanelType.Volume:
                    return volumeButton;
                case ButtonPanelType.Close:
                    return closeButton;
                case ButtonPanelType.Log:
                    return logButton;
                case ButtonPanelType.ScenarioSkip:
                    return scenarioSkipButton;
                case ButtonPanelType.Option:
                    return optionButton;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Deploy時の初期処理
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Nothing to build here: the buttons are serialized references, and handlers are
            // attached later through Bind.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Undeploy時の破棄処理
        /// </summary>
        public override void OnUndeploy()
        {
            // Resetting the lock lets the next deployment decide the tutorial override afresh
            // instead of inheriting it.
            isTutorialMode = false;
            OnClickOption = null;
            OnClickLog = null;
            OnClickAuto = null;
            OnClickClose = null;
            OnClickSkip = null;
            OnClickVolume = null;
            OnClickScenarioSkip = null;
        }

        /// <summary>
        /// 桜イベントボタン切り替え
        /// </summary>
        /// <param name="isApril"></param>
        public void SetAprilButtonImages(bool isApril)
        {
            // Uses the same lazy build as SwitchRaycastTargetButtonPanels; whichever of the two
            // runs first fills the list for both.
            if (_scenarioButtonList.Count <= 0)
            {
                _scenarioButtonList = new List<ScenarioButtonPanel>
                {
                    optionButton,
                    logButton,
                    autoButton,
                    closeButton,
                    skipButton,
                    volumeButton,
                    scenarioSkipButton,
                };
            }
            foreach (var buttonPanel in _scenarioButtonList)
            {
                // Applied to all seven panels, including ones that are currently hidden.
                buttonPanel.SetAprilEventImage(isApril);
            }
        }
    }
}
