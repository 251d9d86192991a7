/*
 * Builds the gacha result screen from a draw result and drives the dialogs that follow it. Refresh
 * turns each result entry into a unit or item icon, moves the icons into a preset slot list chosen
 * by result count, and pushes a unit/item summary onto a subject. Bind subscribes to that subject
 * to deploy the draw animation dialog, hiding this panel, the main canvas, the background group
 * and the foreground camera while it plays. When the animation hides, everything is restored and
 * OnShowEpisodeDialog runs, which opens the newcomer panel or goes straight to the rainbow coin,
 * bonus reward and tutorial callbacks. OnPanelDeploy must run before Refresh, because it creates
 * the once-again button and wires the subscriptions Refresh depends on.
 */
using GeServerAgent;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using System;
using UnityEngine.Rendering;
using System.Threading.Tasks;
using Gemini.Gacha;

namespace Gemini.Gacha
{
    /// <summary>
    /// Panel hosted by a GachaResultDialog; _parentDialog is the dialog whose Hide is called by
    /// both buttons.
    /// </summary>
    public class GachaResultDialogPanel : DialogPanelBase<GachaResultDialog, GachaResultDialog.ShowParameterType>
    {
        /// <summary>
        /// Loaded once in OnPanelDeploy, and its sprite is assigned to backgroundImage.
        /// </summary>
        [SerializeField]
        private BackgroundImageSetting bgImageSetting;

        [SerializeField]
        private Image backgroundImage;

        /// <summary>
        /// Every result icon is first created under this root and then reparented into a slot by
        /// MakeIcons.
        /// </summary>
        [SerializeField]
        private RectTransform resultIconRoot;

        /// <summary>
        /// 閉じるボタン。
        /// </summary>
        [SerializeField]
        private Button closeButton;

        /// <summary>
        /// ボタン配置
        /// </summary>
        [SerializeField]
        private ButtonHolderMediumWide buttonHolder;

        /// <summary>
        /// もう一度引くボタン。
        /// </summary>
        private Button _onceAgainButton;

        /// <summary>
        /// 演出用アニメーションダイアログ。
        /// </summary>
        [SerializeField]
        private GachaAnimationDialog gachaAnimationDialogPrefab;

        /// <summary>
        ///入手した結果が新キャラの場合に表示するデータ
        /// </summary>
        [SerializeField]
        private GachaNewComerPanel GachaNewComerPanelPrefab;

        /// <summary>
        /// Instantiated under the dialog canvas only when the action built by
        /// InstantiateGetRainbowCoinDialogAct runs.
        /// </summary>
        [SerializeField]
        private GachaGetRainbowCoinDialog GachaGetRainbowCoinDialogPrefab;

        /// <summary>
        /// ボーナス受け取り画面
        /// </summary>
        [SerializeField]
        private GameObject bonusPanel;

        /// <summary>
        /// Template cloned once per reward item in ShowBonusReward, then shrunk by iconScale.
        /// </summary>
        [SerializeField] private TextIcon textIconBase;

        [SerializeField]
        private int constraintCount = 5;

        [SerializeField]
        private float cellSize = 110;

        [SerializeField]
        private float spacing = 10;


        /// <summary>
        ///  演出その３登場キャラ 集合場所
        /// </summary>
        [SerializeField]
        private List<RectTransform> resultIconRootList = new List<RectTransform>();

        // 一括ガチャのキャラの生成場所（1)
        [SerializeField]
        private List<GameObject> _gachaResultRoot1 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(2)
        [SerializeField]
        private List<GameObject> _gachaResultRoot2 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(3)
        [SerializeField]
        private List<GameObject> _gachaResultRoot3 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(4)
        [SerializeField]
        private List<GameObject> _gachaResultRoot4 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(5)
        [SerializeField]
        private List<GameObject> _gachaResultRoot5 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(6)
        [SerializeField]
        private List<GameObject> _gachaResultRoot6 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(7)
        [SerializeField]
        private List<GameObject> _gachaResultRoot7 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(8)
        [SerializeField]
        private List<GameObject> _gachaResultRoot8 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(9)
        [SerializeField]
        private List<GameObject> _gachaResultRoot9 = new List<GameObject>();

