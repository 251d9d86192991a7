/*
 * Shows each scenario line's speaker name, optional portrait and text, handing the text itself to
 * a RubyModifyManager that also receives most flow calls such as auto play, voice flag, wait time
 * and ending. A full-screen blocker button turns clicks into either the OnClick handler, while the
 * window is visible, or a request to show the window again. OnDeploy creates a per-deploy filter
 * material for the portrait and calls Bind, which subscribes the blocker click, the wait-indicator
 * pulse and a re-enable hook on the text object. OnUndeploy destroys the material and drops the
 * click subscription and handler. An alternate april presentation can be switched on, after which
 * names go to its own label.
 */
namespace Gemini.Scenario
{
    using System;
    using System.Threading.Tasks;
    using UniRx;
    using UniRx.Triggers;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Shows the speaker and text of each line and moves the story on when the screen is clicked.
    /// </summary>
    public class ScenarioMainMessageWindowPanel : DeployableComponentBase
    {
        /// <summary>
        /// OnChangeWindowFrame picks index 0 by default, 1 for "pink" and 2 for "tutorial".
        /// </summary>
        [SerializeField] private Sprite[] messageWindowFrames = new Sprite[3];
        [SerializeField] private GameObject messageWindowRoot = default;
        [SerializeField] private Image aprilMessageWindowImage = default;
        [SerializeField] private Text characterName = default;
        [SerializeField] private Text aprilCharacterName = default;
        [SerializeField] private Text scenarioText = default;
        [SerializeField] private Image characterImage = default;
        [SerializeField] private Image characterNameFrame = default;
        [SerializeField] private Image aprilCharacterNameFrame = default;
        [SerializeField] private Image aprilCharacterNameImage = default;
        [SerializeField] private Button blocker = default;
        [SerializeField] private Image waitClick = default;
        [SerializeField] private Image aprilWaitClick = default;
        [SerializeField] private Image messageWindow = default;
        [SerializeField] private RubyModifyManager scenarioModify = default;
        [SerializeField] private RectTransform focusImageRoot = default;

        /// <summary>
        /// Created in OnDeploy only when characterImage is assigned; while it is null,
        /// UpdateScenarioIconFilter does nothing.
        /// </summary>
        private ScenarioFilterMaterial _characterIconFilter;

        /// <summary>
        /// Set only by AprilMessageWindowActive and never reset here, so SetScenarioText keeps
        /// writing names to the april label from then on.
        /// </summary>
        private bool isAprilEvent = false;
        
        /// <summary>
        /// While false, blocker clicks are ignored completely: OnClick is not invoked and the
        /// window is not shown.
        /// </summary>
        public bool CanClickBlocker { get; set; } = true;

        /// <summary>
        /// Applies the filter name and then rebuilds the material; both calls are skipped before
        /// deploy and after undeploy.
        /// </summary>
        public void UpdateScenarioIconFilter(string filterName)
        {
            _characterIconFilter?.SetFilter(filterName);
            _characterIconFilter?.UpdateMaterial();
        }

        /// <summary>
        /// Hides the portrait, empties the active name label and passes an empty string to the text
        /// component.
        /// </summary>
        public void OnClear()
        {
            SetScenarioText(null, "", "");
        }

        public Button Blocker => blocker;
        public RectTransform FocusImageRoot => focusImageRoot;

        public bool messageWindowRootActive => messageWindowRoot.activeSelf;
        public Action<bool> OnShowMessageWindow { get; set; }
        /// <summary>
        /// Read by the blocker only while the window is hidden: true keeps it hidden, false shows
        /// it again.
        /// </summary>
        public bool CanProceedMessage { get; set; }
        
        /// <summary>
        /// Invoked for blocker clicks while the window is visible; cleared on undeploy.
        /// </summary>
        public Action OnClick { get; set; }
        /// <summary>
        /// Setting a non-null handler adds it to the existing ones; only setting null clears them
        /// all.
        /// </summary>
        public Action OnComplete { set
        {
            if (value != null)
            {
                scenarioModify.OnComplete += value;
            }
            else
            {
                scenarioModify.OnComplete = value;   
            }
        }}

