/*
 * Runs the cook or craft creation screen for one recipe type. Bind sets the page model's recipe
 * type and connects the navigation, start, cancel, complete, break-up and back buttons to scene
 * loads, dialogs and RecipeService calls. Bind also subscribes to the model's start and complete
 * streams. OnShow reads the current progress and does one of three things: finishes a recipe that
 * is already due, starts the timer animation and a per-frame countdown, or plays the idle walk
 * animation; it then claims achieved missions. The countdown lives in the shared disposable field,
 * which Refresh replaces and which cancel, Complete and OnUndeploy dispose. Complete asks the
 * server to finish the recipe, plays the result animation and shows the result dialogs while
 * NonAnimationBlock is raised.
 */
using Gemini.Config;
using Gemini.Creation.Animation.Base;
using Gemini.Cooking;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.Tutorial;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using General;
using static Gemini.ParagraphLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Bind stores the recipe type in CreationPageModel. Refresh, Complete and the button handlers
    /// read it back through SceneModel.FindModel rather than from a field of this panel.
    /// </summary>
    public class CreationsPanel : DeployableComponentBase
    {
        [SerializeField] private Button fishingButton;
        [SerializeField] private Button townButton;
        [SerializeField] private Button cookButton;
        [SerializeField] private Button craftButton;
        [SerializeField] private Button breakUpButton;
        [SerializeField] private GameObject cookNoticeIcon;
        [SerializeField] private GameObject craftNoticeIcon;
        [SerializeField] private Button homeButton;//ホームへ戻る
        [SerializeField] private GameObject notCreatingObject;
        [SerializeField] private Button creationButton;
        /// <summary>
        /// The array is indexed by RecipeType minus one, so it needs at least one entry for every
        /// value of that enum.
        /// </summary>
        [SerializeField] private Image[] buttonImages;
        [SerializeField] private General.UIAnimationController uiAnimController;
        [SerializeField] private Image dummyImage;
        [SerializeField] private int useItemMax = 6;
        [SerializeField] private CookingMainSpineWorld cookingMainSpineWorldPrefab;

        /// <summary>
        /// This is created by InitializeCreateAnimationAsync on its first call, handed to the
        /// animation as the character host, and destroyed in OnUndeploy.
        /// </summary>
        private CookingMainSpineWorld _cookingMainSpineWorld;
        /// <summary>
        /// Stays null until InitializeCreateAnimationAsync runs. That method returns early once
        /// this is set, so repeated calls reuse the same animation until OnUndeploy clears it.
        /// </summary>
        private CreationAnimBase _createAnimation;
        /// <summary>
        /// Holds the countdown subscription built by RefreshCompleteCountDown. The countdown
        /// disposes it itself when progress reaches 1, and so do cancel, Complete and OnUndeploy.
        /// </summary>
        private CompositeDisposable disposable = new CompositeDisposable();

        [SerializeField] private Image balloonImage;
        [SerializeField] private Sprite balloonStart;
        [SerializeField] private Sprite balloonSuccess;
        [SerializeField] private Sprite balloonFailure;

        [SerializeField] private GameObject creatingObject;
        [SerializeField] private RectTransform iconArea;//アイテムIcon表示箇所
        [SerializeField] private Text creationName;//レシピ名
        [SerializeField] private Text creationText;//製作中
        [SerializeField] private Text creationQuantity;//レシピ数
        [SerializeField] private Text creationTime;//残り時間
        [SerializeField] private Slider progressSlider;//スライダー
        [SerializeField] private Button cancelButton;//中止ボタン
        [SerializeField] private Button completeButton;//完了ボタン
        [SerializeField] private Button backButton;

        private ItemIcon _itemIcon;
        /// <summary>
        /// OnShow overwrites this. OnClickEndCreationTimeAnimation uses it to make sure an
        /// animation of the shown type exists before playing a result.
        /// </summary>
        private GeServerAgent.Model.Entity.Define.RecipeType _recipeType = RecipeType.Cook;
        [SerializeField] private CreationDialog creationDialogPrefab;
        /// <summary>
        /// The creation dialog is deployed on the first click of either the start button or the
        /// break-up button, and the same instance is shown again on later clicks.
        /// </summary>
        private CreationDialog _creationDialog;
        [SerializeField] private CreationCompleteImmediatelyDialog _completeImmediatelyDialog;
        
        /// <summary>
        /// This button is active only while a result animation plays; clicking it cancels that
        /// animation.
        /// </summary>
        [SerializeField] private Button _cancelAnimationClick;
        [SerializeField] private CreationsSuccessDialogContent _successDialogContent;
        public Button CreationButton => creationButton;
        
        public General.UIAnimationController UIAnimController => uiAnimController;
        public Button CancelButton => cancelButton;
        public Button CompleteButton => completeButton;
        
        public CookingMainSpineWorld CookingMainSpineWorld => _cookingMainSpineWorld;

        public Image BalloonImage => balloonImage;
        public Sprite BalloonStart => balloonStart;
        public Sprite BalloonSuccess => balloonSuccess;
        public Sprite BalloonFailure => balloonFailure;
        
        /// <summary>
        /// InitializeCreateAnimationAsync fills this with the character to load, taken from the
        /// tutorial config, a random owned unit or the home setting.
        /// </summary>
        public long unitId;
        /// <summary>
        /// This class only ever sets the flag to true, once a completion with a result type
        /// finishes.
        /// </summary>
        public bool isCompletedCreation;
        
        #region 初期化

        /// <summary>
        /// Call Bind once per panel with the recipe type being shown. Handlers are attached here,
        /// and the start and complete subscriptions live as long as this component.
        /// </summary>
        public void Bind(RecipeType type)
        {
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            creationModel.recipeType = type;

            // All scene-changing handlers share this flag. While one load is awaited, further taps
            // on fishing, town, home or the other tab do nothing; the flag is set back to true
            // after the load returns.
            var canChangeScene = true;

            fishingButton.OnClick(async _ =>
            {
                if (canChangeScene)
                {
                    canChangeScene = false;
                    // Creation particles are ended before the scene changes. The town button does
                    // not do this.
                    _createAnimation?.EndCreationParticles();
                    await SceneModel.Loader.Load(SceneFlag.Fishing, isAddToHistory: true);
                    canChangeScene = true;
                }
            });
            townButton.OnClick(async _ =>
            {
                if (canChangeScene)
                {
                    canChangeScene = false;
                    await SceneModel.Loader.Load(SceneFlag.HeadQuarter,isAddToHistory: true);
                    canChangeScene = true;
                }
            });
            
            // Only the other recipe type's tab is shown and wired; for example, on Cook only the
            // Craft tab is clickable. The break-up button is hidden for both types.
            switch (type)
            {
                case RecipeType.Cook:
                    cookButton.transform.parent.gameObject.SetActive(false);
                    craftButton.transform.parent.gameObject.SetActive(true);
                    
                    craftButton.OnClick(async _ =>
                    {
                        if (canChangeScene)
                        {
                            canChangeScene = false;
                            _createAnimation?.EndCreationParticles();
                            await SceneModel.Loader.Load(SceneFlag.Craft,isAddToHistory: true);
                            canChangeScene = true;
                        }
                    });
                    
                    breakUpButton.gameObject.SetActive(false);
                    creationText.text = "料理中";
                    break;
                case RecipeType.Craft:
                    cookButton.transform.parent.gameObject.SetActive(true);
                    craftButton.transform.parent.gameObject.SetActive(false);
                    
                    cookButton.OnClick(async _ =>
                    {
                        if (canChangeScene)
                        {
                            canChangeScene = false;
                            _createAnimation?.EndCreationParticles();
                            await SceneModel.Loader.Load(SceneFlag.Cook,isAddToHistory: true);
                            canChangeScene = true;
                        }
                    });
                    
                    breakUpButton.gameObject.SetActive(false);
                    creationText.text = "製作中";
                    break;
            }

            foreach (RecipeType enumType in Enum.GetValues(typeof(RecipeType)))
            {
                int tabIndex = (int) (enumType - 1);  // RecipeTypeは1から始まるのでタブリストのインデックスはRecipeTypeから1引いた数になる
                // For example, with type Craft (2), buttonImages[1] is activated and
                // buttonImages[0] is hidden.
                buttonImages[tabIndex].gameObject.SetActive(enumType == type);
            }

            // The subscription below reads this to tell a start made from this panel's button
            // apart from other progress events. Only a start from the button plays the material
            // start animation.
            var isCreationStartButton = false;

            creationButton.OnClick(async _ =>
            {
                isCreationStartButton = true;
                
                if (_creationDialog == null)
                {
                    _creationDialog = await DialogComponentBase<CreationDialog.ShowParameter>.DeployAsDialog<CreationDialog>(creationDialogPrefab, this);
                }
                
                // isCreation is true when opened from the start button and false when opened
                // from the break-up button; the dialog is deployed once and reused.
                _creationDialog.Show(new CreationDialog.ShowParameter(isCreation: true, type));
            }); // RecipeType = 1:料理 2:Craft);

            cancelButton.OnClick(_ =>
            {
                // The confirmation text comes from CreationConfig for the model's type. After OK,
                // the server cancel runs. Only when it succeeds is the timer stopped, the
                // countdown disposed, the failure result played and the view cleared.
                SceneModel.View.ShowConfirmDialog("中止", CreationConfig.GetCancelDescription(creationModel.recipeType), ok: async () =>
                {
                    try
                    {
                        var progress = RecipeService.Instance.GetRecipeProgress(creationModel.recipeType);
                        if (progress != null)
                        {
                            var isSuccess = await RecipeService.Instance.CancelRecipe(progress.RecipeId);
                            if (isSuccess)
                            {
                                _createAnimation.OnStopCreationTime();
                                disposable?.Dispose();
                                await OnClickEndCreationTimeAnimation(CreationState.Failure);
                                await Refresh(null);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(exception);
                    }
                });
            });

            completeButton.OnClick(async _ =>
            {
                // Time is synchronised first, so the gem cost is worked out from the server's
                // current time. The span CompleteAt minus now goes to GetCompletionGemsCount.
                await GeServerAgent.ServerProvider.Model.Time.Synchoronize();
                var serverRecipe = GeServerAgent.ServerProvider.Model.Recipe;
                var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
                var progress = serverRecipe.GetRecipeProgress(creationModel.recipeType);
                var requiredGemCount = serverRecipe.GetCompletionGemsCount(progress.CompleteAt - now);

                // Unlike the creation dialog, a fresh complete-immediately dialog is deployed on
                // every click.
                var completeDialog = await DialogComponentBase<CreationCompleteImmediatelyDialog.ShowParameter>.DeployAsDialog<CreationCompleteImmediatelyDialog>(_completeImmediatelyDialog, this);
                completeDialog.Show(new CreationCompleteImmediatelyDialog.ShowParameter
                {
                    Recipe = progress.Recipe,
                    RequiredGemCount = requiredGemCount,
                    OnOK = async () =>
                    {
                        try
                        {
                            // Progress is read again when OK is pressed. If none exists by then,
                            // Complete is not called.
                            if (RecipeService.Instance.GetRecipeProgress(creationModel.recipeType) == null)
                                return;

                            await Complete(true);
                        }
                        catch (Exception exception)
                        {
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(exception);
                        }
                    }
                });
            });

            breakUpButton.OnClick(async _ =>
            {
                if (_creationDialog == null)
                {
                    _creationDialog = await DialogComponentBase<CreationDialog.ShowParameter>.DeployAsDialog<CreationDialog>(creationDialogPrefab, this);
                }
                
                _creationDialog.Show(new CreationDialog.ShowParameter(isCreation: false, type));
            });

            // A non-null progress after a start click plays the start animation. A null progress
            // clears the start flag. In both cases the view is refreshed and the tutorial callback
            // is invoked afterwards.
            creationModel.OnStartCreation.Subscribe(async progress =>
            {
                try
                {
                    // 創作開始時
                    if (progress != null && isCreationStartButton)
                    {
                        OnClickButtonCreationStart(progress);
                    }
                    
                    if (progress == null)
                    {
                        isCreationStartButton = false;
                    }

                    await Refresh(progress);
                    
                    TutorialInfo.Instance.Param.CallBack?.Invoke();
                }
                catch (Exception exception)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(exception);
                }
            }).AddTo(this);
            
            // Ignored while a tutorial is active. In that case Complete is reached through the
            // completed-info subscription in BindForTutorial instead.
            creationModel.OnCompleteCreation.Subscribe(async _ =>
            {
                try
                {
                    if (TutorialInfo.Instance.IsTutorialActive())
                        return;
                    
                    await Complete(false);
                }
                catch (Exception exception)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(exception);
                }
            }).AddTo(this);
            
            backButton.OnClick(async _ =>
            {
                // Closing an open view layer takes priority. Only when there is none does the
                // scene history go back.
                if (!SceneModel.View.ViewLayerHistoryBack())
                {
                    await SceneModel.Loader.HistoryBack();
                }
            });
            
            // The notice icons are re-checked once a second, and this subscription is added to
            // Disposables.
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                UpdateNoticeIcon();
            }).AddTo(Disposables);

            // ビューデータの初期化
            BindForTutorial(creationModel);
            // The tutorial callback is invoked once BindForTutorial has subscribed.
            // OnStartCreation invokes it again after each refresh.
            TutorialInfo.Instance.Param.CallBack?.Invoke();
            
            homeButton.OnClick(async _ =>
            {
                // Going home works only from the Cook or Craft scene, and only while no other
                // scene load from this panel is pending.
                if (canChangeScene && (SceneModel.Loader.CurrentScene == SceneFlag.Cook || SceneModel.Loader.CurrentScene == SceneFlag.Craft))
                {
                    canChangeScene = false;
                    await SceneModel.Loader.Load(SceneFlag.Home, isAddToHistory: true);
                    canChangeScene = true;
                }
            });
        }

        /// <summary>
        /// Both recipe types are checked on every tick, whichever tab is shown.
        /// </summary>
        private void UpdateNoticeIcon()
        {
            var cookProgress = RecipeService.Instance.GetRecipeProgress(RecipeType.Cook);
            var craftProgress = RecipeService.Instance.GetRecipeProgress(RecipeType.Craft);
            // An icon is shown once a recipe of that type exists and its CompleteAt is at or
            // before server time. A recipe whose CompleteAt equals now already counts as ready.
            cookNoticeIcon.SetActive(cookProgress != null && cookProgress.CompleteAt <= TimeService.Instance.NowOnServer);
            craftNoticeIcon.SetActive(craftProgress != null && craftProgress.CompleteAt <= TimeService.Instance.NowOnServer);
        }

        // 料理と製作アニメーションの初期化
        private async Task InitializeCreateAnimationAsync(RecipeType type)
        {
            // アニメーションが生成済みであれば処理中断
            if (_createAnimation != null)
                return;
            
            // Input is blocked while the character loads. The early return above leaves the flag
            // untouched.
            SceneModel.View.NonAnimationBlock = true;
            _cookingMainSpineWorld = Instantiate(cookingMainSpineWorldPrefab);
            SceneModel.World.SetGroup(_cookingMainSpineWorld.transform, SceneWorld.Group.Character);

            // Cook and Craft each get their own animation class, built with this panel as owner.
            switch (type)
            {
                case RecipeType.Cook:
                    _createAnimation = new Creation.Animation.CookingAnimation(this);
                    break;
                case RecipeType.Craft:
                    _createAnimation = new Creation.Animation.CraftAnimation(this);
                    break;
            }

            // The character is chosen by priority: the tutorial chef first, a random owned unit
            // when the random-character option is on, and the home setting otherwise.
            int variationNo = 0;

            if (TutorialInfo.Instance.IsTutorialActive())
            {
                unitId = TutorialConfig.ChefUnitId;
                variationNo = TutorialConfig.ChefVariationNo;
            }
            else if (OptionService.Instance.OptionData.IsEnabledRandomCharacter)
            {
                var unit = RandomUtil.Pick(UnitService.Instance.GetAllUnits()); 
                unitId = unit.UnitId;
                variationNo = unit.VariationNumber;
            }
            else
            {
                var homeSetting = HomeService.Instance.GetHomeSettingInfo();
                unitId = homeSetting.UnitId;
                variationNo = homeSetting.VariationNumber;
            }
            
            // The loaded unit is passed to the spine world through SetSpineCharacter, and only
            // then is the input block lifted.
            await _createAnimation.LoadUnitDataAsync(unitId, variationNo, _cookingMainSpineWorld.SetSpineCharacter);
            
            SceneModel.View.NonAnimationBlock = false;
        }

        // 料理と製作開始ボタンを押したとき
        private void OnClickButtonCreationStart(RecipeProgressEntity progress)
        {
            // 冷めないうちにがクリアされたとき
            _createAnimation.OnCompletedCreationStart = () =>
            {
                // Callbacks are chained. When the start animation finishes, the timer animation
                // plays from its current point, and when that timer finishes, the success result
                // plays.
                _createAnimation.OnCompletedCreationTime = () =>
                {
                    StartCoroutine(_createAnimation.PlayCreationResultAnimation(CreationState.Success));
                };
                // タイマーが0になるまで待つ
                StartCoroutine(_createAnimation.PlayCreationTimeAnimation(isFromTheStart: false));
            };
            // One image per material is cloned from dummyImage under this panel. The start
            // animation is launched once, after the last image is added. With three materials, the
            // first two pass through continue, and the third assigns the list and starts the
            // coroutine. An empty material list starts nothing.
            var recipeMaterials = progress.Recipe.MaterialList;
            var iteams = new List<Image>();
            var addedCount = 0;
            var materialsCount = recipeMaterials.Count;
            foreach (var material in recipeMaterials)
            {
                var item = Instantiate(dummyImage, transform as RectTransform);
                item.SetNativeSize();
                var itemEntity = material.item;
                ItemUtil.LoadItemImage(item, itemEntity);
                // If the panel was destroyed during the loop, the image just created is destroyed
                // and the method stops without starting the animation.
                if (this == null)
                {
                    if (item != null && item.gameObject != null)
                    {
                        Destroy(item.gameObject);
                    }

                    return;
                }

                iteams.Add(item);
                addedCount++;

                if (addedCount < materialsCount)
                    continue;
                _createAnimation.MaterialImages = iteams;
                StartCoroutine(_createAnimation.PlayCreationStartAnimation());
            }
        }

        // 冷めないうちに時間のアニメーション終了時
        private async Task OnClickEndCreationTimeAnimation(CreationState creationState)
        {
            // Both the animation and the cancel-click button must exist. The Initialize call
            // returns at once when the animation is already built, so it only matters after
            // OnUndeploy has cleared it.
            if (_createAnimation != null && _cancelAnimationClick != null)
            {
                // Pending start and timer callbacks are cleared, so a finished timer cannot
                // trigger a second success result on top of this one.
                _createAnimation.OnCompletedCreationStart = null;
                _createAnimation.OnCompletedCreationTime = null;
                await InitializeCreateAnimationAsync(_recipeType);

                UIAnimController.OnBreak();//オブジェクト非表示
                _createAnimation.OnBreakCreationStartAnimation();
                _createAnimation.OnStopCreationTime();
            
                // Any state other than Success or Failure is played as Failure.
                if (creationState != CreationState.Success && creationState != CreationState.Failure)
                {
                    creationState = CreationState.Failure;
                }
            
                _cancelAnimationClick.gameObject.SetActive(true);

                // The click binding lives only in this local container. That limits the skip
                // handler to the span of the result animation.
                var disposable = new CompositeDisposable();
                _cancelAnimationClick.OnClick(
                    _ => { _createAnimation.CancelResultAnitmation(); }, disposable);

                // アニメーションの実行
                await _createAnimation.PlayCreationResultAnimation(creationState);
            
                disposable.Dispose();
                _cancelAnimationClick.gameObject.SetActive(false);
                disposable = null;
            }

            // With no cancel-click button assigned, the character is simply hidden and no result
            // animation plays.
            if (_createAnimation != null && _cancelAnimationClick == null)
            {
                _createAnimation.Character.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The timer advances by real elapsed time taken from realtimeSinceStartup, so it ignores
        /// timeScale. It resets to 0 whenever no animation exists or one is playing.
        /// </summary>
        private void Update()
        {
            var now = Time.realtimeSinceStartup;
            timer += now - realTime;
            realTime = now;
            
            if (_createAnimation == null || _createAnimation.IsPlaying())
            {
                timer = 0;
                return;
            }
            
            _createAnimation?.UpdateBalloonPosition(timer); 
            // The value is wrapped into a 10-second cycle for the balloon. For example, a timer of
            // 10.3 becomes 0.3 rather than 0, which keeps the overshoot.
            if (timer >= 10f)
            {
                timer = timer - 10;
            }
        }

        #endregion

        #region OnHide/OnShow

        /// <summary>
        /// Called with the shown type. The stored _recipeType is what later result animations use
        /// to rebuild the character.
        /// </summary>
        public async Task OnShow(RecipeType recipeType)
        {
            _recipeType = recipeType;

            var progress = RecipeService.Instance.GetRecipeProgress(recipeType);
            
            notCreatingObject.SetActive(false);
            if (progress != null)
            {
                // The remaining seconds come fresh from RecipeService, not from the cached
                // progress.
                var remainTime = await RecipeService.Instance.UpdateRemainSecondsTask(progress.Recipe.Id);
                // A recipe that is already at or past full progress is completed straight away,
                // without building the animation first.
                if (progress.GetProgress(remainTime) >= 1.0f)
                {
                    await Complete(false, null);
                }
                else
                {
                    await InitializeCreateAnimationAsync(recipeType);
                    _createAnimation.OnCompletedCreationTime = () =>
                    {
                        StartCoroutine(_createAnimation.PlayCreationResultAnimation(CreationState.Success));
                    };
                    
                    // The timer coroutine starts only if the panel still exists after the awaits
                    // above.
                    if (this != null && gameObject != null)
                    {
                        StartCoroutine(_createAnimation.PlayCreationTimeAnimation(isFromTheStart: true));
                    }

                    await Refresh(progress);
                }
            }
            else
            {
                // 製作中ではないとき
                await InitializeCreateAnimationAsync(recipeType);
                // With nothing in progress, the character walks and the not-creating view is
                // shown.
                StartCoroutine(_createAnimation.PlayCreationWalkAnimation());
                notCreatingObject.SetActive(true);
            }
            
            // Missions are matched against the page model's type, which Bind set, rather than
            // against the parameter.
            var model = this.SceneModel.FindModel<CreationPageModel>();
            await ConfirmMissionAchivements(model.recipeType);
        }

        /// <summary>
        /// Claims rewards for achieved missions of the matching category, one after another. For
        /// each claim that opens a recipe, it waits for the player to close that dialog before
        /// going on.
        /// </summary>
        private async Task ConfirmMissionAchivements(RecipeType recipeType)
        {
            await MissionService.Instance.Update();
            var missionCategoryType = (recipeType == RecipeType.Cook ? MissionCategoryType.Cook : MissionCategoryType.Craft);
            var newMissions = MissionService.Instance.GetAllMissions().Where(x => x.Category == missionCategoryType).ToList();
            
            var activeDialog = false;

            // The dialog's OK callback clears the flag, which is what the WaitUntil below is
            // polling for.
            Action activeDialogCorrection = () =>
            {
                activeDialog = false;
            };
            
            foreach (var mission in newMissions)
            {
                if (mission.State == MissionState.Achieved)
                {
                    var state = await MissionService.Instance.TakeReward(mission.MissionId);
                    
                    // The reward is read from the mission list fetched before the claim, not from
                    // the result TakeReward returns.
                    var reward = mission.Reward;
                    // Only a RecipeOpen item triggers a dialog. Missions with other rewards are
                    // claimed without one.
                    var rewardItem = reward?.Items.FirstOrDefault(x => x.ItemType == ItemType.RecipeOpen);

                    if (rewardItem != null)
                    {
                        activeDialog = true;
                        SceneModel.View.ShowMessageDialog(
                            "レシピ解放",
                            CreationConfig.GetOpenedRecipeDescription(rewardItem.Name),
                            ok: activeDialogCorrection
                        );
                        
                        await TaskUtil.WaitUntil("activeDialog",() => !activeDialog);
                    }
                }
            }

            // The recipe list is updated once, after all rewards have been taken.
            await RecipeService.Instance.UpdateRecipe();
        }

        /// <summary>
        /// Nothing is set up when the panel is deployed. Setup happens in Bind and OnShow.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Teardown order matters: the animation is cleared before the spine world it draws into is
        /// destroyed. The recipe icons and the countdown are released after that.
        /// </summary>
        public override void OnUndeploy()
        {
            if (_createAnimation != null)
            {
                _createAnimation.Clear();
                _createAnimation = null;
            }

            if (_cookingMainSpineWorld != null)
            {
                Destroy(_cookingMainSpineWorld.gameObject);
                _cookingMainSpineWorld = null;
            }
            
            if (iconArea != null)
                foreach (Transform child in iconArea)
                {
                    Destroy(child.gameObject);
                }

            if (_itemIcon != null)
            {
                Destroy(_itemIcon.gameObject);
                _itemIcon = null;
            }
            
            disposable?.Dispose();
        }

        /// <summary>
        /// Update uses these fields: realTime is the previous frame's realtimeSinceStartup, and
        /// timer is the balloon clock.
        /// </summary>
        private float realTime = 0f;
        private float timer;
        #endregion

        #region 更新

        /// <summary>
        /// A null progress means nothing is being created: only the visibility toggles and the
        /// break-up rule below apply. Otherwise the name, icon and quantity are filled and a fresh
        /// countdown is started.
        /// </summary>
        private async Task Refresh(GeServerAgent.Model.Entity.ViewModel.Recipe.RecipeProgressEntity progress)
        {
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            var isCreating = progress != null;

            if (TutorialInfo.Instance.IsTutorialActive())
            {
                // The tutorial is told whether a recipe is currently in progress.
                TutorialInfo.Instance.Param.CookingTime = isCreating;
            }

            if (isCreating)
            {
                var recipe = progress.Recipe;
                if (creationName != null)//新規作成レシピ名
                {
                    creationName.text = recipe.Name;
                }

                RefreshItemIcon(recipe);

                if (creationQuantity != null)
                {
                    creationQuantity.text = progress.Quantity.ToString();
                }
                
                // The previous countdown is disposed before the new one is made, so only one
                // subscription ever updates the slider.
                disposable?.Dispose();
                disposable = new CompositeDisposable();
                
                // During a tutorial, no countdown is started and the remaining time is not
                // fetched.
                if (!TutorialInfo.Instance.IsTutorialActive())
                {
                    var remainTime = await RecipeService.Instance.UpdateRemainSecondsTask(recipe.Id);
                    
                    RefreshCompleteCountDown(progress, creationModel, remainTime);
                }
            }
            
            // For Craft, the break-up button is hidden again on every refresh.
            if (creationModel.recipeType == RecipeType.Craft && breakUpButton != null)
            {
                breakUpButton.gameObject.SetActive(false);
            }

            if (creatingObject != null)
                creatingObject.SetActive(isCreating);
            
            if(notCreatingObject != null)
                notCreatingObject.SetActive(!isCreating);
        }

        /// <summary>
        /// Each frame subtracts unscaled frame time from the captured remainTime. At 60 fps, 30
        /// seconds falls by about 0.0167 per frame. When progress reaches 1, the model is told
        /// creation is complete and the shared disposable is disposed, which ends this
        /// subscription; the time text is still written for that last frame.
        /// </summary>
        private void RefreshCompleteCountDown(RecipeProgressEntity progress, CreationPageModel creationModel, double remainTime)
        {
            Observable.IntervalFrame(1)
                .Subscribe(x =>
                {
                    // remainTime is the method parameter captured by the closure, so the value
                    // decreases from frame to frame.
                    remainTime = remainTime - Time.unscaledDeltaTime;
                    var progressValue = progress.GetProgress(remainTime); 
                    var progressText = progress.GetRemainingTimeText(remainTime);
                    
                    progressSlider.value = progressValue;
                    if (progressValue >= 1)
                    {
                        creationModel.CompleteCreation();
                        disposable.Dispose();
                    }

                    creationTime.text = progressText;
                }).AddTo(disposable).AddTo(this);
        }
        
        /// <summary>
        /// The icon is created once inside iconArea and refreshed in place afterwards. OnUndeploy
        /// destroys it and clears the field.
        /// </summary>
        private void RefreshItemIcon(RecipeEntity recipeEntity)
        {
            if (_itemIcon == null)
            {
                _itemIcon = SimpleRecipeIconFactory.InstantiateRecipeItemIcon(iconArea, recipeEntity.DefaultItem);
                // Stretch anchors with a zero vector size make the icon fill iconArea.
                _itemIcon.GetComponent<RectTransform>().SetStretchAnchor(Vector2.zero);
            }
            else
            {
                _itemIcon.Refresh(recipeEntity.DefaultItem);
            }
        }

        #endregion

        #region 作成完了

        /// <summary>
        /// isImmediately selects the gem-paid completion. tutorialProgress is run just before the
        /// result dialog opens.
        /// </summary>
        private async Task Complete(bool isImmediately, Action tutorialProgress = null)
        {
            SceneModel.View.NonAnimationBlock = true;
            
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            // The running countdown is stopped first, so it cannot call CompleteCreation again
            // while the server call is pending.
            disposable.Dispose();

            var progress = RecipeService.Instance.GetRecipeProgress(creationModel.recipeType);
            // With no progress, the block is lifted and nothing else happens.
            if (progress == null)
            {
                SceneModel.View.NonAnimationBlock = false;
                return;
            }
            
            var recipe = progress.Recipe;
            
            // Normal completion passes whether a tutorial is active; the immediate path sends only
            // the recipe id.
            var recipeResult = isImmediately
                ? await RecipeService.Instance.CompleteRecipeImmediately(recipe.Id)
                : await RecipeService.Instance.CompleteRecipe(recipe.Id, TutorialInfo.Instance.IsTutorialActive());

            // With no result, the countdown is restarted from server time. For example, if
            // CompleteAt is 5 seconds after now, the slider resumes with 5 seconds left.
            if (recipeResult == null)
            {
                SceneModel.View.NonAnimationBlock = false;
                
                disposable = new CompositeDisposable();
                var fixedRemainTime = (progress.CompleteAt - TimeService.Instance.NowOnServer).TotalSeconds;
                RefreshCompleteCountDown(progress, creationModel, fixedRemainTime);
                
                return;
            }

            // 創作終了時にボタンとゲームオブジェクトが表示されるのと判定をなくす
            _createAnimation?.OnChangeStateCreationResult();
            // 中止ボタンをなくし冷めないうちにテキストアニメーション流し終わったら、完了時の状態を表示
            await InitializeCreateAnimationAsync(recipe.RecipeType);

            // Without a result type the recipe is not finished yet; an error is shown and the
            // input block is lifted on this path.
            if (recipeResult.RecipeResultType.HasValue)
            {
                // The success result animation finishes before any dialog appears.
                await OnClickEndCreationTimeAnimation(CreationState.Success);
                
                // A newly learned formation is announced first, and the result dialog opens from
                // that dialog's OK. On that path, the result dialog is shown without
                // tutorialProgress.
                if (recipeResult.NewBattleFormation != null)
                {
                    SceneModel.View.ShowMessageDialog(
                        "陣形習得",
                        CreationConfig.GetFormationDescription(recipeResult.NewBattleFormation.BattleFormationName),
                        ok: () =>
                        {
                            ShowResultDialog(progress, recipeResult);
                        }
                    );
                }
                else
                {
                    ShowResultDialog(progress, recipeResult, tutorialProgress);
                }

                // The view is cleared, and home parameters are reloaded when a home model exists.
                await Refresh(null);
                var homeModel = SceneModel.FindModel<HomeModel>();
                if (homeModel != null)
                    await homeModel.ReloadParameterAsync();
                
                isCompletedCreation = true;
            }
            else
            {
                // Any result without a result type is treated as not yet finished. The block is
                // lifted and the method returns early.
                SceneModel.View.ShowMessageDialog(
                    "エラー",
                    "まだレシピは完成していません。"
                );
                SceneModel.View.NonAnimationBlock = false;
                return;
            }
            
            SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// Looks up the recipe's result entry whose type equals the returned result type, picks the
        /// title from the page model's type, plays the jingle, runs the tutorial callback and opens
        /// the success dialog.
        /// </summary>
        private void ShowResultDialog(RecipeProgressEntity progress, RecipeService.CompleteRecipeResult recipeResult, Action tutorialProgress = null)
        {
            // 完成したレシピの種別を判定
            var recipeResultEntry =
                progress.Recipe.ResultList.Find(r => r.type == recipeResult.RecipeResultType);
            var dialogTitle = SceneModel.FindModel<CreationPageModel>().recipeType ==
                              RecipeType.Cook
                ? "調理完了"
                : "製作完了";
            SingletonMonoBehaviour<AudioManager>.Instance.PlayJingle("se_806.mp3");
            if (tutorialProgress != null)
                tutorialProgress();
            tutorialProgress = null;
            SceneModel.View.ShowMessageDialog(
                dialogTitle,
                _successDialogContent.gameObject,
                () =>
                {
                    // When the dialog is closed, an expiry warning is shown first if the item's
                    // date expired, and then the common dialog is hidden.
                    if (recipeResult.ItemReceiveState == ItemReceiveState.DateExpired)
                    {
                        SceneModel.View.ShowMessageDialog(
                            "確認",
                            "アイテムの使用期限が過ぎています。"
                        );
                    }

                    SceneModel.View.HideCommonDialog();
                },
                onInstantiate: (go, a) =>
                {
                    // The content receives the result item, the quantity from progress and whether
                    // the result type is Admin.
                    go.GetComponent<CreationsSuccessDialogContent>().Init(recipeResultEntry.item, progress.Quantity,
                        recipeResultEntry.type == RecipeResultType.Admin);
                },
                isFixedClose: true,
                isShowCloseButton: true,
                isTransparentBackground: false
            );
        }

        #endregion

        /// <summary>
        /// Each tutorial stream is answered by handing over one of this panel's controls: the start
        /// button, the complete button, or the timer text and slider. Every subscription is tied to
        /// this component, to Disposables and to the page model.
        /// </summary>
        private void BindForTutorial(CreationPageModel creationsModel)
        {
            creationsModel.Tutorial.CreationsPanel.OnCreationsPanelCookingButtonInfo.Subscribe(arg =>
                {
                    arg?.SendCookingStartButtonInfo?.Invoke(this.creationButton);
                })
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(creationsModel);
            
            creationsModel.Tutorial.CreationsPanel.OnCreationsPanelCompleteButtonInfo.Subscribe(arg =>
                {
                    arg?.SendCompleteButton?.Invoke(this.completeButton);
                })
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(creationsModel);
            
            creationsModel.Tutorial.CreationsPanel.OnCreationsPanelCookingTimerInfo.Subscribe(arg =>
                {
                    arg?.SendCookingTimerInfo?.Invoke(creationTime, progressSlider);
                })
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(creationsModel);
            
            // Null arguments are filtered out. Each remaining event completes the recipe normally
            // and advances the scenario just before the result dialog opens.
            creationsModel.Tutorial.CreationsPanel.OnCreationsPanelCookingCompletedInfo
                .Where(arg => arg != null)
                .Subscribe( async (arg) =>
                {
                    //アニメーションをスキップしてすぐ完了
                    await Complete(false,()=>
                    {
                        SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.OnTutorialProgress();
                    });

                })
                .AddTo(this)
                .AddTo(Disposables)
                .AddTo(creationsModel);
        }
    }
}