        // 一括ガチャのキャラの生成場所(10)
        [SerializeField]
        private List<GameObject> _gachaResultRoot10 = new List<GameObject>();

        /// <summary>
        /// Slot list used when a draw yields eleven icons, since the table key is the icon count.
        /// </summary>
        [SerializeField]
        private List<GameObject> _gachaResultRoot11 = new List<GameObject>();


        /// <summary>
        /// Maps an icon count (1 to 11) to the slot list whose entries receive the icons in order;
        /// built lazily on the first Refresh.
        /// </summary>
        private Dictionary<int, List<GameObject>> _gachaResultTable;

        /// <summary>
        /// Parameters from the latest Refresh, read later by the button handlers and the deferred
        /// dialog actions.
        /// </summary>
        private GachaResultDialog.ShowParameterType _param;

        /// <summary>
        /// Refresh emits one summary per call, and the subscription made in Bind turns each
        /// emission into a new animation dialog.
        /// </summary>
        private Subject<GachaResultEntityInfo> _startGachaAnimation = new Subject<GachaResultEntityInfo>();

        /// <summary>
        /// Shrink factor for bonus reward icons; also applied to icon height when sizing the grid
        /// cells.
        /// </summary>
        private readonly float iconScale = 0.75f;

        public override bool UseDialogFrame
        {
            get { return false; }
        }



        /// <summary>
        /// Run when the animation dialog hides: either the follow-up dialog chain or a callback
        /// that plays the newcomer panel.
        /// </summary>
        private Action OnShowEpisodeDialog { get; set; }

        /// <summary>
        /// Run when the animation switches into its viewing mode; only set when the draw has new
        /// units, and it creates the newcomer panel and arms OnShowEpisodeDialog.
        /// </summary>
        private Action OnGenerateEpisodeDialog { get; set; }
                    