        public void OnUnPauseCoroutine()
        {
            scenarioModify.OnRunCoroutine();
        }

        public void SetPlayingVoiceFlagFromTo(bool isAuto)
        {
            scenarioModify.SetPlayingVoiceFlagFromTo(isAuto);
        }

        /// <summary>
        /// The flag is also stored so the re-enable subscription in Bind can restore it after the
        /// text object has been disabled.
        /// </summary>
        public void OnPlayScenarioText(bool play)
        {
            scenarioModify.OnPlayScenarioText(play);
            _isPlayingVoice = play;
        }

        public void SetAutoPlayFlag(bool isAuto)
        {
            scenarioModify.SetAutoPlayFlag(isAuto);
        }

        public void EndScenario()
        {
            scenarioModify.End();
        }

        public void InvokeSystem()
        {
            scenarioModify.InvokeSystem();
        }

        /// <summary>
        /// Only the alpha of the frame image changes; its RGB tint is kept.
        /// </summary>
        public void SetMessageWindowImageOpacity(float alpha)
        {
            var col = messageWindow.color;
            col.a = alpha;
            messageWindow.color = col;
        }

        public void ShowMessageWindow(Action<bool> callBack)
        {
            // Toggles the window and reports the new state.
            var show = !messageWindowRoot.activeSelf;
            ShowMessageWindow(show);
            callBack?.Invoke(show);
        }

        public void ShowMessageWindow(bool show)
        {
            if (messageWindowRoot.activeSelf != show)
            {
                messageWindowRoot.SetActive(show);
                // Listeners hear only real changes, not calls that keep the current state.
                OnShowMessageWindow?.Invoke(show);
            }
        }

        public bool IsVisibleMessageWindow()
        {
            return messageWindowRoot.activeSelf;
        }

        /// <summary>
        /// Unknown or null types fall back to frame 0; the frame array needs at least three
        /// sprites.
        /// </summary>
        public void OnChangeWindowFrame(string windowType)
        {
            var index = 0;
            switch (windowType)
            {
                case "pink":
                    index = 1;
                    break;
                case "tutorial":
                    index = 2;
                    break;
                default:
                    index = 0;
                    break;
            }
            messageWindow.sprite = messageWindowFrames[index];
        }

        /// <summary>
        /// With all defaults the portrait is hidden and the name and text are set to empty strings.
        /// </summary>
        public void SetScenarioText(Sprite characterSprite = null, string characterName = "", string scenario = "")
        {
            if (characterSprite != null)
            {
                ShowCharacterImage(true);
                characterImage.sprite = characterSprite;
            }
            else
            {
                ShowCharacterImage(false);
            }
            // After the april window is enabled, names go only to its own label.
            if (isAprilEvent)
            {
                aprilCharacterName.text = characterName;
            }
            else
            {
                this.characterName.text = characterName;
            }
            scenarioModify.SetText(scenario);
        }

        /// <summary>
        /// Unlike SetScenarioText, this always clears the normal name label, even in april mode,
        /// and uses the text component's own clear instead of setting an empty string.
        /// </summary>
        public void ClearText()
        {
            ShowCharacterImage(false);
            characterName.text = "";
            scenarioModify.ClearText();
        }

        /// <summary>
        /// SetActive is called only when the state actually differs.
        /// </summary>
        private void ShowCharacterImage(bool show)
        {
            if (characterImage.gameObject.activeSelf != show)
            {
                characterImage.gameObject.SetActive(show);
            }
        }

        public void OnReset()
        {
            SetScenarioText(null, "", "");
        }

        public void SetWindowPosition(string windowPositionType, Vector2 canvasRectangle, Vector2 offset)
        {
        }

        /// <summary>
        /// Last value passed to OnPlayScenarioText.
        /// </summary>
        private bool _isPlayingVoice;
        
        /// <summary>
        /// Only the normal indicator is toggled here; the april indicator is left as it is.
        /// </summary>
        public void ShowWaitClick(bool show)
        {
            if(show)
            {
                waitClick.gameObject.SetActive(true);	
                // Resetting the time restarts the pulse at full opacity, because cos(0) is 1.
                waitClickTime = 0;
            }
            else
            {
                waitClick.gameObject.SetActive(false);
            }
        }

