/*
 * Drives the fishing screen's main panel. OnDeploy must run before InitializeAsync: it creates the
 * log list, the spine world, the animation panel, the newcomer panel and the gacha result dialog,
 * and InitializeAsync's handlers use them. InitializeAsync loads the angler character, wires every
 * button, and subscribes to FishingModel streams. Those subscriptions carry a cast from the start
 * button through the model's OnStartFishing and the FishingAnimation coroutine, then to
 * OnCompleted and OnCatchFish, which picks the result dialog. Update polls the shared
 * FishingAnimation state each frame to toggle the blockers and the start, hit, cancel and battle
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;
using UniRx;

using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Item;
using static GeServerAgent.Model.Service.FishService;
using static Gemini.ParagraphLayout;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.Define;
using Gemini.Gacha;
using Gemini.Scenario;
using Gemini.Fishing;
using Gemini.Fishing.Animation;
using Gemini.Config;
using Gemini.Resource.Cache;
using Gemini.Tutorial;
using System.Collections;

namespace Gemini
{
	public class FishingMainPanel : DeployableComponentBase
	{
		[SerializeField]
		private BoxGachaReseltAnimation boxGachaReseltAnimationPrefab = default;
		private BoxGachaReseltAnimation boxGachaReseltAnimation = default;

		[SerializeField]
		private GachaNewComerPanel GachaNewComerPanelPrefab = default;
		private GachaNewComerPanel gachaNewComerPanel = default;

		[SerializeField]
        private Button fishingNoteButton = default;
		[SerializeField]
		private Button fishingInfoButton = default;
        [SerializeField]
        private Button areaButton = default;
		[SerializeField]
		private UnityEngine.GameObject infoButtonRootObject = default;

		[SerializeField]
		private Button cookButton = default;
		[SerializeField]
		private Button craftButton = default;
		[SerializeField]
		private Button townButton = default;
		[SerializeField]
		private Button homeButton = default;
		[SerializeField]
		private UnityEngine.GameObject sceneChangeButtonRootObject = default;
        [SerializeField]
        private Text areaTitle = default;
		[SerializeField]
		private UnityEngine.GameObject fishMessage = default;
        [SerializeField]
        private Text fishMessageText = default;
		[SerializeField]
		private UnityEngine.GameObject areaTitleObject = default;
		[SerializeField]
		private Image banner = default;
		[SerializeField]
		private UnityEngine.GameObject bannerArea = default;
		[SerializeField]
		private Text fishingLv = default;
		[SerializeField]
		private Text nextLvScore = default;
		[SerializeField]
		private Slider expSlider = default;
		[SerializeField]
		private UnityEngine.GameObject lvObject = default;
		[SerializeField]
		private Image fishingBaitImage = default;
		[SerializeField]
		private Text fishingBaitName = default;
		[SerializeField]
		private Text fishingBaitQuantity = default;
		[SerializeField]
		private Button changeButton = default;
		[SerializeField]
		private UnityEngine.GameObject fishingBaitRootObject = default;

		[SerializeField]
		private Button startButton = default;
		[SerializeField]
		private UnityEngine.GameObject notStartButton = default;
		[SerializeField]
		private Button cancelButton = default;
		[SerializeField]
		private Button hitButton = default;
		[SerializeField]
		private UnityEngine.GameObject battleButton = default;

		[SerializeField]
		private UnityEngine.GameObject FishButtonObject = default;

		[SerializeField]
		private Button logButton = default;
		[SerializeField]
		private Text logOnText = default;
		[SerializeField]
		private Text logOffText = default;
		[SerializeField]
		private Button backButton = default;
		[SerializeField]
		private Image uiBlocker = default;
		[SerializeField]
		private Image footerUiBlocker = default;

		/// <summary>
		/// Each dialog below is created lazily on first use and then reused, so a null check before
		/// Show is the only creation point.
		/// </summary>
		private FishingAreaDialog _fishingAreaDialog = default;
		private FishingInformationDialog _fishingInfoDialog = default;
		private FishingBaitDialog _fishingBaitDialog = default;
		private FishingNoteDialog _fishingNoteDialog = default;
		private FishingResultDialog _fishingResultDialog = default;
		private FishingGachaResultDialog _fishingGachaResultDialog = default;

		//魚釣りアニメーション
		[SerializeField]
		private FishingAnimationPanel fishingAnimationPanelPrefab = default;
		private FishingAnimationPanel _fishingAnimationPanel = default;

		[SerializeField]
		private Image balloonImage = default;
		[SerializeField]
		private Sprite balloonStart = default;
		[SerializeField]
		private Sprite balloonBattle = default;
		[SerializeField]
		private Sprite balloonSuccess = default;
		[SerializeField]
		private Sprite balloonFailure = default;
		[SerializeField]
		private Image fishImage = default;
		[SerializeField]
		private FishingMainSpineWorld fishingMainSpineWorldPrefab = default;
		private FishingMainSpineWorld _fishingMainSpineWorld = default;
		//傾きとポジションの調整
		private const float InfoPositionY = -35f;
		/// <summary>
		/// Both Y constants replace only the local Y of their root objects, and only on screens
		/// wider than 16:9.
		/// </summary>
		private const float SceneButtonPositionY = 65f;
        /// <summary>
        /// These getters hand the panel's scene objects to the FishingAnimation created with this
        /// panel, so they must be set before that animation plays.
        /// </summary>
        public FishingAnimationPanel FishingAnimationPanel => _fishingAnimationPanel;
        public Image BalloonImage => balloonImage;
        public Sprite BalloonStart => balloonStart;
        public Sprite BalloonBattle => balloonBattle;
        public Sprite BalloonSuccess => balloonSuccess;
        public Sprite BalloonFailure => balloonFailure;
        public Image FishImage => fishImage;
        public FishingMainSpineWorld FishingMainSpineWorld => _fishingMainSpineWorld;
        private FishingAnimation _fishingAnimation = default;
		/// <summary>
		/// Set only on the non-tutorial load path; ShowResultDialog passes it on, so during the
		/// tutorial it keeps whatever value it held before.
		/// </summary>
		private long unitId = default;
		/// <summary>
		/// realTime holds the last frame's realtimeSinceStartup and timer the unscaled seconds that
		/// have built up since the balloon cycle last wrapped or reset.
		/// </summary>
		private float realTime = default;
		private float timer = default;
		private FishingLogList _fishingLogList = default;
		private int logIndex = default;
		/// <summary>
		/// Subscribing to a ReactiveProperty pushes its current value at once, so the log list
		/// starts hidden with the "on" label showing.
		/// </summary>
		private ReactiveProperty<bool> isShowLog = new ReactiveProperty<bool>(false);


		/// <summary>
		/// キャラクターの読み込み
		/// </summary>
		public async Task LoadUnitDataAsync()
		{
			// The animation object is created once per deploy and reused; OnUndeploy clears it and
			// sets it to null, so the next load builds a fresh one.
			if(_fishingAnimation == null)
			{
                _fishingAnimation = new FishingAnimation(this);
                _fishingAnimation.PlaySubFishAnimation();
            }
		
			// The tutorial always uses the fixed angler from TutorialConfig and returns early, so
			// neither unitId nor the voice line is set on this path.
			if (TutorialInfo.Instance.IsTutorialActive())
			{
				await _fishingAnimation.LoadUnitDataAsync(TutorialConfig.AnglerUnitId, TutorialConfig.AnglerVariationNo, FishingMainSpineWorld.SetSpineCharacter);
				return;
			}

			//ランダムキャラをセット
			if (OptionService.Instance.OptionData.IsEnabledRandomCharacter)
			{
				// Picks one unit from the full owned list each time the screen loads; the
				// variation number comes from the same picked unit.
				var unit = RandomUtil.Pick(UnitService.Instance.GetAllUnits());
				await _fishingAnimation.LoadUnitDataAsync((long)unit.UnitId, unit.VariationNumber, FishingMainSpineWorld.SetSpineCharacter);
				unitId = (long)unit.UnitId;
			}
			else
			{
				var homeSetting = HomeService.Instance.GetHomeSettingInfo();
				await _fishingAnimation.LoadUnitDataAsync(homeSetting.UnitId, homeSetting.VariationNumber, FishingMainSpineWorld.SetSpineCharacter);
				unitId = homeSetting.UnitId;
			}

			// The voice is keyed by the unit id as a string, using whichever id the branch above
			// stored.
			VoiceSetting voiceSetting = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.FishingSurprised);
			voiceSetting.PlayVoice();
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		private void Update()
        {
			// Measures real elapsed time instead of Time.deltaTime, so the balloon cycle is
			// unaffected by timeScale.
			var nowRealtimeSinceStartup = Time.realtimeSinceStartup;
	        float elaspedTime = nowRealtimeSinceStartup - realTime;
	        realTime = nowRealtimeSinceStartup;
			timer += elaspedTime;

			// While no animation exists or one is playing, the timer is pinned to 0. This also
			// absorbs the large first delta when realTime is still 0 before InitializeAsync sets
			// it.
			if (_fishingAnimation == null || _fishingAnimation.IsPlaying)
			{
		        timer = 0.0f;
			}
			else
            {
		        _fishingAnimation.UpdateBalloonPosition(timer);
		        // Wraps the timer, not zeroes it, to keep the overshoot: with a limit of 3 s and a
		        // timer of 3.2 s, the next cycle starts at 0.2 s.
		        if (timer >= _fishingAnimation.BalloonAnimationStartLimit)
		        {
			        timer -= _fishingAnimation.BalloonAnimationStartLimit;
		        }
			}

			if(_fishingAnimation != null)
			{
				// The blockers cover the UI only while an animation plays, so taps cannot reach
				// other controls mid-cast.
				uiBlocker?.gameObject.SetActive(_fishingAnimation.IsPlaying);
                footerUiBlocker?.gameObject.SetActive(_fishingAnimation.IsPlaying);

				var fishingModel = SceneModel?.FindModel<FishingModel>();

				// 餌を装着していない、かつ釣り餌の在庫が0の場合はボタンを非活性
				bool isEquippedBait = fishingModel.CurrentFishingBait != null && fishingModel.CurrentFishingBait.Quantity > 0;
				// Start shows only when idle with bait in stock; notStartButton shows whenever
				// bait is missing or at zero, regardless of play state.
				startButton.gameObject.SetActive(!_fishingAnimation.IsPlaying & isEquippedBait);
				notStartButton.gameObject.SetActive(!isEquippedBait);
				// Hit shows during Battle only until it has been pressed once; from then
				// battleButton takes its place, until the status returns to Wait.
				hitButton.gameObject.SetActive(_fishingAnimation.FishingStatus == FishingStatus.Battle && !_fishingAnimation.isHitClickAfter);
				cancelButton.gameObject.SetActive(_fishingAnimation.FishingStatus == FishingStatus.Wait);
				battleButton.SetActive(_fishingAnimation.FishingStatus != FishingStatus.Wait && (_fishingAnimation.isHitClickAfter || _fishingAnimation.IsPlaying));
			}
		}

		public async Task InitializeAsync()
        {
            var fishingModel = SceneModel?.FindModel<FishingModel>();
			// The banner and its area appear only while a fishing event exists; otherwise
			// bannerArea keeps whatever active state the prefab has.
			if (fishingModel.FishingEvent != null)
			{
				BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.Fishing, fishingModel.FishingEvent.BannerImageResourceId, ImageSettingBase.LoadingType.AssetBundle).LazyLoadTo(banner, true, _ =>
				{
					// In the load callback, wide screens scale each listed object by the same
					// factor and pin two roots to the fixed Y constants; bannerArea is shown on
					// every screen once the image has loaded.
					if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
					{
						float scale = ScreenUtil.GetAspectRateThanWebGL();
						bannerArea.transform.localScale *= scale;
						logButton.transform.localScale *= scale;
						sceneChangeButtonRootObject.transform.localScale *= scale;
						sceneChangeButtonRootObject.transform.localPosition = new Vector3(
							sceneChangeButtonRootObject.transform.localPosition.x, 
							SceneButtonPositionY, 
							sceneChangeButtonRootObject.transform.localPosition.z);
						lvObject.transform.localScale *= scale;
						infoButtonRootObject.transform.localScale *= scale;
						infoButtonRootObject.transform.localPosition = new Vector3(
							infoButtonRootObject.transform.localPosition.x, 
							InfoPositionY, 
							infoButtonRootObject.transform.localPosition.z);
						fishingBaitRootObject.transform.localScale *= scale;
						FishButtonObject.transform.localScale *= scale;
						areaTitleObject.transform.localScale *= scale;
					}
					bannerArea.gameObject.SetActive(true);
					
				});
			}	
        
            // Seeds realTime before the awaited load so the first Update delta after
            // initialization stays small.
            realTime = Time.realtimeSinceStartup;
			await LoadUnitDataAsync();

			fishingNoteButton.OnClick(async _ =>
			{
				if (null == _fishingNoteDialog)
				{
					_fishingNoteDialog = await FishingPagePrefabCache.Instance.DeployFishingNoteDialog(this);
				}
				_fishingNoteDialog.Show(new FishingNoteDialog.ShowParameter());
			});

			fishingInfoButton.OnClick(async _ =>
			{ 
				if (null == _fishingInfoDialog)
				{
					_fishingInfoDialog = await FishingPagePrefabCache.Instance.DeployInformationDialog(this);
				}
				_fishingInfoDialog.Show(new FishingInformationDialog.ShowParameter());
			});

			areaButton.OnClick(async _ =>
            {
                if (null == _fishingAreaDialog)
                {
                    _fishingAreaDialog = await FishingPagePrefabCache.Instance.DeployFishingAreaDialog(this);
                }
                _fishingAreaDialog.Show(new FishingAreaDialog.ShowParameter());
            });

			// One flag shared by the town, cook, craft and home handlers blocks a second scene
			// load from starting while one is still awaited.
			bool canChangeScene = true;
			townButton.OnClick(async _ =>
			{
				if (canChangeScene)
				{
					canChangeScene = false;
					await SceneModel.Loader.Load(SceneFlag.HeadQuarter);
					canChangeScene = true;
				}
			});

			cookButton.OnClick(async _ =>
			{
				if (canChangeScene)
				{
					canChangeScene = false;
					await SceneModel.Loader.Load(SceneFlag.Cook);
					canChangeScene = true;
				}
			});

			craftButton.OnClick(async _ =>
			{
				if (canChangeScene)
				{
					canChangeScene = false;
					await SceneModel.Loader.Load(SceneFlag.Craft);
					canChangeScene = true;
				}
			});

			backButton.OnClick(async _ =>
			{
				// Pops a view layer first; only when that returns false does it fall back to
				// scene-level history.
				if (!SceneModel.View.ViewLayerHistoryBack())
				{
					await SceneModel.Loader.HistoryBack();
				}
			});

            startButton.OnClick(_ => 
            {
                // An expired bait cancels the animation and stops here. Otherwise the model is
                // told to start, and the animation itself begins in the OnStartFishing
                // subscription further down.
                if (!fishingModel.CurrentFishingBait.IsShow())
                {
                    SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                    _fishingAnimation.Cancel();
                    return;
                }

                fishingModel.StartFishing();
            });

			hitButton.OnClick(async _ =>
			{
				try
				{
					// A hit pressed after the fish has already escaped is ignored and sends no
					// catch request.
					if (_fishingAnimation.IsFailure)
					{
						return;
					}

					// Set before the await so Update swaps the hit button for battleButton at
					// once, which blocks repeat taps while the request is pending.
					_fishingAnimation.isHitClickAfter = true;

					// A null result is only logged; the animation is left running with
					// isHitClickAfter already set.
					FishingResultEntity result = await FishService.Instance.CatchFish(TutorialInfo.Instance.IsTutorialActive());
					if (null == result)
					{
						GeLogger.Warning("task error");
						return;
					}

					if (result.ItemUsageState == ItemUsageState.Expired)
					{
						SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
						_fishingAnimation.Cancel();
						return;
					}

					// For gacha catches, the result dialog is shown and then deactivated, and one
					// frame passes before the box animation is created. The animation object must
					// exist here because OnCatchFish later calls ChangeLayer on it.
					if (result.GachaDrawResult != null)
					{
						_fishingGachaResultDialog.Show(new FishingGachaResultDialog.ShowParameter());
						_fishingGachaResultDialog.gameObject.SetActive(false);

						await StartCoroutine(DelayFrame());

						if (boxGachaReseltAnimation == null)
						{
							boxGachaReseltAnimation = Instantiate(boxGachaReseltAnimationPrefab);
							SceneModel.World.SetGroup(boxGachaReseltAnimation.transform, SceneWorld.Group.FrontCanvasEffect);
						}
					}
					// The callback adds the catch message to the log; boxGachaReseltAnimation may
					// still be null here when the catch has no gacha result.
					_fishingAnimation.HitSeafood(result, () =>
					{
						if(result.ItemType == ItemType.Fish)
						{
							// Record is in hundredths of a centimetre: a Record of 1234 becomes
							// 12.34 and is shown as "12.34cm".
							int length = result.Record;
							string lengthString = string.Format("{0:0.00}", length / 100f);
							fishingModel.MsgCollection.Add("<color=yellow>" + result.Name + "(" + lengthString + "cm)</color>を釣り上げた！");
						}
						else
						{
							// Gacha catches are logged under the model's gacha ticket name instead
							// of the result's own name.
							string text = result.GachaDrawResult != null ? fishingModel.gachaticketName : result.Name;
							fishingModel.MsgCollection.Add($"<color=yellow>{text}</color>を釣り上げた！");
						}
					}, boxGachaReseltAnimation, SceneModel);
				}
				catch (Exception e)
				{
					ExceptionHandler.Instance.Handle(e);
				}
			});

            cancelButton.OnClick(_ => { _fishingAnimation.Cancel(); });

            changeButton.OnClick(_ =>
            {
                fishingModel.ShowBaitDialog();
            });

            // Bait selection goes through the model, so the change button and any other caller of
            // ShowBaitDialog open the same reused dialog.
            fishingModel.OnShowBaitDialog.Subscribe(async _ => 
            {
                if (null == _fishingBaitDialog)
                {
                    _fishingBaitDialog = await FishingPagePrefabCache.Instance.DeployFishingBaitDialog(this);
                }
                _fishingBaitDialog.Show(new FishingBaitDialog.ShowParameter());
            }).AddTo(this);

            // Runs a single cast. It checks the bait again and installs fresh OnFailed and
            // OnCompleted callbacks before the coroutine starts, replacing any from an earlier
            // cast.
            Func<Task> onPlayFishing = async () =>
            {
                //装備中の釣り餌が設定されていない(チュートリアル)
                if (fishingModel.CurrentFishingBait == null)
                {
                    SceneModel.View.ShowMessageDialog("確認", "釣り餌が設定されていません。");
                    return;
                }

                //装備中の釣り餌の在庫が0
                if (fishingModel.CurrentFishingBait.Quantity <= 0)
                {
                    SceneModel.View.ShowMessageDialog("確認", "装備した釣り餌を持っていません。");
                    return;
                }


                // On escape, the player status is reloaded and a red message goes to the log.
                _fishingAnimation.OnFailed = () =>
                {
                    fishingModel.ReadPlayerFishingStatus();
                    fishingModel.MsgCollection.Add("<color=red>魚に逃げられてしまった…</color>");
                };
                _fishingAnimation.OnCompleted = async result =>
                {
                    if (result != null)
                    {
                        // Only results with an item type update the log, the model's catch and the
                        // player status. Every non-null or null result still hides the
                        // notification and clears FishingResult.
                        if (result.ItemType != null)
                        {
                            Observable.ReturnUnit().Subscribe(__ =>
                            {
                                if(result.UpdateMaxSize)
                                {
                                    fishingModel.MsgCollection.Add("<color=yellow>" + result.Name + "</color>の最大サイズを更新した！");
                                }

                                // The level-up check compares the score gained on this catch with
                                // the new total, and the message uses the level derived from that
                                // total.
                                if(FishingUtil.IsFishingLevelUp(result.AcquisitionScore, result.TotalScore))
                                {
                                    var level = FishingUtil.GetFishingLevel(result.TotalScore);
                                    fishingModel.MsgCollection.Add(string.Format("Fishing Lv.が{0}になった！", level));
                                }
                                // fishingModel.CatchFish is the call that feeds OnCatchFish, where
                                // the result dialogs are chosen.
                                fishingModel.CatchFish(result);
                                fishingModel.ReadPlayerFishingStatus();
                            });
                            fishingModel.ReadPlayerFishingStatus();
                        }
                    }
                    HideNotification();
                    _fishingAnimation.FishingResult = null;
                };

                await StartCoroutine(_fishingAnimation.PlayFishingAnimation());
            };

            fishingModel.OnStartFishing.Subscribe(async _ => 
            {
                // Ignores start requests while an animation is already playing, so one cast runs
                // at a time.
                if (false == _fishingAnimation.IsPlaying)
                {
                    await onPlayFishing.Invoke();
                }
            }).AddTo(Disposables);

            // Every message added to the model's collection is mirrored into the log list, which
            // must already be deployed by OnDeploy.
            fishingModel.MsgCollection.ObserveAdd().Subscribe(msg =>
            {
                AddLog(msg.Value);
            }).AddTo(Disposables);

            // The log toggle flips the property, and the subscription below shows or hides the
            // list and swaps the on and off labels.
            logButton.OnClick(_ => isShowLog.Value = !isShowLog.Value);
            isShowLog.Subscribe(b =>
            {
	            _fishingLogList.gameObject.SetActive(b);
                logOffText.gameObject.SetActive(b);
                logOnText.gameObject.SetActive(!b);
            });

            // Picks the post-catch dialog. The tutorial skips all of them. A new battle formation
            // is shown first, and the gacha or result dialog opens only from that message's close
            // callback.
            fishingModel.OnCatchFish.Subscribe(async result =>
            {
                if (TutorialInfo.Instance.IsTutorialActive())
                {
                    return;
                }

                if (result.NewBattleFormation != null)
                {
                    SceneModel.View.ShowMessageDialog("陣形習得", $"陣形「{result.NewBattleFormation.BattleFormationName}」を思いつきました！", async () =>
                    {
                        if (result.GachaDrawResult != null)
                        {
                            // Relies on boxGachaReseltAnimation and _fishingGachaResultDialog
                            // existing already: the hit handler creates the first for gacha
                            // results, and OnDeploy creates the second.
                            await boxGachaReseltAnimation.ChangeLayer("Default");
                            await _fishingGachaResultDialog.SetResult(result.GachaDrawResult, gachaNewComerPanel);
                            _fishingGachaResultDialog.AppearDialog();
                        }
                        else
                        {
                            await ShowResultDialog(result);
                        }
                    }, displayClose: true, isAnchorsUnderLeftClick: false);
                    return;
                }
                if (result.GachaDrawResult != null)
                {
                    await boxGachaReseltAnimation.ChangeLayer("Default");
                    await _fishingGachaResultDialog.SetResult(result.GachaDrawResult, gachaNewComerPanel);
                    _fishingGachaResultDialog.AppearDialog();
                }
                else
                {
                    await ShowResultDialog(result);
                }
            }).AddTo(this);

            BindForTutorial(fishingModel);

            // Home additionally requires the loader to still be on the fishing scene, on top of
            // the shared scene-change flag.
            homeButton.OnClick(async _ =>
             {
                 if (canChangeScene && SceneModel.Loader.CurrentScene == SceneFlag.Fishing)
                 {
                     canChangeScene = false;
                     await SceneModel.Loader.Load(SceneFlag.Home);
                     canChangeScene = true;
                 }
             });

		}

		/// <summary>
		/// Yields once, so callers that wait on it resume one frame later.
		/// </summary>
		public IEnumerator DelayFrame()
		{
			yield return null;
		}

		/// <summary>
		/// Builds the panel's scene objects. The log list, newcomer panel and gacha dialog are
		/// created on every deploy; the spine world and animation panel only when missing.
		/// </summary>
		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {

			if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
			{
				// On wide screens the fish buttons move to a fixed local position before anything
				// else is laid out.
				FishButtonObject.transform.localPosition = new Vector2(553f, -235f);
			}

			// The log list starts hidden; visibility is later driven by isShowLog.
			_fishingLogList = await ListPrefabCache.Instance.DeployFishingLogList(this, new ListLayoutOption{ Width = 259, MarginLeft = 0, MarginTop = 140, MarginBottom = 193, SpacingScrollbarForSide = -20 });
			_fishingLogList.gameObject.SetActive(false);

			if (_fishingMainSpineWorld == null)
            {
				_fishingMainSpineWorld = Instantiate(fishingMainSpineWorldPrefab);
				_fishingMainSpineWorld.Initialize(SceneModel);
				// The spine world is placed in the Character group of the deployer's scene world,
				// separate from this panel's canvas.
				deployer.SceneModel.World.SetGroup(_fishingMainSpineWorld.transform, SceneWorld.Group.Character);
			}

			if (_fishingAnimationPanel == null)
			{
				_fishingAnimationPanel = await fishingAnimationPanelPrefab.Deploy<FishingAnimationPanel>(fishingAnimationPanelPrefab, this, new LayoutOption() { UseBottomAnchor = true });

				_fishingAnimationPanel.FloatRippleObj.gameObject.SetActive(false);
				_fishingAnimationPanel.OnResetSplash();
			}

            // The newcomer panel is parented to a canvas found by name, so a missing object of
            // that name makes the lookup return null and breaks the next line.
            var dialogCanvas = UnityEngine.GameObject.Find("4-DialogCanvas");
			gachaNewComerPanel = Instantiate(GachaNewComerPanelPrefab, dialogCanvas.transform);
			ScenarioStandImageCalcSize calcSize = gachaNewComerPanel.StandImage.GetComponent<ScenarioStandImageCalcSize>();
			if (calcSize != null)
			{
				// Turns off automatic stand-image sizing on the newcomer panel when that component
				// is present.
				calcSize.enabled = false;
			}
			gachaNewComerPanel.gameObject.SetActive(false);
			await gachaNewComerPanel.SetBackGround();

			await DeployGachaResultDialog();

			// Fully transparent white leaves the fish image invisible until the animation changes
			// its colour.
			fishImage.color = new Color(1, 1, 1, 0);

		}

        /// <summary>
        /// Tears down in this order: the animation is flagged for a scene change before Clear, then
        /// owned instances are destroyed and references dropped so the next deploy recreates them.
        /// </summary>
        public override void OnUndeploy()
        {
			_fishingLogList = null;
			if (_fishingAnimation != null)
			{
				_fishingAnimation.IsChangeSceneFlag = true;
				_fishingAnimation.Clear();
				_fishingAnimation = null;
			}

			if (_fishingMainSpineWorld != null)
			{
				Destroy(_fishingMainSpineWorld.gameObject);
				_fishingMainSpineWorld = null;
			}

			// Only the reference is dropped here; the animation panel's GameObject is not
			// destroyed in this method.
			_fishingAnimationPanel = null;

			if (gachaNewComerPanel != null)
			{
				Destroy(gachaNewComerPanel.gameObject);
			}
			if(boxGachaReseltAnimation != null)
			{
				Destroy(boxGachaReseltAnimation.gameObject);
			}
			gachaNewComerPanel = null;
		}

        public void SetFishingStatus(long fishingExp)
        {
            // Level, slider progress and remaining experience are all derived from the single
            // total experience value.
            var level = FishingUtil.GetFishingLevel(fishingExp);
            fishingLv.text = level.ToString();
            expSlider.value = FishingUtil.GetCurrnetLevelProgress(fishingExp);
            // At level 100 or above, the next-level field shows "-" instead of a required amount.
            nextLvScore.text = level >= 100 ? "-" : FishingUtil.GetRequiredExpForLevelUp(fishingExp).ToString();
        }

        public void SetFeed(FishingBaitEntity fishingBait)
        {
            // With no bait, the name is cleared and the count shows a red "0"; the bait image is
            // left in its previous state.
            if (null == fishingBait)
            {
                fishingBaitName.text = string.Empty;
                fishingBaitQuantity.text = "0";
                fishingBaitQuantity.GetComponent<Text>().color = new Color(255f / 255f, 0, 0, 255f / 255f);
                return;
            }

            ItemUtil.LoadItemImage(fishingBaitImage, fishingBait);
            fishingBaitImage.gameObject.SetActive(true);
            fishingBaitName.text = fishingBait.Name;
            fishingBaitQuantity.text = fishingBait.Quantity.ToString();

            // A count of exactly 0 turns red and any other count white; each colour channel here
            // is written as n/255, so 255f/255f is 1.
            if (fishingBait.Quantity == 0)
            {
                fishingBaitQuantity.GetComponent<Text>().color = new Color(255f / 255f, 0, 0, 255f / 255f);
            }
            else
            {
                fishingBaitQuantity.GetComponent<Text>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f);
            }
        }

        public void SetArea(FishingZoneEntity fishingZone)
        {
            areaTitle.text = fishingZone.Name;
        }

        /// <summary>
        /// With second at 0 or below the message stays until HideNotification; a positive value
        /// schedules a one-shot hide after that many seconds.
        /// </summary>
        public void ShowNotification(string msg,float second = 0)
        {
            fishMessageText.text = msg;
            fishMessage.SetActive(true);

            if (second > 0)
            {
                Observable.Timer(TimeSpan.FromSeconds(second))
                    .Subscribe(_ => fishMessage.SetActive(false));
            }
        }

        public void HideNotification()
        {
            fishMessage.SetActive(false);
        }

        private void AddLog(string log)
        {
			// logIndex is a running index for log entries and is never reset, even when the log list
			// is redeployed.
			_fishingLogList.AddIcon(logIndex, log);
			logIndex++;
        }

        /// <summary>
        /// The result dialog is created on first use and receives the current unitId with the
        /// result.
        /// </summary>
        public async Task ShowResultDialog(FishingResultEntity result)
        {
            if (null == _fishingResultDialog)
            {
                _fishingResultDialog = await FishingPagePrefabCache.Instance.DeployFishingResultDialog(this);
            }
            _fishingResultDialog.Show(new FishingResultDialog.ShowParameter(result, unitId));
        }

        /// <summary>
        /// Called from OnDeploy so the gacha result dialog exists before any catch. Clicking its
        /// dimmer only deactivates the dialog, and it starts inactive.
        /// </summary>
        public async Task DeployGachaResultDialog()
		{
			if (null == _fishingGachaResultDialog)
			{
				_fishingGachaResultDialog = await FishingPagePrefabCache.Instance.DeployFishingGachaResultDialog(this);
			}
			_fishingGachaResultDialog.Dimmer.OnClick = () =>
			{
				_fishingGachaResultDialog.gameObject.SetActive(false);
			};
			_fishingGachaResultDialog.gameObject.SetActive(false);
		}

        /// <summary>
        /// Hands the live start, hit and cook buttons to tutorial requests; each subscription ends
        /// with this panel, the model or the Disposables collection, whichever is disposed first.
        /// </summary>
        private void BindForTutorial(FishingModel fishingModel)
        {
            fishingModel.Tutorial.FishingMainPanel.OnFishingStartButtonInfo
                .Subscribe(arg =>
                {
                    arg?.SendFishingStartButton?.Invoke(startButton);
                })
                .AddTo(this)
                .AddTo(fishingModel)
                .AddTo(Disposables);

            fishingModel.Tutorial.FishingMainPanel.OnFishingHitButtonInfo
                .Subscribe(arg =>
                {
                    arg?.SendFishingHitButton?.Invoke(hitButton);
                })
                .AddTo(this)
                .AddTo(fishingModel)
                .AddTo(Disposables);

			fishingModel.Tutorial.FishingMainPanel.OnCookingSceneButtonInfo
				.Subscribe(arg => 
				{
					arg?.SendCookingSceneButton?.Invoke(cookButton);
				})
				.AddTo(this)
				.AddTo(fishingModel)
				.AddTo(Disposables);
        }
	}
}