        /// <summary>
        /// Rebuilds the screen for one draw result. The number of icons produced must be a key of
        /// _gachaResultTable (1 to 11), or MakeIcons throws. Entries carrying neither a unit id nor
        /// an item id produce no icon.
        /// </summary>
        public void Refresh(GachaResultDialog.ShowParameterType param)
        {
            //一括ガチャの生成場所を入れる
            if (_gachaResultTable == null)
            {
                // Each key is an icon count; a ten-result draw uses _gachaResultRoot10 and fills
                // its slots 0 through 9.
                _gachaResultTable = new Dictionary<int, List<GameObject>>
                {
                    {1, _gachaResultRoot1},
                    {2, _gachaResultRoot2},
                    {3, _gachaResultRoot3},
                    {4, _gachaResultRoot4},
                    {5, _gachaResultRoot5},
                    {6, _gachaResultRoot6},
                    {7, _gachaResultRoot7},
                    {8, _gachaResultRoot8},
                    {9, _gachaResultRoot9},
                    {10, _gachaResultRoot10 },  
                    {11, _gachaResultRoot11 },  
                };
            }

            _param = param;

            SceneModel.View.Block = true;

            //一括ガチャの生成場所をリセット(初回は打たない）
            foreach (var list in resultIconRootList)
            {
                // Destroy is deferred to the end of the frame, so iterating the children while
                // destroying them does not disturb the loop.
                foreach (Transform child in list.transform)
                {
                    if (child.gameObject != null)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }

            //結果表示用ユニット・アイコン
            var icons = new List<IconBase>();
            List<UnitEntity> stageEntities = new List<UnitEntity>();

            //結果表示用ユニット・NEW判定
            Dictionary<UnitEntity, bool> unitDict = new Dictionary<UnitEntity, bool>();

            //結果表示用アイテム
            List<BaseItemEntity> itemEntities = new List<BaseItemEntity>();
            //召喚したUnitをいれて重複を防ぐ
            List<long> unitIds = new List<long>();

            //表示順番
            foreach (var i in _param.DrawResult.ResultItems)
            {
                //召喚結果がUnitだった場合
                if (i.UnitId != null)
                {
                    //Entity
                    var entity = ServerProvider.Model.Unit.CreateEmptyUnitEntity(i.UnitId.Value, unitRank: 0, memoryRank: 1);
                    // Converted to SecretLong so it can be compared against NewUnitIds and the
                    // local unitIds list.
                    SecretLong secretId = entity.UnitId;
                    stageEntities.Add(entity);
                    UnitIcon unitIcon = UnitIcon.GetInstance(entity, resultIconRoot);
                    // Replaces the click handler with a no-op, so tapping a result icon does
                    // nothing.
                    unitIcon.OnClick = (UnitEntity clickedEntity, UnitIcon icon) => { };

                    bool isNew = false;
                    //初取得の場合のみNEWマーク表示
                    //初取得UnitのIDが取得Unit群の中にあり、新キャラと判定されたUnitのIDと被っていない場合表示するように条件を加える
                    if (_param.DrawResult.NewUnitIds.Contains(secretId) && !unitIds.Contains(secretId))
                    {
                        isNew = true;
                        // Recorded so a repeat of the same new unit in one draw is not flagged; if
                        // unit A is new and appears twice, only the first icon gets NEW.
                        unitIds.Add(secretId);
                    }

                    unitIcon.LoadFaceImage();
                    unitIcon.ShowNewIcon(isNew);

                    icons.Add(unitIcon);
                    // The NEW flag travels with the entity into the animation summary, keeping the
                    // animation consistent with the icons.
                    unitDict.Add(entity, isNew);
                }

                //召喚結果がアイテムだった場合
                else if (i.ItemId != null)
                {
                    // The raw type and quantity from the result are cast to the master lookup's
                    // ItemType and int.
                    var itemEntity = ItemService.Instance.GetMasterItem((ItemType)i.ItemType, i.ItemId, (int)i.Quantity);
                    var prefab = CommonComponentPrefabCache.Instance.MakeItemIcon(resultIconRoot, itemEntity, false, true, null, true);
                    if (itemEntity.ItemType == ItemType.RainbowCoin)
                    {
                        // Only rainbow coin icons show their quantity here.
                        prefab.ShowItemQuantity(true);
                    }

                    if (i.hasEquipmentPlusValue())
                    {
                        int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(itemEntity.Id);
                        // The second argument is true when the rolled value reaches the
                        // accessory's maximum; a PlusValue of 5 with a maximum of 5 passes true.
                        // The value is also copied onto the entity sent to the animation.
                        prefab.SetPulsValue(i.PlusValue, i.PlusValue >= maxPlusValue);
                        itemEntity.PlusValue = i.PlusValue;
                    }

                    icons.Add(prefab);
                    itemEntities.Add(itemEntity);
                }
            }

            // Emitted synchronously to Bind's subscriber, which starts deploying the animation
            // dialog; the handlers assigned below are read only when that dialog changes mode or
            // hides.
            _startGachaAnimation.OnNext(new GachaResultEntityInfo
            {
                Units = unitDict,
                Items = itemEntities
            });

            //一括ガチャの結果をセット
            MakeIcons(icons);

            // Page model whose tutorial callback closes out every branch of the follow-up chain.
            var gachaModel = SceneModel.FindModel<GachaPageModel>();

            // Follow-up chain after the result reveal. With coins gained, the coin dialog is
            // built. With a nonzero RewardId, the bonus dialog is shown first and the coin dialog,
            // or the tutorial callback if there is none, runs after it closes. With neither, the
            // tutorial callback is invoked and cleared at once.
            Action dialogAct = () =>
            {
                Action action = null;
                //入手したレインボーコイン枚数が0より大きい場合
                if (_param.DrawResult.GainedRainbowCoin > 0)
                {
                    action = InstantiateGetRainbowCoinDialogAct(_param.DrawResult.GainedRainbowCoin);
                }

                if (_param.DrawResult.RewardId != 0)
                {
                    if (action == null)
                    {
                        action = () =>
                        {
                            gachaModel?.Tutorial.OnUndeployGachaAnimationAct?.Invoke();
                            gachaModel.Tutorial.OnUndeployGachaAnimationAct = null;
                        };
                    }

                    // Returns here, so the action runs only from ShowBonusReward's close callback,
                    // about 0.5 seconds after that dialog closes.
                    ShowBonusReward(action, _param.DrawResult.RewardId);
                    return;
                }

                if (action == null)
                {
                    gachaModel?.Tutorial.OnUndeployGachaAnimationAct?.Invoke();
                    gachaModel.Tutorial.OnUndeployGachaAnimationAct = null;
                    return;
                }

                action();
            };

            
            // New units add a newcomer presentation between the animation and the follow-up chain.
            if (0 < _param.DrawResult.NewUnitIds.Count)
            {
                // Invoked from the animation's mode change; it creates the newcomer panel early,
                // and its playback waits for OnShowEpisodeDialog after the animation hides.
                OnGenerateEpisodeDialog = () =>
                {
                    var canvasObj = GameObject.Find("4-DialogCanvas");
                    var newComerDialog = Instantiate(GachaNewComerPanelPrefab, canvasObj.transform);
                    newComerDialog.SceneModel = SceneModel;
                    OnShowEpisodeDialog = async () =>
                    {
                        // When the newcomer panel finishes, it is destroyed and dialogAct runs
                        // once; nulling dialogAct makes any repeated completion fall back to the
                        // tutorial callback.
                        newComerDialog.OnCompleted = () =>
                        {
                            if (newComerDialog != null)
                            {
                                Destroy(newComerDialog.gameObject);
                            }

                            newComerDialog = null;

                            if (dialogAct == null)
                            {
                                gachaModel?.Tutorial.OnUndeployGachaAnimationAct?.Invoke();
                                gachaModel.Tutorial.OnUndeployGachaAnimationAct = null;
                            }
                            else
                            {
                                dialogAct?.Invoke();
                                dialogAct = null;
                            }
                        };

                        // The background must finish loading before playback starts.
                        await newComerDialog.SetBackGround();
                        newComerDialog.Play(gachaModel.NewUnitSpriteList);
                        // The sprite list lives on the page model; it is cleared right after being
                        // handed to Play so the next draw starts from an empty list.
                        gachaModel.NewUnitSpriteList.Clear();
                    };
                };
            }
            else
            {
                // Without new units, nothing is created on mode change, and the animation's hide
                // leads straight to the follow-up chain.
                OnGenerateEpisodeDialog = null;
                OnShowEpisodeDialog = dialogAct;
            }

            // もう一度引けない場合は「もう一度引く」を非表示に
            if (_param.DrawResult.Payment == null
                || _param.DrawResult.Payment.PaymentMethodType == GachaPaymentMethodType.FriendPoint
                || _param.GachaPageModel.CurrentGachaViewEntity.IsStepUpGacha
                || !_param.IsOnceAgain)
            {
                // The button is hidden for unpaid, friend point or step-up draws, or when
                // IsOnceAgain is false. The return skips all lock checks below.
                _onceAgainButton.gameObject.SetActive(false);
                buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);

                // もう一度引くを非表示にした場合、閉じるボタンを中央に
                Vector3 pos = closeButton.transform.position;
                // Sets the world-space x to 0, which the surrounding comment treats as the
                // horizontal centre.
                pos.x = 0;
                closeButton.transform.position = pos;
                return;
            }
            //指定した金額が足りない時ボタンをロック
            else if (_param.ConfirmDialogParam.AfterAmount < _param.ConfirmDialogParam.Price * _param.DrawCount
                && _param.DrawResult.Payment.PaymentMethodType != GachaPaymentMethodType.DarkMatterAmulet
                && _param.DrawResult.Payment.PaymentMethodType != GachaPaymentMethodType.LapisAmulet)
            {
                // Locks when the remaining amount cannot cover another round; for example,
                // AfterAmount 2500 with Price 300 × DrawCount 10 = 3000 locks. Amulet payments
                // stay enabled, because the click handler offers the shop instead.
                _onceAgainButton.interactable = false;
                buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
            }

            // During the tutorial, the button is locked whatever the balance.
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                _onceAgainButton.interactable = false;
                buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
            }
            else
            {
                //無料1回引きが終了していた場合ボタンを無効にする
                var freeGacha = _param?.GachaPageModel?.CurrentGachaViewEntity?.GachaPayment?.FirstOrDefault(
                    p => p.PaymentId == _param.DrawResult.Payment.PaymentId);
                // Looks up the gacha payment with the same id as the one just used, and locks the
                // button when that payment reports it cannot be played again.
                if (freeGacha != null && freeGacha.CanPlay == false)
                {
                    _onceAgainButton.interactable = false;
                    buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
                }
            }
        }


