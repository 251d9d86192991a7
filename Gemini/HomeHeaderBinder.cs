/*
 * Drives the home screen's header bar. Awake blanks its texts, and Bind then subscribes to scene
 * loads, view-layer changes and the home and player refresh streams, and wires every header
 * button. RefreshHeader and RefreshStamina both read the cached home status parameter and write
 * the level, gold, gems, experience, stamina and raid point displays; RefreshHeader calls
 * RefreshStamina first. The header slides between a shown and a hidden position captured during
 * Bind. Tutorial scenarios reach the binder either by naming one of its public methods, which is
 * called through reflection, or through a callback that receives the home button.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Gemini.Tutorial;
using Gemini.UI;
using Gemini.UI.Anim;
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using Time = UnityEngine.Time;
using UnityEngine.UI;
using static GeServerAgent.Utility.DateTimeUtil;
using static UniRx.Observable;

namespace Gemini
{
    public class HomeHeaderBinder : DeployerBinder
    {
        #region Serialize Field
        [SerializeField] private Button homeButton;
        [SerializeField] private GameObject homeButtonLevel;
        [SerializeField] private GameObject homeButtonImageOnHome;
        [SerializeField] private Button gemPlusButton;
        [SerializeField] private Button optionButton;
        [SerializeField] private Button menuButton;

        [SerializeField] private Text levelText;
        [SerializeField] private Slider expSlider;
        [SerializeField] private Text staminaText;
        [SerializeField] private Slider staminaSlider;
        [SerializeField] private Text staminaRecoveryTimeText;
        [SerializeField] private Text raidAllPointRecoveryTimeText;
        [SerializeField] private Text raidOnePointRecoveryTimeText;
        [SerializeField] private Text goldText;
        [SerializeField] private Text gemText;

        [SerializeField] private Button debugButton;

        [SerializeField] private Image[] raidPointBarImages = default;
        #endregion


        [SerializeField] private HomeMenuDialog homeMenuDialogPrefab;
        /// <summary>
        /// Cooldown in seconds after the last scene load before the home button may load Home
        /// again; a load at 10.0 s blocks another until realtimeSinceStartup passes 11.0.
        /// </summary>
        const float LOAD_HOME_REST = 1;

        #region Serialize STAMINA
        [SerializeField] private Text currentRaidPointText = default;
        [SerializeField] private Button plusStaminaButton;
        [SerializeField] private BattleMapStaminaRecoverPanel staminaRecoverPanelPrefab;
        [SerializeField] private Button displayRemingStaminaTime;
        [SerializeField] private Button displayRemingRaidPointTime;
        [SerializeField] private GameObject remingStaminaArea;
        [SerializeField] private GameObject remingRaidPointArea;
        #endregion


        [SerializeField] private RectTransform headerBase;
        [SerializeField] private ProfilePageDialog profilePageDialogPrefab = default;

        /// <summary>
        /// Captured once in Bind from headerBase; the hide position lies above the shown one by
        /// twice the header height.
        /// </summary>
        private Vector2 headerShowPos, headerHidePos;
        /// <summary>
        /// The running slide animation, disposed before each new slide so that two moves never
        /// compete for the header.
        /// </summary>
        private IDisposable moveheader;

        /// <summary>
        /// While this is non-null, clicking the home button on Home does not open a second profile
        /// dialog.
        /// </summary>
        private ProfilePageDialog _profilePageDialog = null;

        /// <summary>
        /// Upper bound of the experience slider, so a fully completed level fills only 0.7 of the
        /// bar instead of 1.
        /// </summary>
        private const float expProgressMax = 0.7f;


        /// <summary>
        /// Clears every header text so that nothing shows until the first refresh writes real
        /// values.
        /// </summary>
        void Awake()
        {
            levelText.text = string.Empty;
            staminaText.text = string.Empty;
            staminaRecoveryTimeText.text = string.Empty;
            raidAllPointRecoveryTimeText.text = string.Empty;
            raidOnePointRecoveryTimeText.text = string.Empty;
            goldText.text = string.Empty;
            gemText.text = string.Empty;
        }

        public override void Bind(SceneModel model)
        {
            SceneModel = model;

            // The level badge shows only on Home and the home image shows everywhere else, so
            // exactly one of the two is active after each load.
            model.Loader.OnLoadCompleted.Subscribe(flag => 
            {
                this.homeButtonLevel.SetActive(flag == SceneFlag.Home);
                this.homeButtonImageOnHome.SetActive(!(flag == SceneFlag.Home));
            }).AddTo(Disposables);

            model.Loader.OnLoadCompleted
                .Where(f => f == SceneFlag.Home)
                .Subscribe(flag =>
                {
                })
                .AddTo(Disposables);

            var home = model.FindModel<HomeModel>();

            // Leaving HomeMain returns the canvas to the default sorting layer and turns off its
            // sorting override.
            model.View.OnLayerLeaveFrom(ViewLayerFlagName.HomeMain).Subscribe(layerFlag =>
            {
                Canvas canvas = GetComponent<Canvas>();
                string sortingLayerName = SceneWorld.GetSortingLayerName(SceneWorld.Group.Default);
                canvas.sortingLayerName = sortingLayerName;
                canvas.overrideSorting = false;
            }).AddTo(Disposables);

            // Entering HomeMain overrides sorting and moves the canvas onto the middle canvas
            // effect layer.
            model.View.OnLayerChangeTo(ViewLayerFlagName.HomeMain).Subscribe(layerFlag =>
            {
                Canvas canvas = GetComponent<Canvas>();
                canvas.overrideSorting = true;
                string sortingLayerName = SceneWorld.GetSortingLayerName(SceneWorld.Group.MiddleCanvasEffect);
                canvas.sortingLayerName = sortingLayerName;
            }).AddTo(Disposables);


            // AddTo(this) ties the subscription to the GameObject's lifetime, and Disposables ties
            // it to the binder.
            model.View.OnPlayerCoreDataUpdated.Subscribe(_ =>
            {
                RefreshHeader();
            })
            .AddTo(this)
            .AddTo(Disposables);

            // A home parameter refresh redraws the whole header, including stamina.
            home.OnRefreshParameter.Subscribe(_ =>
            {
                RefreshHeader();
            })
            .AddTo(this)
            .AddTo(Disposables);

#pragma warning disable CS4014 // この呼び出しは待機されていないため、呼び出しが完了する前に現在のメソッドの実行が続行されます。
            // This stream redraws only the stamina part of the header.
            home.OnRefreshStamina.Subscribe(_ =>
            {
                RefreshStamina();
            })
            .AddTo(this)
            .AddTo(Disposables);

            homeButton.OnClick(async a =>
            {
                // Clicks are ignored until the world background has finished changing.
                if (!model.World.isChangedBackground)
                {
                    return;
                }

                // Away from Home, the click loads Home only once the cooldown has passed. On Home,
                // it opens the profile dialog instead. Away from Home inside the cooldown, it does
                // nothing.
                if (model.Loader.LastLoadedTime + LOAD_HOME_REST < Time.realtimeSinceStartup &&
                    model.Loader.CurrentScene != SceneFlag.Home)
                {
                    await model.Loader.Load(SceneFlag.Home, wait: true);
                }
                else if (model.Loader.CurrentScene == SceneFlag.Home)
                {
                    // Open profile page dialog
                    if (_profilePageDialog == null)
                    {
                        // The profile and favourite unit are fetched first because the stand image
                        // and the background sprite are built from their fields.
                        var profileInfo = await ProfileService.Instance.GetMyProfileInfo();
                        var favoriteUnitInfo = UnitService.Instance.GetFavoriteUnit();

                        var sprite = await UnitStandImageSetting.CreateInstance(favoriteUnitInfo.UnitId.Value,favoriteUnitInfo.VariationNumber).Load(true);
                        var backGroundSprite = await BackgroundImageSetting.CreateInstance(profileInfo.Theme.ResourcePath).Load(true);

                        // The dialog is deployed only after both sprites have loaded, so it is
                        // shown with everything it needs.
                        _profilePageDialog = await ProfilePageDialog.DeployAsDialog(profilePageDialogPrefab, this);
                        _profilePageDialog.Show(new ProfilePageDialog.ShowParameterType()
                        {
                            isOwnProfile = true,
                            playerProfileEntity = profileInfo,
                            favoriteUnitSprite = sprite,
                            backgroundSprite = backGroundSprite,
                            unitEntity = favoriteUnitInfo
                        });
                    }
                    
                }
            }, interval: 0.5f);

            menuButton.OnClick(async _ =>
            {
                // Each click deploys a fresh menu dialog, and its hide callback sets menuButton
                // back to interactable.
                var homeMenuDialog = await HomeMenuDialog.DeployAsDialog(homeMenuDialogPrefab, this);

                var showParameter = new HomeMenuDialog.ShowParameter
                {
                    OnDialogHide = () => { menuButton.interactable = true; }
                };

                homeMenuDialog.Show(showParameter);

            }, interval: 0.5f);

            optionButton.OnClick(x =>
            {
                model.View.ShowDialog(new OptionDialogArgs());
            }, interval: 0.5f);

            // Once the option dialog closes, the emote player reloads only when the current scene
            // is Home and the dialog's arguments request it.
            model.View.OnHideDialog.Where(x => x.args is OptionDialogArgs).Subscribe(x =>
            {
                if (model.Loader.CurrentScene != SceneFlag.Home)
                {
                    return;
                }

                if (((OptionDialogArgs)x.args).reloadEmotePlayer)
                {
                    home.InvokeEmotePlayerReload();
                }
            })
            .AddTo(Disposables);

            gemPlusButton.OnClick(a =>
            {
                // If the player confirms, the handler loads the Shop scene, or switches the shop
                // tab to Point when Shop is already loaded. Cancelling does nothing.
                model.View.ShowConfirmDialog("確認", "ショップで冥霊石を購入しますか？",
                    async () =>
                    {
                        if (this.SceneModel.Loader.CurrentScene != SceneFlag.Shop)
                        {
                            await model.Loader.Load(SceneFlag.Shop, wait: true);
                        }
                        else this.SceneModel.FindModel<ShopPageModel>().TabMenu.CurrentTab = ShopTabType.Point;
                    }, () => { }
                );
            }, interval: 0.5f);

            // The handler awaits the recovery dialog and any shop load that follows, all within
            // the 0.5 s click interval wrapper.
            plusStaminaButton.OnClick( async _ =>
            {
                await ShowRecoveryItemDialogAsync();
            }, interval: 0.5f);

            displayRemingStaminaTime.OnClick(_ =>
            {
                // Each click flips the stamina recovery-time area between visible and hidden.
                this.remingStaminaArea.SetActive(this.remingStaminaArea.activeSelf ? false : true);
            }, interval: 0.5f);

            // Each click flips the raid point recovery-time area between visible and hidden.
            displayRemingRaidPointTime.OnClick(_ =>
            {
                this.remingRaidPointArea.SetActive(this.remingRaidPointArea.activeSelf ? false : true);
            }, interval: 0.5f);

            headerShowPos = new Vector2(headerBase.anchoredPosition.x, headerBase.anchoredPosition.y);
            // With a shown y of -50 and a header height of 100, the hidden y is -50 + 200 = 150,
            // which moves the header fully off its anchor area.
            headerHidePos = new Vector2(headerShowPos.x, headerShowPos.y + (headerBase.rect.height * 2));
            // The bool that arrives here is true when the header should be visible, and it is
            // passed straight to HomeUIHidden.
            home.OnIsHidenHomeUI.Subscribe(b =>
            {
                HomeUIHidden(b);
            });

            // The debug button is always hidden after Bind.
            debugButton.gameObject.SetActive(false);

            BindForTutorial(home);
        }

        /// <summary>
        /// [チュートリアル] HomeHeaderにあるホーム遷移ボタンをシナリオがおしたことを伝えるためのメソッド
        /// シナリオからの引数を、空オブジェクトでもらえない(メソッドが見つからないのエラーを吐く)ため
        /// object型で受け取っているようにしている
        /// </summary>
        /// <param name="obj"></param>
        public void SendHeaderHomeButtonToScenario(object obj)
        {
            (obj as Action<Button>)?.Invoke(homeButton);
        }

        public void RefreshStamina()
        {
            // When the cache is empty the method returns and leaves the current stamina texts
            // unchanged.
            HomeStatusParameter parameter = HomeService.Instance.GetCachedHomeStatusParameter();

            if (parameter == null)
            {
                return;
            }

            staminaText.text = parameter.Stamina.ToString() + "/" + parameter.StaminaMax.ToString();

            HourMinute hourMinute;
            // At or above the maximum, no recovery is pending, so a fixed zero time is shown.
            if (parameter.StaminaMax <= parameter.Stamina)    //  スタミナ MAX の場合は回復時間 00:00 を表示する.
            {
                staminaRecoveryTimeText.text = "00:00";
            }
            else
            {
                hourMinute = GetHourMinute(parameter.StaminaRecoveryTime);
                staminaRecoveryTimeText.text = string.Format("{0:00}:{1:00}", hourMinute.Hour, hourMinute.Minutes);
            }

            // The ratio is capped at 1 so that overflow stamina, such as 120/100 giving 1.2, shows
            // as a full bar.
            var pointPersantage = (float)parameter.Stamina / (float)parameter.StaminaMax;
            staminaSlider.value = pointPersantage > 1 ? 1: pointPersantage;
        }

        private void RefreshHeader()
        {
            // A missing cache logs a warning and leaves the whole header unchanged.
            HomeStatusParameter parameter = GeServerAgent.ServerProvider.Model.Home.GetCachedHomeStatusParameter();

            if (parameter == null)
            {
                GeLogger.Warning("playerStatusParameter is null...");
                return;
            }

            RefreshStamina();
            levelText.text = parameter.Level.ToString();
            goldText.text = parameter.Gold.ToString();
            gemText.text = parameter.Gems.ToString();

            var expBarPersantage = 0f;
            // The experience span of the current level runs from its start experience to
            // NextLevelExpTarget.
            var levelStartExp = Player.GetLevelStartExp(parameter.Level);
            var nextLevelExpTarget = parameter.NextLevelExpTarget;
            var expBorder = nextLevelExpTarget - levelStartExp;
            // NextLevelExp is treated as the amount still needed, so subtracting it from the span
            // gives the progress. For example, a start of 1000, a target of 1500 and 200 remaining
            // give a span of 500 and progress of 300, so 300 / 500 = 0.6, scaled to 0.42.
            var nextLevelExp = nextLevelExpTarget - levelStartExp - parameter.NextLevelExp;

            // A span of zero or less skips the division and leaves the bar at 0.
            if (0 < expBorder)
            {
                expBarPersantage = (float)nextLevelExp / (float)expBorder;
                expBarPersantage *= expProgressMax;
            }
            // Negative or NaN results clamp to 0, and anything above expProgressMax clamps to it.
            if (expBarPersantage < 0 || float.IsNaN(expBarPersantage))
            {
                expBarPersantage = 0f;
            }
            else if (expProgressMax < expBarPersantage)
            {
                expBarPersantage = expProgressMax;
            }

            expSlider.value = expBarPersantage;


            {
                var raidPoint = parameter.RaidPoint;
                // The count shown is the current point total over the number of bar images, not
                // RaidPointMax.
                currentRaidPointText.text = string.Format("{0}/{1}", raidPoint, raidPointBarImages.Length);

                // Bar i is lit when i + 1 <= raidPoint, so 3 points with 5 images light the first
                // three bars.
                for (int i = 0; i < raidPointBarImages.Length; i++)
                {
                    raidPointBarImages[i].gameObject.SetActive(i+1 <= raidPoint);
                }

                if (parameter.RaidPointMax <= parameter.RaidPoint)  //  レイドポイント MAX の場合は回復時間 00:00 を表示する.
                {
                    raidOnePointRecoveryTimeText.text = "00:00";
                    raidAllPointRecoveryTimeText.text = "00:00";
                }
                else
                {
                    var hourMinute = GetHourMinute(parameter.RaidPointRecoveryTime);
                    // The one-point time shows only the minutes as 00:mm, with zero minutes shown
                    // as 01:00. A recovery time of 2 h 15 m shows 00:15 for one point and 02:15
                    // for all points.
                    raidOnePointRecoveryTimeText.text = hourMinute.Minutes == 0 ? "01:00" : string.Format("00:{0:00}", hourMinute.Minutes);
                    raidAllPointRecoveryTimeText.text = string.Format("{0:00}:{1:00}", hourMinute.Hour, hourMinute.Minutes);
                }
            }
        }

        private async Task ShowRecoveryItemDialogAsync()
        {
            bool shouldGoToShop = false;

            // サーバーデータよりスタミナパラーメータ取得.
            HomeStatusParameter parameter = HomeService.Instance.GetCachedHomeStatusParameter();

            // The panel's go-to-shop callback only sets a flag. The shop load happens after the
            // panel finishes, so the two never overlap.
            await BattleMapStaminaRecoverPanel.ShowAsync(
                SceneModel, 
                RecoveryItemType.Stamina, 
                staminaRecoverPanelPrefab,
                () => { shouldGoToShop = true; },
                0);

            if (shouldGoToShop == false)
            {
                return;
            }

            // The shop opens on the Stone tab with the Point exchange type.
            await SceneModel.Loader.LoadShopAsync(SceneModel,
                ShopTabType.Stone,
                ExchangeType.Point,
                null);
        }

        private void HomeUIHidden(bool IsNotHidden)
        {
            // Both directions use a 0.25 s sine ease in/out.
            var duration = 0.25f;
            var easing = CurveUtil.Easing.SinEaseInOut;
            // Disposing the previous slide first means a rapid toggle starts a new move from the
            // current position.
            moveheader?.Dispose();
            if (IsNotHidden)
            {
                moveheader = Observable.WhenAll(headerBase.Anim().MoveTo(headerShowPos, time: duration, easing: easing)).Subscribe();
            }
            else
            {
                moveheader = Observable.WhenAll(headerBase.Anim().MoveTo(headerHidePos, time: duration, easing: easing)).Subscribe();
            }
        }

        private void BindForTutorial(HomeModel home)
        {
            // The tutorial names a method that is looked up among this binder's public instance
            // methods. ObjectType is passed as its only argument, or no arguments are passed when
            // ObjectType is null. An unknown name does nothing.
            home.TutorialModel.OnInvokeMethod
                .Subscribe(arg =>
                {
                    if (arg == null)
                    {
                        return;
                    }
                    // メソッドを探す
                    var method = GetType().GetMethod(arg.MethodName); 
                    // 引数の用意("objectType"の値がnullになる対策)
                    var args = arg.ObjectType != null ? new object[] { arg.ObjectType } : null; 
                    method?.Invoke(this, args); // メソッドの引数にobject型nullは入らない...(引き数の数もわかんなくなりそうなので、UIButtonはこっちで処理したほうが良さげ)
                })
                .AddTo(this)
                .AddTo(home);

            // The scenario's callback receives the actual homeButton so that it can act on it.
            home.TutorialModel.Header.OnHomeHeaderHomeButton
                .Subscribe(arg =>
                {
                    arg?.SendHeaderHomeButtonToScenario?.Invoke(homeButton);
                })
                .AddTo(this)
                .AddTo(home);
        }
    }
}
