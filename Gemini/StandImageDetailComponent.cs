/*
 * Shows a unit's or support unit's standing picture inside a detail dialog, and wires the buttons
 * that lead from it to the party screen's enhance, limit-break and individual-training tabs.
 * LoadAsync picks the entity by args.dataType. LoadUnit or LoadGuardian then makes the image
 * transparent, rebinds the button listeners and pushes a request into one of two UniRx subjects.
 * The subscriptions made in OnDeploy do the actual sprite load while blocking screen input, then
 * apply the view setting and make the image opaque again. OnDeploy must run before LoadAsync,
 * because a Subject does not replay values pushed before a subscriber exists, and because it
 * creates the zoom panel that the zoom listeners use.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using Gemini.Party;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// The zoom and change listeners are removed before being added again on each unit load, so
    /// reusing the component replaces those handlers rather than stacking them.
    /// </summary>
    public class StandImageDetailComponent : DeployableComponentBase, IDetailComponent
    {
        #region Private field

        /// <summary> スタンド絵 </summary>
        [SerializeField] private Image standImage;
        
        /// <summary> 育成に遷移できるボタン </summary>
        [SerializeField] private Button enhanceButton;

        /// <summary> 神化に遷移できるボタン </summary>
        [SerializeField] private Button uncapButton;

        /// <summary> 個体育成に遷移できるボタン </summary>
        [SerializeField] private Button statusRaisingButton;

        /// <summary> 育成に遷移できないボタン </summary>
        [SerializeField] private GameObject enhanceDisableButton;
        
        /// <summary> 神化に遷移できないボタン </summary>
        [SerializeField] private GameObject limitBreakDisableButton;

        /// <summary> 個体育成に遷移できないボタン </summary>
        [SerializeField] private GameObject statusRaisingDisableButton;
        
        /// <summary> ズームボタン </summary>
        [SerializeField] private Button zoomButton;

        /// <summary> 絵柄変更ボタン </summary>
        [SerializeField] private Button changeButton;

        /// <summary> ズームパネルプレハブ </summary>
        [SerializeField] private UnitZoomPanel zoomPanelPrefab;

        /// <summary> ズームパネル </summary>
        private UnitZoomPanel zoomPanel;

        /// <summary> 絵柄の番号 </summary>
        private int variationNumber;

        /// <summary> 押下したボタンタイプ </summary>
        private enum ButtonType
        {
            /// <summary>
            /// Tells DeleteDialogByClickButton which party dialogs and panel flags to clear after a
            /// navigation button has been pressed.
            /// </summary>
            enhance,
            uncap,
            statusRaising
        }

        #endregion

        #region Function for providing access to private field

        /// <summary> スタンド絵を取得する。 </summary>
        public Image StandImage { get => standImage; }

        /// <summary> 育成ボタンを取得する。 </summary>
        public Button EnhaceButton { get => enhanceButton; }

        /// <summary> 限界突破ボタンを取得する。 </summary>
        public Button UnCapButton { get => uncapButton; }

        /// <summary> 個体育成ボタンを取得する。 </summary>
        public Button StatusRaisingButton { get => statusRaisingButton; }

        #endregion

        #region interface implementation

        /// <summary>
        /// データ取得からスタンド絵の表示までを実行する。
        /// </summary>
        /// <param name="args">表示するスタンド絵の詳細引数</param>
        /// <returns>なし</returns>
        public async Task LoadAsync(DetailDialogArgs args)
        {
            // Any failure from the entity lookup or the load is logged and then rethrown with its
            // original stack trace, so the caller still receives it.
            try
            {
                switch (args.dataType)
                {
                    // 「育成済みユニット」の詳細である
                    case DetailDataType.PlayerUnit:
                        // An entity passed in args takes precedence; otherwise the owned unit is
                        // looked up by args.dataId.
                        UnitEntity playerUnit = args.unit ?? GeServerAgent.ServerProvider.Model.Unit.GetUnit(args.dataId);
                        await LoadUnit(playerUnit, args.dataType);
                        break;

                    // 「未育成ユニット」の詳細である
                    case DetailDataType.Unit:
                        // Without a passed entity, the unit is searched in the picture-book list
                        // by UnitId; Find yields null when no UnitId matches.
                        UnitEntity unit = args.unit ?? GeServerAgent.ServerProvider.Model.Unit.GetUnitsForPictureBook()
                            .Find(it => it.UnitId == args.dataId);
                        await LoadUnit(unit, args.dataType);
                        break;

                    // A vote unit has no lookup fallback: without args.unit nothing is loaded and
                    // the picture keeps its previous state.
                    case DetailDataType.VoteUnit:
                        if (args.unit == null)
                        {
                            break;
                        }
                        await LoadUnit(args.unit, args.dataType);
                        break;

                    // 「編成されているサポートユニット」の詳細である
                    case DetailDataType.PlayerGuardian:
                        // Placed support units are read from the player's data by id, while the
                        // unplaced case below builds a guest entity from the same kind of id.
                        GuardianEntity guardian = GuardianService.Instance.GetGuardian(args.dataId);
                        await LoadGuardian(guardian);
                        break;

                    // 「未編成サポートユニット」の詳細である
                    case DetailDataType.Guardian:
                        GuardianEntity guestGuardian = GuardianService.Instance.MakeGuestGuardianEntity(args.dataId);
                        await LoadGuardian(guestGuardian);
                        break;

                    // Accessory detail types fall through to default and show no standing picture.
                    case DetailDataType.Accessory:
                    case DetailDataType.PlayerAccessory:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        #region Private method

        /// <summary>
        /// 表示対象ユニットのスタンド絵を読み込み表示する。
        /// </summary>
        /// <param name="unit">表示対象ユニットのエンティティ</param>
        /// <param name="detailDataType">表示対象ユニットの所属先</param>
        /// <returns>なし</returns>
        private Task LoadUnit(UnitEntity unit, DetailDataType detailDataType)
        {
            // Captured by the three navigation listeners so that each can close the detail dialog
            // after navigating.
            DetailModel detailModel = SceneModel.FindModel<DetailModel>();

            //  スタンド絵変更ボタンのタップ時に使用するバリエーション番号を決定する。
            UnitUncapEntity uncap = LimitBreakService.Instance.GetCurrentUncapEntity(unit);
            // The current uncap entry's variation takes precedence over the unit's own. This value
            // is the starting point for the change-button cycle and is also read by the zoom
            // listener.
            variationNumber = uncap?.VariationNumber ?? unit.VariationNumber;

            // The picture stays transparent until the OnDeploy subscription has loaded and applied
            // the new sprite, which hides the previous unit's image in the meantime.
            standImage.SetAlpha(0f);

            // 経由できるボタンの制御を行う
            if (DetailDataType.PlayerUnit == detailDataType)
            {
                #region UIイベントの設定

                /// 育成ボタンを押下した場合
                enhanceButton.onClick.RemoveAllListeners();
                // Stores the unit as the party page's target before navigating. Inside the party
                // edit scene, the open page dialog layer is force-hidden and the tab is switched
                // in place. From any other scene, the party edit scene is loaded straight into the
                // enhance layer. Afterwards the detail dialog is closed and the saved party
                // dialogs are cleared.
                enhanceButton.onClick.AddListener(
                    async () =>
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                        PartyPageModel model = SceneModel.FindModel<PartyPageModel>();
                        model.TargetPlayerUnitId = (long)unit.PlayerUnitId;

                        // パーティ編成画面にいる場合
                        if (SceneModel.Loader.CurrentScene == SceneFlag.PartyEdit)
                        {
                            // 表示しているダイアログが2つある状態にならないように
                            PageDialogViewLayer layer = DialogPrefabCache.Instance.GetPageDialogViewLayer();
                            if (layer != null)
                            {
                                layer.ForceHide();
                            }

                            // 育成画面に
                            model.TabMenu.SwitchViewLayer(SceneModel, PartyTabType.Enhance);
                        }
                        // それ以外がパーティのダイアログなら通常通りパーティ編成画面へ遷移する
                        else
                        {
                            await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyEnchant1);
                        }
                        detailModel.activeDialog();
                        detailModel.CloseDialog();
                        DeleteDialogByClickButton(ButtonType.enhance);
                    });

                /// 神化ボタンを押下した場合
                uncapButton.onClick.RemoveAllListeners();
                // Same flow as the enhance handler, but targets the limit-break tab or layer, and
                // afterwards clears both the enhance and the status-raising dialogs.
                uncapButton.onClick.AddListener(
                    async () =>
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                        PartyPageModel model = SceneModel.FindModel<PartyPageModel>();
                        model.TargetPlayerUnitId = (long)unit.PlayerUnitId;

                        // パーティ編成画面にいる場合
                        if (SceneModel.Loader.CurrentScene == SceneFlag.PartyEdit)
                        {
                            // 表示しているダイアログが2つある状態にならないように
                            PageDialogViewLayer layer = DialogPrefabCache.Instance.GetPageDialogViewLayer();
                            if (layer != null)
                            {
                                layer.ForceHide();
                            }

                            // 限界突破画面に
                            model.TabMenu.SwitchViewLayer(SceneModel, PartyTabType.LimitBreak);
                        }
                        // それ以外がパーティのダイアログなら通常通りパーティ編成画面へ遷移する
                        else
                        {
                            await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyLimitBreak);
                        }
                        detailModel.CloseDialog();

                        DeleteDialogByClickButton(ButtonType.uncap);
                    });

                /// 個体育成ボタンを押下した場合
                statusRaisingButton.onClick.RemoveAllListeners();
                // Same flow for the individual-training tab; afterwards only the enhance dialog
                // and its panel flag are cleared.
                statusRaisingButton.onClick.AddListener(
                    async () =>
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                        PartyPageModel model = SceneModel.FindModel<PartyPageModel>();
                        model.TargetPlayerUnitId = (long)unit.PlayerUnitId;

                        // パーティ編成画面にいる場合
                        if (SceneModel.Loader.CurrentScene == SceneFlag.PartyEdit)
                        {
                            // 表示しているダイアログが2つある状態にならないように
                            PageDialogViewLayer layer = DialogPrefabCache.Instance.GetPageDialogViewLayer();
                            if (layer != null)
                            {
                                layer.ForceHide();
                            }

                            // 個体育成画面に
                            model.TabMenu.SwitchViewLayer(SceneModel, PartyTabType.StatusRaising);
                        }
                        // それ以外がパーティのダイアログなら通常通りパーティ編成画面へ遷移する
                        else
                        {
                            await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit,
                                ViewLayerFlagName.PartyStatusRaising);
                        }
                        detailModel.CloseDialog();


                        DeleteDialogByClickButton(ButtonType.statusRaising);
                    });

                #endregion
            }
            else
            {
                // Non-owned units get none of the three navigation buttons. The limit checks that
                // follow still run for every unit, but they keep the disabled placeholders off
                // here because IsPlayerOwnUnit is false. For example, uncap counts as capped at 4
                // uncaps, or at 3 when the unit is below max level.
                enhanceButton.gameObject.SetActive(false);
                uncapButton.gameObject.SetActive(false);
                statusRaisingButton.gameObject.SetActive(false);
            }

            #region 一部のボタンの表示非表示判定を行う

            // 神化上限に達しているかを判定するチェック
            if ((4 <= unit.UncapCount) || (3 <= unit.UncapCount && !unit.IsMaxLevel()))
            {
                // 表示されていないから
                uncapButton.gameObject.SetActive(false);

                // プレイヤーのユニットのときだけインスタンスを出すようにする
                limitBreakDisableButton.SetActive(unit.IsPlayerOwnUnit);
            }

            // 育成上限に達しているかを判定するチェック
            if (unit.IsMaxLevel() && (5 <= unit.BurstMedalLevel && 5 <= unit.SlotCount))
            {
                // 表示されていないから
                enhanceButton.gameObject.SetActive(false);

                // プレイヤーのユニットのときだけインスタンスを出すようにする
                enhanceDisableButton.SetActive(unit.IsPlayerOwnUnit);
            }

            // 個体育成上限に達しているかを判定するチェック
            if (unit.IsStatusRaisingAllMax())
            {
                // 表示されていないから
                statusRaisingButton.gameObject.SetActive(false);

                // プレイヤーのユニットのときだけインスタンスを出すようにする
                statusRaisingDisableButton.SetActive(unit.IsPlayerOwnUnit);
            }

            #endregion

            /// ズームボタンを押下した場合
            zoomButton.onClick.RemoveAllListeners();
            // Reads variationNumber when tapped rather than when bound, so the zoom shows
            // whichever variation the change button last selected; zoomPanel exists only after
            // OnDeploy.
            zoomButton.onClick.AddListener(async () =>
            {
                ZoomEntity entity = new ZoomEntity(unit);
                entity.VariationNumber = variationNumber;

                await zoomPanel.Show(entity);
            });

            // Switching variations unlocks only when the current uncap entry has at least 4
            // uncaps; without an uncap entry it stays locked.
            bool isChangable = uncap != null && (4 <= uncap.UncapCount);
            changeButton.gameObject.SetActive(true);
            changeButton.onClick.RemoveAllListeners();
            changeButton.onClick.AddListener(() =>
            {
                if (isChangable)
                {
                    // Cycles through 0 to uncap.VariationNumber. With uncap.VariationNumber 2 the
                    // cycle starts at 2 (set above), and successive taps give 0, 1, 2, 0 and so
                    // on. Each tap pushes a new load request.
                    variationNumber = (variationNumber + 1) % (uncap.VariationNumber + 1);
                    _lazyLoadUnitImage.OnNext(UnitStandImageSetting.CreateInstance((long)unit.UnitId, variationNumber));
                }
                else
                {
                    // In the locked case only a message dialog with an empty callback is shown,
                    // and variationNumber is left unchanged.
                    SceneModel.View.ShowMessageDialog("確認", "神化することで解放されます", () => { });
                }
            });
            if (isChangable)
            {
                // The button stays active either way; only its sprite, taken from the button's
                // pressed or disabled sprite state, signals whether switching is available.
                changeButton.image.sprite = changeButton.spriteState.pressedSprite;
            }
            else
            {
                changeButton.image.sprite = changeButton.spriteState.disabledSprite;
            }

            // Queues the initial load; the returned task completes at once, before the sprite
            // arrives.
            _lazyLoadUnitImage.OnNext(UnitStandImageSetting.CreateInstance((long)unit.UnitId, variationNumber));

            return Task.CompletedTask;
        }

        /// <summary>
        /// 表示対象サポートユニットのスタンド絵を表示する。
        /// </summary>
        /// <param name="guardian">表示対象サポートユニットのエンティティ</param>
        /// <returns></returns>
        private Task LoadGuardian(GuardianEntity guardian)
        {
            // Support units have no navigation or variation switching, so each of those buttons is
            // cleared and hidden, and only zoom stays bound.
            standImage.SetAlpha(0f);

            enhanceButton.onClick.RemoveAllListeners();
            enhanceButton.gameObject.SetActive(false);
            uncapButton.onClick.RemoveAllListeners();
            uncapButton.gameObject.SetActive(false);
            statusRaisingButton.onClick.RemoveAllListeners();
            statusRaisingButton.gameObject.SetActive(false);
            changeButton.onClick.RemoveAllListeners();
            changeButton.gameObject.SetActive(false);

            // ズームボタンを押下した場合
            zoomButton.onClick.RemoveAllListeners();
            zoomButton.onClick.AddListener(async () =>
            {
                ZoomEntity entity = new ZoomEntity(guardian);
                await zoomPanel.Show(entity);
            });

            // Handled by the guardian subscription in OnDeploy, which loads the sprite by
            // IconResourceId and applies the view setting for GuardianId.
            _lazyLoadGuardianImage.OnNext(guardian);

            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// 可視状態を設定する。
        /// </summary>
        /// <param name="visible">可視フラグ</param>
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// 編集可能状態を設定する。
        /// </summary>
        /// <param name="editable">編集可能フラグ</param>
        public void SetEditable(bool editable)
        {
            // Shows or hides only the three navigation buttons, independently of the limit checks
            // in LoadUnit; the disabled placeholders are not touched.
            enhanceButton.gameObject.SetActive(editable);
            uncapButton.gameObject.SetActive(editable);
            statusRaisingButton.gameObject.SetActive(editable);
        }
        #endregion

        #region deployable interface implements

        /// <summary>
        /// Carry the requests queued by LoadUnit and LoadGuardian. Values pushed before OnDeploy
        /// subscribes are dropped, because a Subject has no replay.
        /// </summary>
        UniRx.Subject<UnitStandImageSetting> _lazyLoadUnitImage = new Subject<UnitStandImageSetting>();
        UniRx.Subject<GuardianEntity> _lazyLoadGuardianImage = new Subject<GuardianEntity>();

        /// <summary>
        /// 配置された際の処理を実行する
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default, the whole component is scaled. The three
            // navigation buttons are placed in a row at y -355 and x 557, 422 and 287, which is
            // 135 apart, with each disabled placeholder placed exactly over its button.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                enhanceButton.GetComponent<RectTransform>().localPosition = new Vector3(557, -355, 0);
                (enhanceDisableButton.transform as RectTransform).localPosition = new Vector3(557, -355, 0);

                (uncapButton.transform as RectTransform).localPosition = new Vector3(422, -355, 0);
                (limitBreakDisableButton.transform as RectTransform).localPosition = new Vector3(422, -355, 0);

                (statusRaisingButton.transform as RectTransform).localPosition = new Vector3(287, -355, 0);
                (statusRaisingDisableButton.transform as RectTransform).localPosition = new Vector3(287, -355, 0);
            }

            // ズームパネルを初期化
            zoomPanel = await zoomPanelPrefab.Deploy(zoomPanelPrefab, this, new LayoutOption());
            // Kept hidden until a zoom listener calls Show on it.
            zoomPanel.gameObject.SetActive(false);

            #region UIイベントの設定

            // 非同期で呼ばれるスタンド絵の読み込み
            _lazyLoadUnitImage
                .Subscribe(async imageSetting =>
                {
                    // 画面を塞ぐ
                    SceneModel.View.Block = true;
                    // Block is released right after the await, so the sprite is applied with input
                    // enabled; the finally block releases it again if Load throws.
                    try
                    {
                    // Input stays blocked for the whole load and is released even if Load throws.
                    var sprite = await imageSetting.Load();
                    // 画面を解放
                    SceneModel.View.Block = false;
                    // スタンド絵の設定
                    if (null != sprite && null != standImage)
                    {
                        // The view setting is looked up for the same unit id and variation as the
                        // loaded sprite. A null sprite or a destroyed image leaves the picture
                        // transparent.
                        ResourceViewSettingEntity resourceViewSetting =
                            GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(imageSetting.unitId, imageSetting.variationNo);
                        ImageUtility.SetStandImage(standImage, sprite, resourceViewSetting, true);
                        standImage.SetAlpha(1);
                    }
                    }
                    finally
                    {
                        SceneModel.View.Block = false;
                    }
                })
                .AddTo(this);

            _lazyLoadGuardianImage
                .Subscribe(async guardian =>
                {
                    // 画面を塞ぐ
                    SceneModel.View.Block = true;
                    try
                    {
                    // Guardian sprites are resolved from IconResourceId, while the view setting
                    // below is keyed by GuardianId.
                    var sprite = await GuardianStandImageSetting.CreateInstance(guardian.IconResourceId).Load();
                    // 画面を解放
                    SceneModel.View.Block = false;
                    // スタンド絵の設定
                    if (null != sprite && null != standImage)
                    {
                        ResourceViewSettingEntity resourceViewSetting =
                            GeServerAgent.ServerProvider.Model.Resource.GetGuardianResourceViewSetting((long)guardian.GuardianId);
                        ImageUtility.SetStandImage(standImage, sprite, resourceViewSetting, true);
                        standImage.SetAlpha(1);
                    }
                    }
                    finally
                    {
                        SceneModel.View.Block = false;
                    }
                })
                .AddTo(this);
            #endregion
        }

        /// <summary>
        /// 撤去された際の処理を実行する
        /// </summary>
        /// <returns></returns>
        public override void OnUndeploy()
        {
            // なし
        }

        #endregion

        #region Private method

        /// <summary>
        /// ClearSaveした時にセーブしたPageDialogViewLayerは閉じるので消去
        /// </summary>
        private void DeleteDialogByClickButton(ButtonType type)
        {
            // Finds the DetailLayer under the scene root that contains the loader, so that its
            // saved page dialogs can be cleared at the end.
            ViewLayer layer = SceneModel.Loader.GetComponentInParent<SceneRoot>().GetLayer(nameof(DetailLayer));
            var pageDialogViewLayer = DialogPrefabCache.Instance.GetPageDialogViewLayer();
            var partyPageModel = SceneModel.FindModel<PartyPageModel>();
            // Each navigation hides the party dialogs other than its destination and resets their
            // panel flags. Enhance hides status raising, status raising hides enhance, and uncap
            // hides both.
            switch (type)
            {
                case ButtonType.enhance:
                    pageDialogViewLayer.SpecificHide<PartyStatusRaisingDialog.ShowParameter>();
                    partyPageModel.StatusRaisingPanel.isPanel.Value = false;
                    break;
                case ButtonType.statusRaising:
                    pageDialogViewLayer.SpecificHide<PartyEnhanceUnitDialog.ShowParameter>();
                    partyPageModel.EnhancePanel.isPanel.Value = false;
                    break;
                case ButtonType.uncap:
                    pageDialogViewLayer.SpecificHide<PartyEnhanceUnitDialog.ShowParameter>();
                    pageDialogViewLayer.SpecificHide<PartyStatusRaisingDialog.ShowParameter>();
                    partyPageModel.EnhancePanel.isPanel.Value = false;
                    partyPageModel.StatusRaisingPanel.isPanel.Value = false;
                    break;
            }
            // Runs for every button type, after the type-specific hiding.
            layer.GetComponent<DetailLayer>().SavePageDialogClear();
        }

        #endregion
    }
}