        /// <summary>
        /// Captures the count, page model and dialog canvas now, but instantiates the coin dialog
        /// only when the returned action runs. Closing that dialog destroys it and then invokes and
        /// clears the tutorial callback.
        /// </summary>
        private Action InstantiateGetRainbowCoinDialogAct(int rainbowMedalCnt)
        {
            int medalCnt = rainbowMedalCnt;
            var gachaModel = SceneModel.FindModel<GachaPageModel>();
            var dialogCanvas = GameObject.Find("4-DialogCanvas");
            return () =>
            {
                var clone = GachaGetRainbowCoinDialog.Instantiate(GachaGetRainbowCoinDialogPrefab, dialogCanvas.transform, medalCnt);
                clone.OnClickClose = () =>
                {
                    if (clone != null)
                    {
                        UnityEngine.Object.Destroy(clone.gameObject);
                    }
                    gachaModel?.Tutorial.OnUndeployGachaAnimationAct?.Invoke();
                    gachaModel.Tutorial.OnUndeployGachaAnimationAct = null;
                };
            };
        }

        /// <summary>
        /// Bind。
        /// </summary>
        /// <param name="model">SceneModel。</param>
        private void Bind(SceneModel model)
        {
            // Called once from OnPanelDeploy; the subscriptions made here live as long as this
            // panel.
            var gachaModel = model.FindModel<GachaPageModel>();

            // While the tutorial bans this button, clicks are ignored; otherwise the parent dialog
            // hides before OnClose runs.
            this.closeButton.OnClick(_ =>
            {
                //チュートリアル中に指定のボタン以外は無効にする
                if (gachaModel.Tutorial.IsBanButton(closeButton))
                {
                    return;
                }

                _parentDialog.Hide();
                _param.OnClose?.Invoke();
            });


            // Does not draw again itself; it stores the draw count and payment on the page model
            // for the page to use, then hides the dialog.
            _onceAgainButton.OnClick(_ =>
            {
                GachaPaymentEntity paymentInfo = _param.ConfirmDialogParam.Payment;

                if (_param.DrawResult.Payment.PaymentMethodType == GachaPaymentMethodType.DarkMatterAmulet
                    || _param.DrawResult.Payment.PaymentMethodType == GachaPaymentMethodType.LapisAmulet)
                {
                    // For amulet payments, the payment is re-picked from the current gacha by
                    // matching DrawCount; First throws if no payment has that count.
                    int beforeDrawCount = _param.ConfirmDialogParam.Payment.DrawCount;

                    paymentInfo =
                        _param.GachaPageModel.CurrentGachaViewEntity.GachaPayment
                            .Where(p => p.DrawCount == beforeDrawCount).First();
                }


                //支払い回数が足りない時の代替え処理
                if (_param.ConfirmDialogParam.AfterAmount < paymentInfo.Price * _param.DrawCount)
                {
                    //冥霊石で支払っていた場合
                    if (_param.DrawResult.Payment.PaymentMethodType == GachaPaymentMethodType.DarkMatterAmulet
                        || _param.DrawResult.Payment.PaymentMethodType == GachaPaymentMethodType.LapisAmulet)
                    {
                        // An amulet shortage offers a jump to the shop's point tab and returns
                        // without hiding. Other payment types fall through, since Refresh has
                        // already locked the button for them.
                        SceneModel.View.ShowConfirmDialog("確認", "冥霊石が足りません。冥霊石を購入しますか？",
                            async () =>
                            {
                                SceneModel.FindModel<ShopPageModel>().InitialShopTabType = ShopTabType.Point;
                                await SceneModel.Loader.Load(SceneModel, SceneFlag.Shop, ViewLayerFlagName.ShopMain, true);
                            },
                            null,
                            "ショップへ");

                        return;
                    }
                }

                _param.GachaPageModel.nextGachaDrawCount = _param.DrawCount;
                _param.GachaPageModel.Payment = paymentInfo;

                _parentDialog.Hide();
            });

            // The original camera depth is captured here so the animation's hide handler can
            // restore it.
            var mainCamera = Camera.main;
            var depth = mainCamera.depth;

            // Looked up by name once at bind time; the animation handlers toggle these cached
            // objects.
            var canvasCache = GameObject.Find("1-MainCanvas").GetComponent<Canvas>();
            var backgroundCache = GameObject.Find("0-BackgroundGroup");

            _startGachaAnimation.Subscribe(async info =>
            {
                // Passed to the animation dialog and run when it switches modes. The foreground
                // camera's depth drops to 0, and the main canvas and background group are turned
                // off so only the animation shows; the newcomer panel is also created then.
                Action onChangeGachaAnimationMode = () =>
                {
                    SceneModel.View.InvokeBlockerForTutorial(new BlockerForTutorialInfo
                    {
                        MethodName = "HideTutorialBlocker",
                    });

                    //前景カメラの深度を下げることで背景のみ表示する
                    mainCamera.depth = 0f;
                    //キャンバスのレンダラーを無効化
                    canvasCache.enabled = false;

                    backgroundCache.SetActive(false);

                    OnGenerateEpisodeDialog?.Invoke();
                };

                // Each emission deploys a fresh animation dialog with this panel as its deployer.
                var panel = await DialogComponentBase<GachaAnimationDialog.ShowParameterType>.DeployAsDialog<GachaAnimationDialog>(gachaAnimationDialogPrefab, this);

                // Undoes the mode switch and the deactivation at the end of this handler, then
                // continues to the newcomer panel or the follow-up chain.
                panel.OnHide(() =>
                {
                    //カメラの深度等を戻す
                    mainCamera.depth = depth;
                    //キャンバスのレンダラーを有効化
                    canvasCache.enabled = true;
                    backgroundCache.SetActive(true);
                    gameObject.SetActive(true);

                    OnShowEpisodeDialog?.Invoke();
                });

                panel.Show(new GachaAnimationDialog.ShowParameterType
                {
                    DrawResult = info,
                    //背景撮影ダイアログから「ガチャを見る」ボタンを押した際に実行するメソッド
                    OnChangeGachaAnimationMode = onChangeGachaAnimationMode
                });

                // This panel stays hidden until the animation dialog's hide handler reactivates
                // it.
                gameObject.SetActive(false);
            }).AddTo(this);

            // Lets the tutorial call any public method of this panel by name through reflection;
            // for example, MethodName "SendCloseButtonToScenario" with ObjectType passed as its
            // one argument. An unknown name returns null from GetMethod and is ignored, and a null
            // ObjectType calls the method with no arguments. The subscription is disposed with
            // this panel or with the page model.
            gachaModel.Tutorial.OnInvokeMethod.Subscribe(arg =>
            {
                if (arg == null)
                {
                    return;
                }

                var method = GetType().GetMethod(arg.MethodName);
                object[] ary = null;
                if (arg.ObjectType != null)
                {
                    ary = new object[] { arg.ObjectType };
                }
                method?.Invoke(this, ary);
            }).AddTo(this).AddTo(gachaModel);

        }
        
