/*
 * Runs a scenario player inside a dialog. On deploy it creates a ScenarioMainModel and deploys the
 * background, character-stand, fade, message-window, cut-in, choices, button and log panels in a
 * fixed order. It then hands those panels to the model, along with callbacks for yes/no dialogs,
 * scene changes, hiding and blocking. Keyboard, mouse and on-screen button input is routed to the
 * model. Opening the log, option or skip dialogs pauses playback: it saves the auto and skip flags
 * and sets scenario time to zero, and unpausing restores both. Objects created along the way
 * register cleanup actions through SetDispose; these run together on undeploy, or when
 * ContinuousPlay tears the panels down and redeploys them to play the next queued scenario id.
 */
namespace Gemini.Scenario
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Gemini.Resource;
	using Gemini.Resource.Sound;
	using Gemini.Config;
	using UnityEngine.UI;
	using System.Threading.Tasks;
	using GeServerAgent.Model.Entity.ViewModel.Option;
	using GeServerAgent.Model.Service;
	using GeServerAgent.Utility;
	using UniRx;
	using UniRx.Triggers;

    public class ScenarioMainDialogPanel : DialogPanelBase<ScenarioMainDialog, ScenarioMainDialog.ShowParameterType>
	{
		/// <summary>
		/// Parent for the character-stand panel; ContinuousPlayRest destroys all of its children
		/// before redeploying.
		/// </summary>
		[SerializeField]
		private RectTransform sortingLayerCharacterRoot;

		/// <summary>
		/// Not serialized: it is filled by the ScenarioUI canvas callback in OnPanelDeploy. It is
		/// the parent of the fade, message-window, cut-in, choices, button and log panels and of
		/// the skip dialog, so it must be set before those deploy.
		/// </summary>
		private RectTransform sortingLayerUIRoot;

		[SerializeField]
		private ScenarioYesNoDialog scenarioYesNoDialogPrefab;

		[SerializeField]
		private ScenarioMainBackgroundPanel scenarioMainBackgroundPanelPrefab;

		[SerializeField]
		private ScenarioMainCharacterStandPanel scenarioMainCharacterStandPanelPrefab;

		[SerializeField]
		private ScenarioMainFadePanel scenarioMainFadePanelPrefab;

		[SerializeField]
		private ScenarioMainMessageWindowPanel scenarioMainMessageWindowPanelPrefab;

		[SerializeField]
		private ScenarioMainCutinPanel scenarioMainCutinPanelPrefab;

		[SerializeField]
		private ScenarioMainChoicesPanel scenarioMainChoicesPanelPrefab;

		[SerializeField]
		private ScenarioMainButtonPanel scenarioMainButtonPanelPrefab;

		[SerializeField]
		private ScenarioMainLogPanel scenarioMainLogPanelPrefab;

		[SerializeField]
		private ScenarioMainEmotePlayer scenarioMainEmotePlayerPrefab;

		[SerializeField]
		private ScenarioCutinCanvas scenarioCutinCanvasPrefab;

		/// <summary>
		/// Deployed instances of the prefabs above. Each stays null until its OnDeploy method
		/// creates it, and the cleanup that method registers sets it back to null so the next
		/// deploy creates a fresh one.
		/// </summary>
		private ScenarioMainBackgroundPanel _scenarioMainBackgroundPanel;

		private ScenarioMainCharacterStandPanel _scenarioMainCharacterStandPanel;

		private ScenarioMainFadePanel _scenarioMainFadePanel;

		private ScenarioMainMessageWindowPanel _scenarioMainMessageWindowPanel;

		private ScenarioMainCutinPanel _scenarioMainCutinPanel;

		private ScenarioMainChoicesPanel _scenarioMainChoicesPanel;

		private ScenarioMainButtonPanel _scenarioMainButtonPanel;

		private ScenarioMainLogPanel _scenarioMainLogPanel;

		private ScenarioMainEmotePlayer _scenarioMainEmotePlayer;

		private ScenarioCutinCanvas _scenarioCutinCanvas;

		private ScenarioYesNoDialog _scenarioYesNoDialogCache;

		/// <summary>
		/// Queue of scenario resource ids for continuous play: ContinuousPlay plays and removes the
		/// element at index 0, and IsContinuousPlay ends the scenario when the list is empty.
		/// </summary>
		public List<string> scenarioResourceIdList = new List<string>();

		private ScenarioMainModel _scenarioMainModel;

		/// <summary>
		/// prevAutoFlag and isSkip hold the auto and skip states saved by OnPauseScenario and
		/// restored by OnUnPauseScenario; isPaused lets the log panel's enable handler avoid
		/// pausing twice.
		/// </summary>
		private bool prevAutoFlag;

		private bool isPaused;

		private bool isSkip;

		public override bool UseDialogFrame
		{
			get
			{
				return false;
			}
		}

		public ScenarioMainModel ScenarioMainModel
		{
			get
			{
				return _scenarioMainModel;
			}
		}

		/// <summary>
		/// Null when no model exists, such as after undeploy.
		/// </summary>
		public ScenarioCommand CurrentExecutingCommand
		{
			get
			{
				return _scenarioMainModel?.Command;
			}
		}

		/// <summary>
		/// Appends act to the single multicast onDispose delegate. The appended actions run in
		/// order when OnPanelUndeploy or ContinuousPlayRest invokes it, after which the delegate is
		/// set to null.
		/// </summary>
		private void SetDispose(Action act)
		{
			if (onDispose == null)
			{
				onDispose = act;
			}
			else
			{
				onDispose = (Action) Delegate.Combine(onDispose, act);
			}
		}

		/// <summary>
		/// Recreated around the current model by every OnDeployButtonPanel call and released
		/// through the dispose chain.
		/// </summary>
		private ScenarioMainButtonManager buttonPanelManager;

		[SerializeField]
		private TextAsset asset;

		[SerializeField]
		private Sprite tutorialFocusArrow;

		[SerializeField]
		private Image uiBlock;

		private Action onDispose;

		private bool isMatchFlag;

		/// <summary>
		/// Set by the Auto and Skip button handlers so that InvokeInputAction drops the next input
		/// callback; it is cleared there.
		/// </summary>
		private bool isPressButtonFlag;

		/// <summary>
		/// Yes/no parameters supplied by the model through OnShowSkipDialog; when null, the
		/// scenario skip button builds default parameters instead.
		/// </summary>
		private ScenarioYesNoDialog.ShowParameterType scenarioYesNoData;

		private Action<bool> onShowBattleMapLayer;

		/// <summary>
		/// Scene model saved at deploy so ContinuousPlayRest can recreate the emote player without
		/// a deployer.
		/// </summary>
		private SceneModel deployerSceneModel;

		public bool IsBackSceneFlag { get; set; }

		public bool IsTutorialFlag { get; set; }

		public bool IsAprilEvent { get; set; }

		public Action OnScenarioEnd { get; set; }

		public Action OnContinuousPlay { get; set; }

		public Action OnSaveContinuousPlay { get; set; }

		private bool IsVisibleLog
		{
			get
			{
				return _scenarioMainLogPanel.gameObject.activeSelf;
			}
		}

		public bool IsDenialSystem { get; set; }

		/// <summary>
		/// Sets April-event visuals, then applies player options with isInit true, which also
		/// resets auto play. It then plays either the resource id or, when a command list is given,
		/// the list itself, ignoring the id.
		/// </summary>
		public void PlayScenario(string scenarioResourceId, List<ScenarioCommand> commandList = null)
		{
			if (IsAprilEvent)
			{
				_scenarioMainMessageWindowPanel.AprilMessageWindowActive();
			}
			if (IsAprilEvent)
			{
				_scenarioMainButtonPanel.SetAprilButtonImages(IsAprilEvent);
			}
			SetScenarioOption(true);
			_scenarioMainModel.IsDenialSystem = IsDenialSystem;
			if (commandList == null)
			{
				_scenarioMainModel?.PlayScenario(scenarioResourceId);
			}
			else
			{
				_scenarioMainModel?.PlayScenario(commandList);
			}
		}

		/// <summary>
		/// Order matters. The canvas callback supplies sortingLayerUIRoot for the later panels, and
		/// the model exists before OnDeployButtonPanel builds the button manager around it. The
		/// message window is deployed before the button panel, which subscribes to its blocker.
		/// Input and error handling are bound only after all panels exist, and the model is wired
		/// last, in editor or normal form depending on the active scene name.
		/// </summary>
		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// Stops any voice still playing before the scenario starts.
			SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
			deployerSceneModel = deployer.SceneModel;
			OnInstantiateEmotePlayer(deployer.SceneModel);
			SetPlayingScenario();
			if (_scenarioMainModel == null)
			{
				_scenarioMainModel = new ScenarioMainModel();
			}
			_scenarioMainModel.RootDeployer = base.Deployer;
			SceneModel.View.InvokeCanvasSender(new SceneViewModel.CanvasSenderParam
			{
				Order = SceneView.Order.ScenarioUI,
				SendCanvas = delegate(Canvas sender)
				{
					sortingLayerUIRoot = sender.transform as RectTransform;
				}
			});
			await OnDeployBackgroundPanel();
			await OnDeployCharacterStandPanel();
			await OnDeployFadePanel();
			await OnDeployMessageWindowPanel();
			await OnDeployCutinPanel();
			await OnDeployChoicesPanel();
			await OnDeployButtonPanel();
			await OnDeployLogPanel();
			Bind();
			if (SceneManager.GetActiveScene().name == "ScenarioEditor")
			{
				OnScenarioEditorModelInstance();
			}
			else
			{
				OnScenarioMainModelInstance();
			}
		}

		/// <summary>
		/// Marks the home tutorial as playing a scenario, and registers the cleanup that clears
		/// its playing flags.
		/// </summary>
		private void SetPlayingScenario()
		{
			HomeModel homeModel = SceneModel?.FindModel<HomeModel>();
			if (homeModel != null)
			{
				homeModel.TutorialModel.IsPlayingScenario = true;
			}
			// Registered on each call. ContinuousPlayRest runs the chain first, clearing both
			// flags, then calls this again to set IsPlayingScenario back to true; the captured
			// homeModel is the one the flags were set on.
			SetDispose(delegate
			{
				if (homeModel != null)
				{
					homeModel.TutorialModel.IsPlayingScenario = false;
					homeModel.TutorialModel.IsPlayingTutorial = false;
				}
			});
		}

		/// <summary>
		/// Binds input, then, outside tutorials, subscribes to the exception handler's event stream
		/// so the first reported event hides the parent dialog. The subscription disposes itself on
		/// that first event and is also tied to this component's lifetime.
		/// </summary>
		private void Bind()
		{
			CommonInputModel inputModel = SceneModel?.FindModel<CommonInputModel>();
			BindInputManager(inputModel);
			if (!ScenarioPlayerManager.IsUiTutorial && !ScenarioPlayerManager.IsTutorial)
			{
				IDisposable scenarioPlayStream = null;
				scenarioPlayStream = SingletonMonoBehaviour<ExceptionHandler>.Instance.OnEventOccurs.Subscribe(delegate
				{
					scenarioPlayStream?.Dispose();
					scenarioPlayStream = null;
					_parentDialog?.Hide();
				}).AddTo(this);
			}
		}

		/// <summary>
		/// Does nothing without a CommonInputModel. Every handler goes through InvokeInputAction,
		/// so an input arriving right after an Auto or Skip button click is dropped once.
		/// </summary>
		private void BindInputManager(CommonInputModel inputModel)
		{
			if (inputModel == null)
			{
				return;
			}
			ScenarioInputManager inputManager = new ScenarioInputManager(inputModel);
			SetDispose(delegate
			{
				inputManager?.Release();
				inputManager = null;
			});
			// The left and right mouse handlers pass empty actions, so their only effect is
			// consuming isPressButtonFlag.
			inputManager.OnMouseButtonLeft = delegate
			{
				InvokeInputAction(delegate
				{
				});
			};
			inputManager.OnMouseButtonRight = delegate
			{
				InvokeInputAction(delegate
				{
				});
			};
			// Opens the log on a wheel event with isDown true, under these conditions: outside the
			// UI tutorial, while a command exists, while the message cannot be advanced, when the
			// model allows the log and when the Log button is shown. An already open log is left
			// as is.
			inputManager.OnMouseWheelUp = delegate(bool isDown)
			{
				if (ScenarioPlayerManager.IsUiTutorial || _scenarioMainModel?.Command == null)
				{
					return;
				}
				InvokeInputAction(delegate
				{
					if (isDown)
					{
						if (_scenarioMainMessageWindowPanel.CanProceedMessage || !_scenarioMainModel.CanVisibleLogPanel || _scenarioMainButtonPanel?.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).gameObject.activeSelf == false)
						{
							return;
						}
						if (_scenarioMainLogPanel?.gameObject.activeSelf == false)
						{
							// Pausing before activation means the log panel's enable handler sees
							// isPaused and does not pause again.
							OnPauseScenario();
							_scenarioMainLogPanel?.gameObject.SetActive(true);
						}
					}
				});
			};
			// Enter advances the scenario on press; presses are ignored while the log is visible.
			inputManager.OnPushEnter = delegate(bool isDown)
			{
				InvokeInputAction(delegate
				{
					if (IsVisibleLog && isDown)
					{
						return;
					}
					if (isDown)
					{
						_scenarioMainModel.Click();
					}
				});
			};
			// Ctrl acts as hold-to-skip: press turns skip on, release turns it off. Only presses
			// are ignored while the log is open, so a release still clears skip and resets the
			// Skip button image.
			inputManager.OnPushControl = delegate(bool isDown)
			{
				InvokeInputAction(delegate
				{
					if (IsVisibleLog && isDown)
					{
						return;
					}
					_scenarioMainButtonPanel.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Skip, isDown);
					_scenarioMainModel.IsSkip = isDown;
				});
			};
			inputManager.Bind();
		}

		/// <summary>
		/// Does nothing in the ScenarioEditor scene. Both speeds map a 0 to 100 option onto 0.08
		/// down to 0: option 0 gives 0.08, 50 gives 0.04, 100 gives 0. Auto play is reset only when
		/// isInit is true, so reapplying options after the option dialog keeps the current auto
		/// state.
		/// </summary>
		private void SetScenarioOption(bool isInit = false)
		{
			if (SceneManager.GetActiveScene().name != "ScenarioEditor")
			{
				PlayerOption option = OptionService.Instance.OptionData;
				if (option != null && _scenarioMainModel != null)
				{
					SingletonMonoBehaviour<AudioManager>.Instance.SetVolume(option);
					SingletonMonoBehaviour<VoiceManager>.Instance.SetVolume(option);
					float maxMessageSpeed = 0.08f;
					_scenarioMainModel.MessageSpeed = maxMessageSpeed - maxMessageSpeed * ((float)option.MessageSpeed / 100f);
					_scenarioMainModel.AutoMessageSpeed = maxMessageSpeed - maxMessageSpeed * ((float)option.AutoMessageSpeed / 100f);
					_scenarioMainModel.IsAutoPlayVoice = option.IsWaitingVoiceInAutoMode;
					_scenarioMainModel.IsContinuedAutoModeAfterChoices = option.IsContinuedAutoModeAfterChoices;
					// With an active tutorial, auto play starts off; otherwise it follows the
					// continue-auto-after-choices option.
					if (isInit && !ScenarioPlayerManager.IsUiTutorial)
					{
						if (TutorialInfo.Instance.IsTutorialActive())
						{
							_scenarioMainModel.IsAutoPlay = false;
						}
						else
						{
							_scenarioMainModel.IsAutoPlay = _scenarioMainModel.IsContinuedAutoModeAfterChoices;
						}
					}
					// The percentage maps to 0..1, so 80 becomes 0.8.
					float opacity = (float)option.MessageWindowOpacity / 100f;
					_scenarioMainModel.SetMessageWindowImageOpacity(opacity);
				}
				else
				{
					GeLogger.Warning("Scenario OptionService is null.");
				}
			}
		}

		/// <summary>
		/// Hands the deployed panels and callbacks to the model for normal play; the panels and
		/// sortingLayerUIRoot must already exist.
		/// </summary>
		private void OnScenarioMainModelInstance()
		{
			if (_scenarioMainModel == null)
			{
				_scenarioMainModel = new ScenarioMainModel();
			}
			Canvas canvas = base.transform.parent.GetComponent<Canvas>();
			Canvas uiRootCanvas = sortingLayerUIRoot.GetComponent<Canvas>();
			// The model gets both the dialog's own canvas and the ScenarioUI canvas.
			_scenarioMainModel.ScenarioDialogCanvases = new List<Canvas>
			{
				canvas,
				uiRootCanvas
			};
			// Lets the choices panel enable or disable the Close button.
			_scenarioMainChoicesPanel.ChangeCloseButtonEnable = delegate(bool isEnabled)
			{
				if (_scenarioMainButtonPanel != null && _scenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Close) != null)
				{
					_scenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Close).Button.interactable = isEnabled;
				}
			};
			_scenarioMainModel.TutorialFocusArrow = tutorialFocusArrow;
			_scenarioMainModel.SceneModel = SceneModel;
			_scenarioMainModel.AgeMode = "r18";
			// Shows at most one yes/no dialog at a time; a request while one is open is ignored.
			// Playback pauses while it is shown, and cancel, a dimmer click or yes each unpause,
			// remove and hide it. The combined handlers run after any the sender already had.
			_scenarioMainModel.OnShowYesNoDialog = async delegate(ScenarioYesNoDialog.ShowParameterType sender)
			{
				if (_scenarioYesNoDialogCache == null)
				{
					OnPauseScenario();
					_scenarioYesNoDialogCache = await DialogComponentBase<ScenarioYesNoDialog.ShowParameterType>.DeployAsDialog<ScenarioYesNoDialog>(scenarioYesNoDialogPrefab, this);
					Action cancel = delegate
					{
						OnUnPauseScenario();
						OnRemoveDeployableYesNoDialog();
						_scenarioYesNoDialogCache?.Hide();
						_scenarioYesNoDialogCache = null;
					};
					ScenarioYesNoDialog.ShowParameterType showParameterType = sender;
					showParameterType.OnClickCancel = (Action)Delegate.Combine(showParameterType.OnClickCancel, cancel);
					_scenarioYesNoDialogCache.Dimmer.Button.OnClickNoSe(delegate
					{
						cancel?.Invoke();
					});
					showParameterType.OnClickYes = (Action)Delegate.Combine(showParameterType.OnClickYes, (Action)delegate
					{
						OnUnPauseScenario();
						OnRemoveDeployableYesNoDialog();
						_scenarioYesNoDialogCache?.Hide();
						_scenarioYesNoDialogCache = null;
					});
					_scenarioYesNoDialogCache.Show(sender);
				}
			};
			// Without IsBackSceneFlag and with a target scene, this loads that scene and then
			// fires OnScenarioEnd once. Otherwise it moves on through IsContinuousPlay, which
			// starts the next queued scenario or ends.
			_scenarioMainModel.OnSceneFlag = async delegate(SceneFlag? scene)
			{
				if (!IsBackSceneFlag && scene.HasValue)
				{
					await SceneModel.Loader.Load(scene.Value);
					OnScenarioEnd?.Invoke();
					OnScenarioEnd = null;
				}
				else
				{
					IsContinuousPlay();
				}
			};
			// Only stores the parameters; the scenario skip button shows them.
			_scenarioMainModel.OnShowSkipDialog = delegate(ScenarioYesNoDialog.ShowParameterType sender)
			{
				scenarioYesNoData = sender;
			};
			_scenarioMainModel.ScenarioCanvas = GetParentCanvas(base.transform);
			_scenarioMainModel.ScenarioMainFadePanel = _scenarioMainFadePanel;
			_scenarioMainModel.ScenarioMainLogPanel = _scenarioMainLogPanel;
			_scenarioMainModel.ScenarioMainMessageWindowPanel = _scenarioMainMessageWindowPanel;
			_scenarioMainModel.ScenarioMainBackGroundPanel = _scenarioMainBackgroundPanel;
			_scenarioMainModel.ScenarioMainCutinPanel = _scenarioMainCutinPanel;
			_scenarioMainModel.ScenarioMainEmotePlayer = _scenarioMainEmotePlayer;
			_scenarioMainModel.ScenarioMainChoicesPanel = _scenarioMainChoicesPanel;
			_scenarioMainModel.ScenarioMainCharacterStandPanel = _scenarioMainCharacterStandPanel;
			_scenarioMainModel.ScenarioMainButtonPanel = _scenarioMainButtonPanel;
			_scenarioMainModel.UIBlock = uiBlock;
			_scenarioMainModel.OnHide = delegate
			{
				_parentDialog.Hide();
			};
			if (ScenarioPlayerManager.IsUiTutorial)
			{
				buttonPanelManager.HideFooterButtons();
			}
			// Moves the dialog's grandparent to the end of its siblings so it draws above them.
			base.transform.parent.parent.SetAsLastSibling();
			// In battle the ScenarioSkip and Log buttons are hidden. The model's battle state is
			// set to Show now and again each time the battle enters Standby. The command layer is
			// reset to None now and whenever the tutorial reports a command shown.
			bool isBattle = SceneModel.Loader.CurrentScene == SceneFlag.Battle;
			ScenarioButtonPanel buttonPanel = _scenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.ScenarioSkip);
			buttonPanel?.gameObject?.SetActive(!isBattle);
			_scenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).gameObject.SetActive(!isBattle);
			if (isBattle)
			{
				BattleModel battleModel = SceneModel.FindModel<BattleModel>();
				IDisposable battleReadyStream = battleModel.OnState.Where((BattleLogicState state) => state == BattleLogicState.Standby).Subscribe(delegate
				{
					_scenarioMainModel.BattleState = BattleModelLogicState.Show;
				});
				IDisposable stream = battleModel?.Tutorial?.OnCommandShown?.Subscribe(delegate
				{
					// Unity's overloaded == treats a destroyed battle model as null, so the
					// callback does nothing once it is gone.
					if (!(battleModel == null) && !(battleModel.gameObject == null))
					{
						battleModel?.Tutorial?.SetBattleCommandLayer(BattleCommandLayer.State.None);
					}
				}).AddTo(this).AddTo(battleModel);
				battleModel?.Tutorial?.SetBattleCommandLayer(BattleCommandLayer.State.None);
				_scenarioMainModel.BattleState = BattleModelLogicState.Show;
				// Both subscriptions are disposed with the rest of the dispose chain.
				SetDispose(delegate
				{
					battleReadyStream?.Dispose();
					battleReadyStream = null;
					stream?.Dispose();
					stream = null;
				});
			}
			if (TutorialInfo.Instance.IsTutorialActive())
			{
				HomeModel homeModel = SceneModel.FindModel<HomeModel>();
				if (homeModel != null)
				{
					homeModel.TutorialModel.IsPlayingTutorial = true;
				}
				// A missing next step becomes -1, so it never hides the buttons. Step 6 or above
				// hides the ScenarioSkip and Log buttons: step 6 hides them, step 5 keeps them.
				int? nextStepNumber = TutorialInfo.Instance.GetNextTutorial()?.StepNumber;
				int stepNumber = nextStepNumber.GetValueOrDefault();
				if (!nextStepNumber.HasValue)
				{
					stepNumber = -1;
				}
				if (stepNumber >= 6)
				{
					buttonPanel?.gameObject?.SetActive(false);
					_scenarioMainButtonPanel.GetButtonPanel(ScenarioMainButtonPanel.ButtonPanelType.Log).gameObject.SetActive(false);
				}
			}
			// Blocking is forwarded to the scene view when a scene model exists.
			_scenarioMainModel.OnShowBlock = delegate(bool isBlocked)
			{
				if (SceneModel != null)
				{
					SceneModel.View.Block = isBlocked;
				}
			};
		}

		/// <summary>
		/// Saves auto and skip, switches both off, pauses voice and freezes scenario time by
		/// setting its scale to 0. A second call before unpausing would save the already false
		/// flags, which is why the log panel checks isPaused.
		/// </summary>
		private void OnPauseScenario()
		{
			isPaused = true;
			isSkip = _scenarioMainModel.IsSkip;
			_scenarioMainModel.IsSkip = false;
			prevAutoFlag = _scenarioMainModel.IsAutoPlay;
			_scenarioMainModel.IsAutoPlay = false;
			SingletonMonoBehaviour<VoiceManager>.Instance.PauseVoice();
			TimeNode.Scenario.Scale = 0f;
		}

		/// <summary>
		/// Restores the saved auto and skip flags when a model exists, resumes voice and sets
		/// scenario time back to 1. It does not check isPaused, so it can run more than once.
		/// </summary>
		private void OnUnPauseScenario()
		{
			isPaused = false;
			SingletonMonoBehaviour<VoiceManager>.Instance.UnPauseVoice();
			if (_scenarioMainModel != null)
			{
				_scenarioMainModel.IsAutoPlay = prevAutoFlag;
				_scenarioMainModel.IsSkip = isSkip;
			}
			TimeNode.Scenario.Scale = 1f;
		}

		/// <summary>
		/// Creates the cut-in canvas once under the object named SceneView, or at the scene root if
		/// none is found, and registers its destruction.
		/// </summary>
		private void OnInstantiateCutinCanvas(SceneModel model)
		{
			if (_scenarioCutinCanvas == null)
			{
				GameObject gameObject = GameObject.Find("SceneView");
				_scenarioCutinCanvas = UnityEngine.Object.Instantiate(scenarioCutinCanvasPrefab, gameObject?.transform);
				SetDispose(delegate
				{
					if (!(_scenarioCutinCanvas == null))
					{
						UnityEngine.Object.Destroy(_scenarioCutinCanvas.gameObject);
						_scenarioCutinCanvas = null;
					}
				});
			}
		}

		/// <summary>
		/// Creates the emote player once under the CharacterGroup or 2-CharacterGroup object. When
		/// neither exists, it is created at the root and assigned to the character group through
		/// the scene world. It is destroyed in OnPanelUndeploy and ContinuousPlayRest, not through
		/// the dispose chain.
		/// </summary>
		private void OnInstantiateEmotePlayer(SceneModel model)
		{
			if (_scenarioMainEmotePlayer == null)
			{
				Transform transform = GameObject.Find("CharacterGroup")?.transform;
				if (transform == null)
				{
					transform = GameObject.Find("2-CharacterGroup")?.transform;
				}
				_scenarioMainEmotePlayer = UnityEngine.Object.Instantiate(scenarioMainEmotePlayerPrefab, transform);
				_scenarioMainEmotePlayer.Initialize();
				_scenarioMainEmotePlayer.ScenarioMainDialogPanel = this;
				if (transform == null)
				{
					model.World.SetGroup(_scenarioMainEmotePlayer.transform, SceneWorld.Group.Character);
				}
			}
		}

		/// <summary>
		/// Deploys the background once and moves it first among its siblings so it draws behind
		/// them.
		/// </summary>
		private async Task OnDeployBackgroundPanel()
		{
			if (_scenarioMainBackgroundPanel == null)
			{
				_scenarioMainBackgroundPanel = await scenarioMainBackgroundPanelPrefab.Deploy<ScenarioMainBackgroundPanel>(scenarioMainBackgroundPanelPrefab, this, new LayoutOption());
				SetDispose(delegate
				{
					_scenarioMainBackgroundPanel = null;
				});
			}
			_scenarioMainBackgroundPanel.transform.SetAsFirstSibling();
		}

		/// <summary>
		/// Deploys under sortingLayerCharacterRoot; stands are hidden on every call, including when
		/// the panel is reused.
		/// </summary>
		private async Task OnDeployCharacterStandPanel()
		{
			if (_scenarioMainCharacterStandPanel == null)
			{
				_scenarioMainCharacterStandPanel = await scenarioMainCharacterStandPanelPrefab.Deploy<ScenarioMainCharacterStandPanel>(scenarioMainCharacterStandPanelPrefab, this, new LayoutOption(), sortingLayerCharacterRoot);
				SetDispose(delegate
				{
					_scenarioMainCharacterStandPanel = null;
				});
			}
			_scenarioMainCharacterStandPanel.HideAllStand();
		}

		private async Task OnDeployFadePanel()
		{
			if (_scenarioMainFadePanel == null)
			{
				_scenarioMainFadePanel = await scenarioMainFadePanelPrefab.Deploy<ScenarioMainFadePanel>(scenarioMainFadePanelPrefab, this, new LayoutOption(), sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainFadePanel = null;
				});
			}
		}

		/// <summary>
		/// Handlers are assigned on every call. A click on the message window turns off auto and
		/// skip, resets their button images and advances. The button panel is null-checked because
		/// it deploys after this panel.
		/// </summary>
		private async Task OnDeployMessageWindowPanel()
		{
			if (_scenarioMainMessageWindowPanel == null)
			{
				_scenarioMainMessageWindowPanel = await scenarioMainMessageWindowPanelPrefab.Deploy<ScenarioMainMessageWindowPanel>(scenarioMainMessageWindowPanelPrefab, this, new LayoutOption(), sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainMessageWindowPanel = null;
				});
			}
			_scenarioMainMessageWindowPanel.OnClick = delegate
			{
				_scenarioMainButtonPanel?.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Skip, false);
				_scenarioMainButtonPanel?.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Auto, false);
				_scenarioMainModel.IsAutoPlay = false;
				_scenarioMainModel.IsSkip = false;
				_scenarioMainModel.Click();
			};
			// When the window is shown again, its paused coroutine resumes and, outside the UI
			// tutorial, the footer buttons return.
			_scenarioMainMessageWindowPanel.OnShowMessageWindow = delegate(bool isShown)
			{
				if (isShown)
				{
					_scenarioMainMessageWindowPanel.OnUnPauseCoroutine();
					if (!ScenarioPlayerManager.IsUiTutorial)
					{
						buttonPanelManager.VisibleFooterButtons();
					}
				}
			};
			// When the message window completes, the running command moves to its next state.
			_scenarioMainMessageWindowPanel.OnComplete = delegate
			{
				EndScenario();
			};
		}

		/// <summary>
		/// Only a command in the Running state is advanced, so a completion arriving in any other
		/// state is ignored.
		/// </summary>
		private void EndScenario()
		{
			if (_scenarioMainModel?.Command?.state == ScenarioCommand.State.Running)
			{
				_scenarioMainModel.Command.ToNextState();
			}
		}

		private async Task OnDeployCutinPanel()
		{
			if (_scenarioMainCutinPanel == null)
			{
				_scenarioMainCutinPanel = await scenarioMainCutinPanelPrefab.Deploy<ScenarioMainCutinPanel>(scenarioMainCutinPanelPrefab, this, new LayoutOption(), sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainCutinPanel = null;
				});
			}
			_scenarioMainCutinPanel.HideAllCutinPanel();
		}

		private async Task OnDeployChoicesPanel()
		{
			if (_scenarioMainChoicesPanel == null)
			{
				_scenarioMainChoicesPanel = await scenarioMainChoicesPanelPrefab.Deploy<ScenarioMainChoicesPanel>(scenarioMainChoicesPanelPrefab, this, new LayoutOption(), sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainChoicesPanel = null;
				});
			}
		}

		/// <summary>
		/// Creates a new button manager on every call, even when the panel is reused, and registers
		/// its release. Auto and Skip clicks set isPressButtonFlag. Close toggles the message
		/// window and sets the Close image to the window's hidden state. Log and Option pause
		/// before opening.
		/// </summary>
		private async Task OnDeployButtonPanel()
		{
			buttonPanelManager = new ScenarioMainButtonManager(_scenarioMainModel);
			SetDispose(delegate
			{
				buttonPanelManager?.Release();
				buttonPanelManager = null;
			});
			if (_scenarioMainButtonPanel == null)
			{
				_scenarioMainButtonPanel = await buttonPanelManager.OnDeployButtonPanel(scenarioMainButtonPanelPrefab, this, sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainButtonPanel = null;
				});
			}
			buttonPanelManager.OnClickAuto = delegate
			{
				isPressButtonFlag = true;
			};
			buttonPanelManager.OnClickSkip = delegate
			{
				isPressButtonFlag = true;
			};
			buttonPanelManager.OnClickClose = delegate
			{
				_scenarioMainMessageWindowPanel.ShowMessageWindow(delegate(bool isShown)
				{
					_scenarioMainButtonPanel.OnChangeImageButton(ScenarioMainButtonPanel.ButtonPanelType.Close, !isShown);
				});
			};
			buttonPanelManager.OnClickLog = delegate
			{
				OnPauseScenario();
				_scenarioMainLogPanel?.gameObject.SetActive(true);
			};
			buttonPanelManager.OnClickOption = delegate
			{
				OnPauseScenario();
				SceneModel.View.ShowDialog(new OptionDialogArgs());
			};
			// When the option dialog closes, options are reapplied without isInit, so auto play
			// keeps its restored state, and playback resumes.
			SceneModel?.View.OnHideDialog.Where((SceneViewModel.DialogArgs arg) => arg.args is OptionDialogArgs).Subscribe(delegate(SceneViewModel.DialogArgs a)
			{
				SetScenarioOption();
				OnUnPauseScenario();
			}).AddTo(this)
				.AddTo(Disposables);
			// Opens the skip confirmation only when no yes/no dialog is shown. Without
			// model-supplied parameters, a default dialog is built whose handlers also clear
			// scenarioYesNoData; its Yes runs the model's OnSkipEpisode when set, otherwise
			// IsContinuousPlay. With model-supplied parameters, an unpause-and-hide step is
			// appended to their cancel handler.
			buttonPanelManager.OnClickScenarioSkip = async delegate
			{
				if (!(_scenarioYesNoDialogCache != null))
				{
					OnPauseScenario();
					_scenarioYesNoDialogCache = await DialogComponentBase<ScenarioYesNoDialog.ShowParameterType>.DeployAsDialog<ScenarioYesNoDialog>(scenarioYesNoDialogPrefab, this, null, sortingLayerUIRoot);
					if (scenarioYesNoData == null)
					{
						scenarioYesNoData = new ScenarioYesNoDialog.ShowParameterType
						{
							TitleText = "確認",
							DescriptionText = ScenarioConfig.SummaryDefaultDescription,
							OnClickCancel = delegate
							{
								OnRemoveDeployableYesNoDialog();
								OnUnPauseScenario();
								_scenarioYesNoDialogCache?.Hide();
								_scenarioYesNoDialogCache = null;
								scenarioYesNoData = null;
							},
							OnClickYes = delegate
							{
								OnRemoveDeployableYesNoDialog();
								OnUnPauseScenario();
								if (_scenarioMainModel.OnSkipEpisode == null)
								{
									IsContinuousPlay();
								}
								else
								{
									_scenarioMainModel.OnSkipEpisode();
								}
								_scenarioYesNoDialogCache?.Hide();
								_scenarioYesNoDialogCache = null;
								scenarioYesNoData = null;
							},
							IsVisibleDescriptionFrame = true
						};
					}
					else
					{
						ScenarioYesNoDialog.ShowParameterType showParameterType = scenarioYesNoData;
						showParameterType.OnClickCancel = (Action)Delegate.Combine(showParameterType.OnClickCancel, (Action)delegate
						{
							OnUnPauseScenario();
							_scenarioYesNoDialogCache?.Hide();
							_scenarioYesNoDialogCache = null;
						});
					}
					// A dimmer click closes the dialog the same way cancel does.
					_scenarioYesNoDialogCache.Dimmer.Button.OnClickNoSe(delegate
					{
						OnRemoveDeployableYesNoDialog();
						OnUnPauseScenario();
						_scenarioYesNoDialogCache?.Hide();
						_scenarioYesNoDialogCache = null;
					});
					_scenarioYesNoDialogCache.Show(scenarioYesNoData);
				}
			};
			// Clicking the message window blocker shows or hides the footer buttons to match
			// whether the message window root is active.
			_scenarioMainMessageWindowPanel.Blocker.OnClickAsObservable().Subscribe(delegate(Unit _)
			{
				if (_scenarioMainMessageWindowPanel.messageWindowRootActive)
				{
					buttonPanelManager.VisibleFooterButtons();
				}
				else
				{
					buttonPanelManager.HideFooterButtons();
				}
			});
		}

		/// <summary>
		/// Removes the yes/no dialog from DeployedComponents when it is listed there; callers do
		/// this before hiding it.
		/// </summary>
		private void OnRemoveDeployableYesNoDialog()
		{
			if (!(_scenarioYesNoDialogCache == null) && DeployedComponents.Contains(_scenarioYesNoDialogCache))
			{
				DeployedComponents.Remove(_scenarioYesNoDialogCache);
			}
		}

		/// <summary>
		/// The log starts hidden and is deactivated before the enable and disable subscriptions
		/// exist, so that first deactivation does not unpause. Afterwards, enabling it pauses
		/// unless already paused, and disabling it unpauses; Back unpauses and hides it.
		/// </summary>
		private async Task OnDeployLogPanel()
		{
			if (_scenarioMainLogPanel == null)
			{
				_scenarioMainLogPanel = await scenarioMainLogPanelPrefab.Deploy<ScenarioMainLogPanel>(scenarioMainLogPanelPrefab, this, new LayoutOption(), sortingLayerUIRoot);
				SetDispose(delegate
				{
					_scenarioMainLogPanel = null;
				});
			}
			_scenarioMainLogPanel.OnClickBack = delegate
			{
				OnUnPauseScenario();
				_scenarioMainLogPanel.gameObject.SetActive(false);
			};
			_scenarioMainLogPanel.gameObject.SetActive(false);
			_scenarioMainLogPanel.OnEnableAsObservable().Subscribe(delegate
			{
				if (!isPaused)
				{
					OnPauseScenario();
				}
			}).AddTo(this)
				.AddTo(Disposables);
			_scenarioMainLogPanel.OnDisableAsObservable().Subscribe(delegate
			{
				OnUnPauseScenario();
			}).AddTo(this)
				.AddTo(Disposables);
		}

		/// <summary>
		/// Returns the first Canvas on t or its ancestors, or null when none has one.
		/// </summary>
		private Canvas GetParentCanvas(Transform t)
		{
			Canvas canvas = t.GetComponent<Canvas>();
			if (canvas != null)
			{
				return canvas;
			}
			if (t.parent != null)
			{
				return GetParentCanvas(t.parent);
			}
			return null;
		}

		/// <summary>
		/// Consumes isPressButtonFlag: if it is set, this clears it and drops act; otherwise it
		/// runs act. For example, an Auto click sets the flag, the next mouse or key callback is
		/// dropped, and the one after it runs.
		/// </summary>
		private void InvokeInputAction(Action act)
		{
			if (isPressButtonFlag)
			{
				isPressButtonFlag = false;
			}
			else
			{
				if (act != null)
				{
					act();
				}
			}
		}

		/// <summary>
		/// Runs and clears the dispose chain, and hides the yes/no and option dialogs. It then
		/// destroys the emote player, clears the model's and the emote manager's caches and drops
		/// the model.
		/// </summary>
		protected override void OnPanelUndeploy()
		{
			onDispose?.Invoke();
			onDispose = null;
			OnScenarioEnd = null;
			_scenarioYesNoDialogCache?.Hide();
			_scenarioYesNoDialogCache = null;
			onShowBattleMapLayer?.Invoke(true);
			onShowBattleMapLayer = null;
			SceneModel.View.HideDialog(new OptionDialogArgs());
			if (_scenarioMainEmotePlayer != null)
			{
				_scenarioMainEmotePlayer.OnResetData();
				UnityEngine.Object.Destroy(_scenarioMainEmotePlayer.gameObject);
				_scenarioMainEmotePlayer = null;
			}
			_scenarioMainModel?.ClearChache();
			SingletonMonoBehaviour<UnitEmoteType2Manager>.Instance.ClearCache();
			_scenarioMainModel = null;
		}

		/// <summary>
		/// Resets the panels and applies options as at first start. It then plays the first queued
		/// id, removes it and returns it; the list must not be empty. With [a, b] it plays a,
		/// returns a and leaves [b].
		/// </summary>
		public async Task<string> ContinuousPlay()
		{
			await ContinuousPlayRest();
			SetScenarioOption(true);
			_scenarioMainModel.IsDenialSystem = IsDenialSystem;
			_scenarioMainModel?.PlayScenario(scenarioResourceIdList[0]);
			string result = scenarioResourceIdList[0];
			scenarioResourceIdList.RemoveAt(0);
			return result;
		}

		/// <summary>
		/// With no queued ids, the end callback fires once. Otherwise playback pauses and
		/// OnContinuousPlay fires once; ContinuousPlayRest later restores it from
		/// OnSaveContinuousPlay.
		/// </summary>
		private void IsContinuousPlay()
		{
			if (scenarioResourceIdList == null || scenarioResourceIdList.Count == 0)
			{
				OnScenarioEnd?.Invoke();
				OnScenarioEnd = null;
			}
			else
			{
				OnPauseScenario();
				OnContinuousPlay?.Invoke();
				OnContinuousPlay = null;
			}
		}

		/// <summary>
		/// Tears down the current run and rebuilds it in the same deploy order as OnPanelDeploy.
		/// Running the dispose chain nulls the panel fields, so each OnDeploy creates new instances
		/// after the old objects are destroyed. A fresh model replaces the old one only when one
		/// existed, and normal-play wiring is used, never the editor form.
		/// </summary>
		private async Task ContinuousPlayRest()
		{
			OnRemoveDeployableYesNoDialog();
			_scenarioYesNoDialogCache?.Hide();
			_scenarioYesNoDialogCache = null;
			OnUnPauseScenario();
			onDispose?.Invoke();
			onDispose = null;
			// Re-marks the tutorial as playing, since the dispose chain just cleared that flag.
			SetPlayingScenario();
			if (_scenarioMainEmotePlayer != null)
			{
				_scenarioMainEmotePlayer.OnResetData();
				UnityEngine.Object.Destroy(_scenarioMainEmotePlayer.gameObject);
				_scenarioMainEmotePlayer = null;
			}
			// Only children carrying a background panel are destroyed here; other children under
			// this transform stay.
			foreach (Transform child in base.transform)
			{
				if (child.gameObject.GetComponent<ScenarioMainBackgroundPanel>() != null)
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			foreach (Transform child in sortingLayerCharacterRoot)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
			_scenarioMainModel?.ClearChache();
			SingletonMonoBehaviour<UnitEmoteType2Manager>.Instance.ClearCache();
			// sortingLayerUIRoot itself is kept and reused by the redeploys below.
			foreach (Transform child in sortingLayerUIRoot.transform)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
			if (_scenarioMainModel != null)
			{
				_scenarioMainModel = null;
				_scenarioMainModel = new ScenarioMainModel();
				_scenarioMainModel.RootDeployer = base.Deployer;
			}
			OnInstantiateEmotePlayer(deployerSceneModel);
			await OnDeployBackgroundPanel();
			await OnDeployCharacterStandPanel();
			await OnDeployFadePanel();
			await OnDeployMessageWindowPanel();
			await OnDeployCutinPanel();
			await OnDeployChoicesPanel();
			await OnDeployButtonPanel();
			await OnDeployLogPanel();
			Bind();
			OnScenarioMainModelInstance();
			// Re-arms the continuous-play callback that IsContinuousPlay cleared.
			OnContinuousPlay = OnSaveContinuousPlay;
		}

		/// <summary>
		/// Editor wiring uses the same yes/no handling, skip parameters and panel hand-off as
		/// normal play. It has no scene-change, hide, blocking, battle or tutorial handling, and
		/// sets a fixed message window opacity of 0.5.
		/// </summary>
		private void OnScenarioEditorModelInstance()
		{
			_scenarioMainModel.AgeMode = "r18";
			_scenarioMainModel.OnShowYesNoDialog = async delegate(ScenarioYesNoDialog.ShowParameterType sender)
			{
				if (_scenarioYesNoDialogCache == null)
				{
					OnPauseScenario();
					_scenarioYesNoDialogCache = await DialogComponentBase<ScenarioYesNoDialog.ShowParameterType>.DeployAsDialog<ScenarioYesNoDialog>(scenarioYesNoDialogPrefab, this);
					ScenarioYesNoDialog.ShowParameterType showParameterType = sender;
					showParameterType.OnClickCancel = (Action)Delegate.Combine(showParameterType.OnClickCancel, (Action)delegate
					{
						OnUnPauseScenario();
						OnRemoveDeployableYesNoDialog();
						_scenarioYesNoDialogCache.Hide();
						_scenarioYesNoDialogCache = null;
					});
					showParameterType.OnClickYes = (Action)Delegate.Combine(showParameterType.OnClickYes, (Action)delegate
					{
						OnUnPauseScenario();
						OnRemoveDeployableYesNoDialog();
						_scenarioYesNoDialogCache.Hide();
						_scenarioYesNoDialogCache = null;
					});
					_scenarioYesNoDialogCache.Show(sender);
				}
			};
			_scenarioMainModel.OnShowSkipDialog = delegate(ScenarioYesNoDialog.ShowParameterType sender)
			{
				scenarioYesNoData = sender;
			};
			_scenarioMainModel.ScenarioCanvas = GetParentCanvas(base.transform);
			_scenarioMainModel.ScenarioMainFadePanel = _scenarioMainFadePanel;
			_scenarioMainModel.ScenarioMainLogPanel = _scenarioMainLogPanel;
			_scenarioMainModel.ScenarioMainMessageWindowPanel = _scenarioMainMessageWindowPanel;
			_scenarioMainModel.ScenarioMainBackGroundPanel = _scenarioMainBackgroundPanel;
			_scenarioMainModel.ScenarioMainCutinPanel = _scenarioMainCutinPanel;
			_scenarioMainModel.ScenarioMainEmotePlayer = _scenarioMainEmotePlayer;
			_scenarioMainModel.ScenarioMainChoicesPanel = _scenarioMainChoicesPanel;
			_scenarioMainModel.ScenarioMainCharacterStandPanel = _scenarioMainCharacterStandPanel;
			_scenarioMainModel.ScenarioMainButtonPanel = _scenarioMainButtonPanel;
			_scenarioMainModel.ScenarioMainMessageWindowPanel.SetMessageWindowImageOpacity(0.5f);
		}
    }
}