        public void SetWaitTime(float waitTime)
        {
            scenarioModify.WaitTime = waitTime;
        }

        private void Bind()
        {
            // Kept in a field so OnUndeploy can dispose it; Bind creates a new one on each deploy.
            clickStream = blocker.OnClickAsObservable().Subscribe(_ =>
            {
                if (!CanClickBlocker)
                {
                    return;
                }
                if (messageWindowRoot.activeSelf)
                {
                    OnClick?.Invoke();
                }
                else
                {
                    // A click on the hidden window shows it again only when the message cannot
                    // proceed.
                    var show = !CanProceedMessage;
                    ShowMessageWindow(show);
                }
            }).AddTo(this);

            waitClick.UpdateAsObservable().Subscribe(__ =>
            {
                // The wait indicator's alpha follows (cos(2πt)+1)/2, so it pulses once a second
                // starting fully opaque; ShowWaitClick(true) restarts the pulse.
                var value = (Mathf.Cos(Mathf.PI * 2 * waitClickTime) + 1) * 0.5f;
                // Worked values: at t = 0.25 s, cos(π/2) = 0 gives alpha 0.5; at t = 0.5 s, cos(π)
                // = −1 gives alpha 0; at t = 1 s it is back to 1.
                waitClick.color = new Color(1, 1, 1, value);
                // Time advances by the scenario time node's delta, not by Unity's frame time.
                waitClickTime += TimeNode.Scenario.Delta;
            }).AddTo(this);
            
            // When the text object is enabled again, the stored voice playback flag is reapplied
            // one frame later.
            Observable.DelayFrame(scenarioModify.gameObject.OnEnableAsObservable(), 1).Subscribe(_ =>
            {
                // The subscription is added to both this panel and the text object, so destroying
                // either one ends it.
                OnPlayScenarioText(_isPlayingVoice);
            }).AddTo(this).AddTo(scenarioModify);
        }

        /// <summary>
        /// The work here is synchronous, so an already completed task is returned.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (null != characterImage)
            {
                _characterIconFilter = SingletonMonoBehaviour<ScenarioFadeMaterialManager>.Instance.MakeScenarioFilterMaterial();
                // The portrait starts hidden until SetScenarioText supplies a sprite.
                characterImage.gameObject.SetActive(false);
                // Each deploy makes its own filter material, destroyed again on undeploy.
                characterImage.material = _characterIconFilter.GetFilterMaterial();
            }

            Bind();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the click subscription is disposed here; the pulse and re-enable subscriptions stay
        /// tied to the object lifetimes given to AddTo.
        /// </summary>
        public override void OnUndeploy()
        {
            _characterIconFilter?.DestroyMaterial();
            _characterIconFilter = null;
            clickStream?.Dispose();
            clickStream = null;
            OnClick = null;
        }

        /// <summary>
        /// Switches to the alternate window: the normal frame, name and wait indicator are hidden
        /// and the april versions shown. Nothing here switches back.
        /// </summary>
        public void AprilMessageWindowActive()
        {
            isAprilEvent = true;
            // Only the root's Image component is disabled, not the root object, because
            // deactivating the root would hide the whole window, text included.
            messageWindowRoot.GetComponent<Image>().enabled = false;
            characterNameFrame.enabled = false;
            characterName.gameObject.SetActive(false);
            waitClick.gameObject.SetActive(false);
            
            aprilMessageWindowImage.gameObject.SetActive(true);
            aprilCharacterNameFrame.gameObject.SetActive(true);
            aprilCharacterNameImage.gameObject.SetActive(true);
            aprilCharacterName.gameObject.SetActive(true);
            aprilWaitClick.gameObject.SetActive(true);
        }

        private IDisposable clickStream;

        /// <summary>
        /// Seconds since the wait indicator was last shown, used as the pulse phase.
        /// </summary>
        private float waitClickTime;
    }
}