        /// <summary>
        /// Shows the reward dialog built from bonusPanel. closeAction runs 0.5 seconds after that
        /// dialog's close callback.
        /// </summary>
        public void ShowBonusReward(Action closeAction, long rewardId) 
        {
            SceneModel.View.ShowMessageDialog(
                title: "アイテム獲得",
                prefab: bonusPanel,
                () =>
                {
                    Observable.ReturnUnit()
                        .Delay(System.TimeSpan.FromSeconds(0.5))
                        .Subscribe(_ =>
                        {
                            closeAction?.Invoke();
                        });
                },
                (content, close) =>
                {
                    // ボーナス報酬 ItemEntity
                    var itemEntity = ItemService.Instance.GetReward(rewardId);
                    // Icons go under the scroll view's content, and the grid is sized from them.
                    var root = content.GetComponentInChildren<ScrollRect>().content.transform;
                    var grid = content.GetComponentInChildren<GridLayoutGroup>();
                    content.gameObject.SetActive(true);
                    // The grid is kept inactive while icons are added and cells resized, then
                    // enabled 0.3 seconds later.
                    grid.gameObject.SetActive(false);
                    var cell = new List<TextIcon>();
                    foreach (var item in itemEntity.Items)
                    {
                        var textIcon = Instantiate(textIconBase);
                        textIcon.Initialize(item, root.transform);
                        textIcon.gameObject.SetActive(true);
                        var cellRect = textIcon.GetComponent<RectTransform>();
                        // 一つのサイズを指定して
                        grid.cellSize = new Vector2(Mathf.Max(grid.cellSize.x, cellRect.sizeDelta.x),
                            Mathf.Max(grid.cellSize.y, cellRect.sizeDelta.y * iconScale));
                        textIcon.GetComponent<RectTransform>().localScale = new Vector3(iconScale, iconScale, iconScale);
                        cell.Add(textIcon);
                    }
                    //　0.3秒後にGridLayoutGroupを有効に
                    Observable.ReturnUnit()
                        .Delay(System.TimeSpan.FromSeconds(0.3))
                        .Subscribe(_ =>
                        {
                            grid.gameObject.SetActive(true);
                        });
                }, isDialogDisplayAwaysInFront: true, isCenterPositionForSmartPhone: true);
        }



        /// <summary>
        /// シナリオに閉じるボタンを渡す
        /// </summary>
        /// <param name="obj"></param>
        public void SendCloseButtonToScenario(object obj) {
            // Reached through the tutorial's reflection call. The once-again button is always
            // locked, and closeButton is handed over only when obj is an Action<Button>.
            _onceAgainButton.interactable = false;
            buttonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);

            if (obj is Action<Button> action) {
                action(closeButton);
            }
        }



        /// <summary>
        /// アイコンの生成場所を指定する
        /// </summary>
        /// <param name="icons"></param>
        private void MakeIcons(List<IconBase> icons)
        {
            //List<GameObject> を取得
            int length = icons.Count;

            // Throws KeyNotFoundException when the icon count is outside 1 to 11. The chosen list
            // must hold at least as many slots as there are icons.
            List<GameObject> resultIconRootList = _gachaResultTable[length];

            for (int i = 0; i < icons.Count; i++)
            {
                int index = i;
                // Icon i goes into slot i; passing false keeps each icon's local position and
                // scale relative to its new slot.
                icons[i].transform.SetParent(resultIconRootList[index].transform, false);
            }
        }

        /// <summary>
        /// Order matters: the once-again button must exist before Bind wires its click, and Bind
        /// runs only after the background sprite has loaded.
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            _onceAgainButton = buttonHolder.Deploy(this);
            // Shows the tutorial blocker on deploy; the animation's mode change later invokes
            // HideTutorialBlocker.
            SceneModel.View.InvokeBlockerForTutorial(new BlockerForTutorialInfo
            {
                MethodName= "VisibleTutorialBlocker"
            });

            //背景の設定
            var sprite = await bgImageSetting.Load(true);
            backgroundImage.sprite = sprite;
            backgroundImage.gameObject.SetActive(true);
            
            Bind(deployer.SceneModel);
        }

       
        /// <summary>
        /// アンローディング
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            //プレハブに一緒にアタッチしてるとパネルと一緒に処理が消えてしまうため、
            //下記のプロパティのnullを挿入
            OnShowEpisodeDialog = null;

            //一タッチ用
            foreach (Transform child in resultIconRoot.transform)
            {
                // Only direct children of resultIconRoot are destroyed; icons already reparented
                // by MakeIcons sit under the slot objects instead.
                if (child.gameObject != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }
}
