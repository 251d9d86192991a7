/*
 * Shows one unit's details: name, rarity and element icons, stats with their bonuses, level, lock
 * and SD-image toggles, its Spine figure or figures, and its accessory and weapon slot icons.
 * Every path into the panel (Show, Refresh, the page-model events, the lock and SD updates, and
 * equipping) ends by writing a UnitEntity into _unitEnitity. The subscription made in OnDeploy
 * redraws everything from that value and then loads the figure. OnDeploy must run before use,
 * because it creates the slot icons and all subscriptions. OnUndeploy disposes the property,
 * clears the lock callback and destroys the accessory icons.
 */
using Gemini.Office;
using Gemini.Party;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using ServerModel = GeServerAgent.ServerProvider.Model;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class UnitDetailPanel : DeployableComponentBase
    {
        // 1行あたりの半角数
        private readonly int maxFullWidthCount = 12;
        // 1行あたりの半角数(ら行 余白小)
        private readonly int maxHalfLowerCount = 19;
        // 1行あたりの半角数(あかさ 余白大)
        private readonly int maxHalfUpperCount = 14;

        [SerializeField]
        private Text unitNameText;

        [SerializeField]
        private Image rarityIcon;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Slider levelSlider;

        [SerializeField]
        private Image elementalIcon;

        [SerializeField]
        private UnitHeartIcon unitHeartIcon;

        [SerializeField]
        private GameObject lockPanelObject;
        /// <summary>
        /// アクセサリーのコンテンツロック時のレベル解放テキスト
        /// </summary>
        [SerializeField]
        private Text levelUnlockTextForAccessory;
        /// <summary>
        /// 武器ボタンのコンテンツロック時のパネル
        /// </summary>
        [SerializeField]
        private GameObject lockPanelObjectForWeaponButton;
        /// <summary>
        /// 武器ボタンのコンテンツロック時のレベル解放テキスト
        /// </summary>
        [SerializeField]
        private Text levelUnlockTextForWeapon;
        /// <summary>
        /// Lets callers reach the accessory lock overlay; OnDeploy turns it on or off from the
        /// ACCESSORY content unlock state.
        /// </summary>
        public GameObject LockPanelObject { get { return lockPanelObject; } }
        public GameObject LockPanelObjectForWeaponButton { get { return lockPanelObjectForWeaponButton; } }


        [SerializeField]
        private Transform unitSkeletonTransform;

        [SerializeField]
        private SkeletonGraphic skeletonGraphic;

        [SerializeField]
        private Transform twoForOneUnitSkeletonTransform;

        [SerializeField]
        private SkeletonGraphic leftSkeletonGraphic;

        [SerializeField]
        private SkeletonGraphic rightSkeletonGraphic;

        [SerializeField]
        protected Text hpText;

        [SerializeField]
        protected Text attackText;

        [SerializeField]
        protected Text defenceText;

        [SerializeField]
        protected Text moveText;

        [SerializeField]
        private AccessoryIconListDialog accessoryIconListDialogPrefab;

        [SerializeField]
        private RectTransform accessoryButtonRect;
        [SerializeField]
        private RectTransform weaponButtonRect;

        public string SpineAnimationSortName { get; set; } = "";

        /// <summary>
        /// Filled once in OnDeploy with AccessoryMaxSlot (5) accessory icons and WeaponMaxSlot (1)
        /// weapon icon. RefreshAccessoryIcon hands these same instances to AccessoryIcon on every
        /// redraw instead of creating new ones.
        /// </summary>
        private List<AccessoryIcon> accessoryButtons = new List<AccessoryIcon>();
        private List<AccessoryIcon> weaponButtonList = new List<AccessoryIcon>();
        private const int AccessoryMaxSlot = 5;
        private const int WeaponMaxSlot = 1;

        protected const string PLUS_VALUE_FORMAT = "(+{0})";
        
        /// <summary>
        /// Write-only switch. False makes RefreshAccessoryIcon pass the unit's ornament count and
        /// makes OnClickAccessoryIcon ignore clicks.
        /// </summary>
        public bool IsPlayerUnit
        {
            set { isPlayerUnit = value; }
        }
        private bool isPlayerUnit = true;
        /// <summary>
        /// When true, OnDeploy applies the wide-screen scale and position on screens wider than the
        /// default aspect.
        /// </summary>
        public bool ChangeScale
        {
            get; set;
        } = true;
        /// <summary>
        /// Holds the unit on display; every redraw is driven by a change here. A plain Value
        /// assignment notifies only when the new value differs from the old one, which is why
        /// Refresh forces the notification.
        /// </summary>
        private ReactiveProperty<UnitEntity> _unitEnitity = new ReactiveProperty<UnitEntity>();

        /// <summary>
        /// シーンが切り替わるときにフレームの使用の有無を返す
        /// </summary>
        public override bool UseFrameWindow
        {
            get { return true; }
        }

        /// <summary>
        /// Forces a full redraw even when the same UnitEntity instance is passed again. Unlike
        /// Show, it ignores IsInProcessRefreshAnimation.
        /// </summary>
        public void Refresh(UnitEntity unit)
        {
            _unitEnitity.SetValueAndForceNotify(unit);
        }
        [SerializeField]
        private Button detailButton;

        /// <summary>
        /// 装飾品・武器アイコンリフレッシュ
        /// </summary>
        private void RefreshAccessoryIcon (UnitEntity unit)
        {
            // Never reached through the _unitEnitity subscription, which already filters nulls, so
            // it only guards direct calls.
            if (unit == null)
            {
                GeLogger.Warning("unit is null");
                return;
            }

            //装飾品枠数の決定
            int maxOrnamentCount = 0;
            // Player units keep the count at 0. For other units it is the number of ornaments in
            // the unit's list; AccessoryIcon.setAccessoryList decides what the count means.
            if (!this.isPlayerUnit)
            {
                maxOrnamentCount = unit.getOrnamentList().Count; //マスター＆編成ユニットの装飾品設定数
            }

            //装飾品リストの作成
            AccessoryIcon.setAccessoryList(accessoryButtons, unit, maxOrnamentCount, this.isPlayerUnit);

            //武器リストの作成
            AccessoryIcon.setWeaponList(weaponButtonList, unit);
        }

        /// <summary>
        /// Opens the selection dialog for the clicked slot; its OnRefresh callback receives the
        /// chosen accessory, or null. With null, afterId and equippedUnitId stay null, so
        /// EquipAccessory gets only the slot's current accessory id.
        /// </summary>
        private async void OnClickAccessoryIcon (AccessoryIcon accessoryIcon)
        {
            //何かおかしいので防御
            if (!isPlayerUnit)
            {
                return;
            }

            //対象のユニット
            var unit = this._unitEnitity.Value;

            // 装飾品選択ダイアログを表示
            var accessoryListDialog = await DialogComponentBase<AccessoryIconListDialog.ShowParameterType>.DeployAsDialog<AccessoryIconListDialog>(accessoryIconListDialogPrefab, this, null, null);
            accessoryListDialog.Show(
                new AccessoryIconListDialog.ShowParameterType()
                {
                    BaseEquipment = accessoryIcon.Accessory,
                    OnRefresh = async newAccessory => {
                        try
                        {
                            // 装飾品を装備
                            long playerUnitId = unit.PlayerUnitId.Value;

                            // An empty slot has no Accessory, which gives a null beforeId.
                            long? beforeId = accessoryIcon.Accessory?.PlayerAccessoryId.Value;
                            long? afterId = null;
                            long? equippedUnitId = null;
                            if (newAccessory != null)
                            {
                                afterId = newAccessory.PlayerAccessoryId.Value;
                                equippedUnitId = newAccessory.PlayerUnitId;
                            }

                            // もしすでに他のユニットに装備中だったら確認
                            if (equippedUnitId != null)
                            {
                                var onEquppedUnit = ServerModel.Unit.GetUnit(equippedUnitId.Value);
                                // If the owner cannot be found locally, the equip is sent without
                                // asking.
                                if (onEquppedUnit == null)
                                {
                                    // ユニットが存在していないバグの可能性（詳細パネル→編成画面に移ったとき発生）
                                    // ので、確認をスルーする
                                    await EquipAccessory(playerUnitId, beforeId, afterId, equippedUnitId);
                                    accessoryListDialog.Hide();
                                    return;
                                }
                                var equipperUnit = ServerModel.Unit.GetUnit(playerUnitId);
                                // Picks the word for the confirmation text from the new
                                // accessory's type: weapon or ornament.
                                var type = (newAccessory.AccessoryType == AccessoryType.WEAPON) ? "武器" : "装飾品";
                                // The selection dialog is hidden only from the Yes callback.
                                // Nothing here closes it if the player does not agree.
                                SceneModel.View.ShowConfirmDialog(
                                    "確認",
                                    "「" + onEquppedUnit.UnitName + "」が装備中の" + type + "です。\n「" + equipperUnit.UnitName + "」に装備させますか？",
                                    async () => {
                                        // 確認で「Yes」と答えたらWebAPIを叩く
                                        await EquipAccessory(playerUnitId, beforeId, afterId, equippedUnitId);
                                        accessoryListDialog.Hide();
                                    }
                                );
                            }
                            else
                            {
                                // 他のユニットに装備していない場合は確認なしでOK
                                await EquipAccessory(playerUnitId, beforeId, afterId, equippedUnitId);
                                accessoryListDialog.Hide();
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Instance.Handle(ex);
                        }
                    },
                    DialogType = AccessoryIconListDialog.DialogType.List,
                    Unit = unit,
                    Title = (accessoryIcon.isWeaponIcon) ? "武器選択" : "装飾品選択",
                    isWeapon = accessoryIcon.isWeaponIcon
                }
            );
        }

        /// <summary>
        /// 渡されたビューモデルを表示
        /// </summary>
        /// <param name="unit">ビューモデル</param>
        public void Show(UnitEntity unit)
        {
            // The panel becomes visible even when the new unit is rejected. While a figure is
            // loading, the passed unit is dropped, not queued, and the old one stays on display.
            gameObject.SetActive(true);
            if (!IsInProcessRefreshAnimation)
            {
                _unitEnitity.Value = unit;
            }
        }

        /// <summary>
        /// 非表示に
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Raised by UpdateLock with the reloaded unit and the requested state, just before the
        /// panel switches to that unit; OnUndeploy clears it.
        /// </summary>
        public System.Action<UnitEntity, bool> OnUnitLockOrUnlock;

        [SerializeField]
        private Toggle protectionToggle;

        private DetailModel detailModel;
        /// <summary>
        /// 詳細ボタンアクティブの初期化
        /// </summary>
        /// <param name="isActive"></param>
        public void SetDetailButtonActive(bool isActive)
        {
            detailButton.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// コンポーネントを配置
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 半角文字の幅
            halfLowerWidth = (float)maxFullWidthCount / (float)maxHalfLowerCount;
            // 半角文字の幅
            halfUpperWidth = (float)maxFullWidthCount / (float)maxHalfUpperCount;

            // ChangeScale lets a caller opt out of the wide-screen layout.
            if (ChangeScale && ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector3(270f, 2f, 0));
            }
            // Starts hidden; Show makes the panel visible.
            this.gameObject.SetActive(false);
            // Null units are filtered out, so Refresh(null) does nothing. AddTo(this) ties the
            // subscription to this component's lifetime.
            this._unitEnitity.Where(unit => unit != null).Subscribe(async unit =>
            {
                RefreshAccessoryIcon(unit);

                string unitName = unit.UnitName;
                // Adds up the character widths and compares the total with 12. Example: 6
                // full-width characters plus 8 narrow half-width ones give 6 + 8 × 0.632 ≈ 11.05,
                // so the name stays on one line; 13 full-width characters give 13 and wrap.
                bool fitsOnOneLine = unitName.Select(GetCharCount).Sum() <= maxFullWidthCount;

                // Only a name that wraps may shrink to fit. A name that fits keeps its font size
                // and is allowed to overflow horizontally.
                unitNameText.resizeTextForBestFit = !fitsOnOneLine;
                unitNameText.horizontalOverflow = fitsOnOneLine ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;

                // ユニット名
                unitNameText.text = unit.UnitName;

                // レアリティアイコン
                var unitRarityIconSet = Resource.Cache.UnitIconResourceCache.Instance.UnitRarityIconSet;
                elementalIcon.sprite = unitRarityIconSet.GetElemental(unit.BattleAttribute);
                rarityIcon.sprite = unit.Rarity.GetIcon(unit.IsBurstLevelMax);
                rarityIcon.SetNativeSize();

                // HPなどの初期化
                int hp = unit.HitPoint + unit.PlusValue.HitPointPlus;
                int atk = unit.Attack + unit.PlusValue.AttackPlus;
                int def = unit.Defense + unit.PlusValue.DefensePlus;
                int mov = unit.Activity + unit.PlusValue.ActivityPlus;
                hpText.text = hp.ToString();
                attackText.text = atk.ToString();
                defenceText.text = def.ToString();
                moveText.text = mov.ToString();

                // レベル
                levelText.text = $"{unit.Level}/{unit.MaxLevel}";
                // The rate goes to the slider unchanged, so it must lie in the slider's configured
                // range.
                levelSlider.value = unit.ExpToNextLevelRate;

                unitHeartIcon.SetUnit(unit.UnitId);
                // Setting isOn raises the toggle's change event when the value differs, which runs
                // UpdateLock. UpdateLock compares with the unit's current IsLock, so no server
                // call follows when they already agree.
                protectionToggle.isOn = unit.IsLock;
                // Only units the player owns can be locked from this panel.
                protectionToggle.gameObject.SetActive(unit.IsPlayerOwnUnit);
                // SD画像の初期化
                SDImageChangeToggle.isOn = unit.IsUnevolutionSDDisplay;
                // The SD switch is offered only when UncapCount is at least 4.
                SDImageChangeToggle.gameObject.SetActive(unit.UncapCount >= 4);
                // Runs last. Until the figure has loaded, Show will not replace the unit.
                await RefreshAnimation(unit);
            }).AddTo(this);

            detailModel = SceneModel.FindModel<DetailModel>();

            // Opens the detail dialog only when DetailModel allows it. Its callbacks read only the
            // flag from the unit they receive and apply it to the panel's current unit.
            detailButton.OnClick(_ =>
            {
                if (detailModel.isViewDetailDialog)
                {
                    SceneViewModel sceneViewModel = this.SceneModel.View;
                    DetailDialogArgs args = new DetailDialogArgs()
                    {
                        unit = _unitEnitity.Value,
                        dataId = _unitEnitity.Value.PlayerUnitId,
                        dataType = DetailDataType.PlayerUnit,
                        editable = true,
                        lockClickCollback = async (unit) => {
                            try
                            {
                                await UpdateLock(_unitEnitity.Value, unit.IsLock);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.Instance.Handle(ex);
                            }
                        },
                        changeSDImageClickCollback = async (unit) =>
                        {
                            try
                            {
                                await UpdateSDImage(_unitEnitity.Value, unit.IsUnevolutionSDDisplay);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.Instance.Handle(ex);
                            }
                        }
                    };
                    sceneViewModel.ShowDialog(args);
                }
            });

            // These toggle subscriptions go to Disposables, while the unit and page-model
            // subscriptions are tied to the component.
            protectionToggle.OnValueChangedAsObservable().Subscribe(async isOn =>
            {
                try
                {
                    await UpdateLock(_unitEnitity.Value, isOn);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.Handle(ex);
                }
            }).AddTo(Disposables);

            SDImageChangeToggle.OnValueChangedAsObservable()
                .Subscribe(async (isOn) =>
                {
                    try
                    {
                        await UpdateSDImage(_unitEnitity.Value, isOn);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Instance.Handle(ex);
                    }
                }).AddTo(Disposables);

            #region アクセサリー/武器ボタンの生成
            //装飾品ボタンの生成
            for (int i = 0; i < AccessoryMaxSlot; i++)
            {
                //代入処理をする
                AccessoryIcon accessoryIcon = AccessoryIcon.GetInstance(null, AccessoryIcon.UsingSituationType.PartyListUnitRight);
                //アイコンタイプを指定
                accessoryIcon.isWeaponIcon = false;

                accessoryIcon.transform.SetParent(accessoryButtonRect, false);
                accessoryIcon.gameObject.SetActive(false);
                accessoryButtons.Add(accessoryIcon);
                //ボタンを押した時に行う処理を定義
                accessoryIcon.OnClick = OnClickAccessoryIcon;
            }

            //武器ボタンの生成
            for (int i = 0; i < WeaponMaxSlot; i++)
            {
                //代入処理をする
                AccessoryIcon accessoryIcon = AccessoryIcon.GetInstance(null, AccessoryIcon.UsingSituationType.PartyListUnitRight);
                //アイコンタイプを指定
                accessoryIcon.isWeaponIcon = true;

                accessoryIcon.transform.SetParent(weaponButtonRect, false);
                accessoryIcon.gameObject.SetActive(false);
                weaponButtonList.Add(accessoryIcon);
                //ボタンを押した時に行う処理を定義
                accessoryIcon.OnClick = OnClickAccessoryIcon;
            }
            #endregion


            // The party page model may be missing from the scene. When present, each of its three
            // events replaces the displayed unit with the event's unit, whichever unit is
            // currently on display.
            var partyPageModel = SceneModel.FindModel<PartyPageModel>();
            if (null != partyPageModel)
            {
                // 表示を更新する
                partyPageModel.OnUnitAccessoryChanged.Subscribe(unit =>
                {
                    Refresh(unit);
                }).AddTo(this);
                partyPageModel.OnAccessoryChanged.Subscribe(acc => {
                    // An accessory with no owner id does not change the panel. If GetUnit returns
                    // null, the Where filter drops it.
                    if (acc.PlayerUnitId != null)
                    {
                        UnitEntity unit = UnitService.Instance.GetUnit((long) acc.PlayerUnitId);
                        Refresh(unit);
                    }
                }).AddTo(this);
                partyPageModel.OnUnitParameterChanged.Subscribe(unit => {
                    Refresh(unit);
                }).AddTo(this);
            }

            // The office page model is also optional; its parameter changes redraw the panel the
            // same way.
            var officePageModel = SceneModel.FindModel<OfficePageModel>();
            if (officePageModel != null)
            {
                officePageModel.OnUnitParameterChanged.Subscribe(unit =>
                {
                    Refresh(unit);
                }).AddTo(this);
            }
            
            
            // アクセサリー関係のコンテンツがロック中かどうか
            if (PlayerService.Instance.IsUnlockedContents(ContentsType.ACCESSORY))
            {
                lockPanelObject.SetActive(false);
                lockPanelObjectForWeaponButton.SetActive(false);
            }
            else
            {
                lockPanelObject.SetActive(true);
                lockPanelObjectForWeaponButton.SetActive(true);
                
                int unlockLevel = PlayerService.Instance.GetContentsUnlockPlayerLevel(ContentsType.ACCESSORY);
                levelUnlockTextForAccessory.text = string.Format("Lv.{0}で開放！", unlockLevel);
                // Same unlock level as the accessory text, with a line break added for the weapon
                // button.
                levelUnlockTextForWeapon.text = string.Format("Lv.{0}で\n開放！", unlockLevel);
            }

            // All setup is synchronous, so the task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Both widths stay 0 until OnDeploy sets them, so GetCharCount counts half-width
        /// characters as zero before deployment.
        /// </summary>
        private float halfLowerWidth;
        private float halfUpperWidth;

        /// <summary>
        /// 文字の大きさによって値を返すメソッド
        /// </summary>
        /// <param name="character">文字</param>
        /// <returns></returns>
        private float GetCharCount(char character)
        {
            // あかさ したん れ
            if (character.IsHalfUpperChar())
            {
                return halfUpperWidth;
            }
            // ら行 れ
            else if (character.IsHalfChar())
            {
                return halfLowerWidth;
            }
            // 全角文字は、1文字と数える
            else
            {
                return 1;
            }
        }

        [SerializeField]
        private Toggle SDImageChangeToggle;

        /// <summary>
        /// Sets IsInProcessRefreshAnimation for the whole load so Show does not replace the unit
        /// while figures are loading. The flag is cleared even if a load throws.
        /// </summary>
        private async Task RefreshAnimation(UnitEntity unit)
        {
            IsInProcessRefreshAnimation = true;
            try
            {
            // One root holds a single figure and the other holds a pair of figures; the loader
            // chosen below re-enables only its own root.
            var unitSkeletonRect = unitSkeletonTransform.gameObject.transform as RectTransform; // U3単体
            var twoForOneUnitSkeletonRect = twoForOneUnitSkeletonTransform.gameObject.transform as RectTransform; // U3×2
            ResetAnimation(unitSkeletonRect, twoForOneUnitSkeletonRect);

            var unitResourceViewSetting = ServerModel.Resource.GetUnitResourceViewSetting(unit.UnitId, unit.VariationNumber);
            // The Y offset is negated: a setting of SdOffsetY 20 moves the figure 20 units down in
            // anchored position, and SdOffsetX 10 moves it 10 units right.
            var unitResourceOffSet = new Vector2(unitResourceViewSetting.SdOffsetX, unitResourceViewSetting.SdOffsetY * -1);

            // IsTwoForOne chooses between the single figure on skeletonGraphic and the left and
            // right pair.
            if (unit.IsTwoForOne == false)
            {
                unitSkeletonRect.anchoredPosition = unitResourceOffSet;
                await RefreshUnitAnimation(unit);
            }
            else
            {
                twoForOneUnitSkeletonRect.anchoredPosition = unitResourceOffSet;
                await RefreshUnitsAnimation(unit);
            }
            }
            finally
            {
                IsInProcessRefreshAnimation = false;
            }
        }

        /// <summary>
        /// アニメーション周りの初期化
        /// </summary>
        /// <param name="unitSkeletonRect"></param>
        /// <param name="twoForOneUnitSkeletonRect"></param>
        private void ResetAnimation(RectTransform unitSkeletonRect, RectTransform twoForOneUnitSkeletonRect)
        {
            // SkeletonGraphicのアニメーションが残っていて、時々おかしな挙動をするので、キャッシュを破棄する
            unitSkeletonTransform.gameObject.SetActive(false);
            twoForOneUnitSkeletonTransform.gameObject.SetActive(false);
            unitSkeletonRect.anchoredPosition = new Vector2(0, 0);
            twoForOneUnitSkeletonRect.anchoredPosition = new Vector2(0, 0);
            skeletonGraphic.skeletonDataAsset = null;
            leftSkeletonGraphic.skeletonDataAsset = null;
            rightSkeletonGraphic.skeletonDataAsset = null;
        }

        private async Task RefreshUnitAnimation(UnitEntity unit)
        {
            // The panel may have been destroyed while this load was awaited.
            GameObject anime =
                await Resource.SpineAnimationManager.Instance.LoadUnitAnimationAsync(unit.UnitId, unit.VariationNumber);

            // Unity overloads ==, so a component destroyed during the await compares equal to null
            // here.
            if (this == null || this.gameObject == null)
            {
                return;
            }
            // アニメーションのロードが終わったので表示開始
            unitSkeletonTransform.gameObject.SetActive(true);

            // Refresh and UpdateLock can change _unitEnitity during the load, because only Show
            // checks the in-progress flag. The UnitId comparison drops a figure that no longer
            // matches the displayed unit.
            if (anime != null && _unitEnitity.Value.UnitId == unit.UnitId)
            {
                SkeletonAnimation skeletonAnimation = anime.GetComponent<SkeletonAnimation>();
                SetSkeletonGraphic(skeletonGraphic, skeletonAnimation);
            }
        }

        private async Task RefreshUnitsAnimation(UnitEntity unit)
        {
            GameObject[] animes =
                await Resource.SpineAnimationManager.Instance.LoadUnitAnimationsAsync(unit.UnitId, unit.VariationNumber);

            if (this == null || this.gameObject == null)
            {
                return;
            }
            // アニメーションのロードが終わったので表示開始
            twoForOneUnitSkeletonTransform.gameObject.SetActive(true);

            // Both figures must be present; with fewer than two, both graphics stay empty.
            if (animes != null && _unitEnitity.Value.UnitId == unit.UnitId && 2 <= animes.Length
                && animes[0] != null && animes[1] != null)
            {
                var leftPosition = animes[0].transform.localPosition;
                var rightPosition = animes[1].transform.localPosition;
                // Left and right are decided by local x. Example: x = 5 for animes[0] and x = -3
                // for animes[1] makes animes[1] the left figure.
                var leftAnime = (leftPosition.x < rightPosition.x) ? animes[0] : animes[1]; // 座標でleft、right判定
                var rightAnime = (leftAnime == animes[0]) ? animes[1] : animes[0];

                SetSkeletonGraphic(leftSkeletonGraphic, leftAnime.GetComponent<SkeletonAnimation>());
                SetSkeletonGraphic(rightSkeletonGraphic, rightAnime.GetComponent<SkeletonAnimation>());

                // Needs a SceneView parent whose Main layer canvas has a CanvasScaler; its
                // pixels-per-unit value is passed to the position helper.
                var canvasScaler = this.GetComponentInParent<SceneView>()
                                       .GetLayerCanvas(SceneView.Order.Main)
                                       .GetComponent<CanvasScaler>();
                float referencePixelPerUnit = canvasScaler.referencePixelsPerUnit;

                // The figures are passed in loaded order, not in the left and right order found
                // above; the graphics are passed as left, then right.
                TwoForOneUnitUtility.ReflectRightUnitPosition(animes[0].transform, animes[1].transform, leftSkeletonGraphic, rightSkeletonGraphic, referencePixelPerUnit, false);
            }
        }

        /// <summary>
        /// Expects a non-null SkeletonAnimation. Loops the "stand" animation on track 0, then
        /// Update(0) and UpdateMesh draw the first pose at once instead of on the next frame.
        /// </summary>
        private void SetSkeletonGraphic(SkeletonGraphic skeleton, SkeletonAnimation animation)
        {
            skeleton.skeletonDataAsset = animation.SkeletonDataAsset;
            skeleton.Initialize(true);
            skeleton.AnimationState.SetAnimation(0, "stand", true);
            skeleton.Update(0);
            skeleton.UpdateMesh();
        }

        /// <summary>
        /// True only while RefreshAnimation runs; the finally block there resets it even when a
        /// load throws.
        /// </summary>
        private bool IsInProcessRefreshAnimation = false;

        /// <summary>
        /// Compares the requested state with the displayed unit's IsLock and calls the server only
        /// on a change. Example: isOn true with IsLock false sends LockUnit; isOn true with IsLock
        /// true sends nothing and skips the reload.
        /// </summary>
        private async Task UpdateLock(UnitEntity unit, bool isOn)
        {
            if (_unitEnitity.Value == null)
            {
                return;
            }

            // Turns on the view's NonAnimationBlock for the duration of the call and turns it off
            // at the end.
            this.SceneModel.View.NonAnimationBlock = true;

            bool update = false;
            // ロック
            if (isOn)
            {
                // 既存がFalseならロック
                if (!_unitEnitity.Value.IsLock)
                {
                    await ServerModel.Unit.LockUnit(_unitEnitity.Value.PlayerUnitId);
                    update = true;
                }
            }
            else
            {
                // 既存がTrueなら解除
                if (_unitEnitity.Value.IsLock)
                {
                    await ServerModel.Unit.UnlockUnit(_unitEnitity.Value.PlayerUnitId);
                    update = true;
                }
            }
            
            if (update)
            {
                // The unit is fetched again after the server call, so the callback and the redraw
                // see the new lock state.
                UnitEntity newUnit = ServerModel.Unit.GetUnit(_unitEnitity.Value.PlayerUnitId);
                OnUnitLockOrUnlock?.Invoke(newUnit, isOn);
                _unitEnitity.Value = newUnit;
            }

            this.SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// Compares against the passed unit's flag, not the displayed one, and sends the change
        /// only when they differ. In both branches the figure is reloaded and the unit fetched
        /// again, even when nothing was sent.
        /// </summary>
        private async Task UpdateSDImage(UnitEntity unit, bool isOn)
        {
            if (_unitEnitity.Value == null)
            {
                return;
            }

            this.SceneModel.View.NonAnimationBlock = true;

            bool update = false;
            // 進化前のSDトグルをON.
            if (isOn)
            {
                // 既存がFalseならON.
                if (!unit.IsUnevolutionSDDisplay)
                {
                    await UnitService.Instance.ChangeEvolutionSDDisplay(unit, true);
                }
                // Reloads the figure from the passed unit before the displayed unit is replaced
                // below.
                await RefreshAnimation(unit);
                update = true;
            }
            else
            {
                // 既存がTrueならOFF.
                if (unit.IsUnevolutionSDDisplay)
                {
                    await UnitService.Instance.ChangeEvolutionSDDisplay(unit, false);
                }
                await RefreshAnimation(unit);
                update = true;
            }
            
            if (update)
            {
                // Assigning the fetched unit triggers the subscription, which redraws the panel
                // and loads the figure again.
                _unitEnitity.Value = ServerModel.Unit.GetUnit(_unitEnitity.Value.PlayerUnitId);
            }

            this.SceneModel.View.NonAnimationBlock = false;
        }

        private void Bind()
        {
        }

        public override void OnUndeploy()
        {
            // Disposing the property ends its subscriptions, so later Show or Refresh calls no
            // longer redraw anything.
            _unitEnitity.Dispose();
            OnUnitLockOrUnlock = null;
            OnDestroyAccessoryButtons();
        }

        /// <summary>
        /// Destroys the listed icons, then every remaining child of accessoryButtonRect. Unity
        /// defers Destroy to the end of the frame, so destroying children during the foreach does
        /// not disturb the loop.
        /// </summary>
        private void OnDestroyAccessoryButtons()
        {
            // アクセサリー解除
            foreach (AccessoryIcon accessory in accessoryButtons)
            {
                // Destroyed icons compare equal to null under Unity's overloaded ==, so they are
                // skipped.
                if (accessory == null)
                {
                    continue;
                }

                GameObject gameObject = accessory.gameObject;
                if (gameObject == null)
                {
                    continue;
                }
                Destroy(gameObject);
            }
            // 一応クリア
            accessoryButtons.Clear();

            // アクセサリーはRectTransformの中に入っているので中も破棄
            foreach (Transform accessoryButtonRectTransform in accessoryButtonRect)
            {
                GameObject gameObject = accessoryButtonRectTransform.gameObject;

                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            }
        }
        
        /// <summary>
        /// 装飾品を装着処理
        /// </summary>
        private async Task EquipAccessory(long playerUnitId, long? beforeId, long? afterId, long? equippedUnitId)
        {
            var partyPageModel = SceneModel.FindModel<PartyPageModel>();
            // The enhance panel is marked dirty before the server call, so it is stale-flagged
            // even if the call fails. This is skipped when the scene has no party page model.
            if (partyPageModel != null)
            {
                partyPageModel.EnhancePanel.IsAccessoryPanelDirty = true;
            }

            // The server call is awaited before the unit is fetched again, so the reload sees the
            // new equipment.
            await ServerModel.Accessory.EquipAccessory(playerUnitId, beforeId, afterId, equippedUnitId);

            UnitEntity unit = ServerModel.Unit.GetUnit(playerUnitId);
            // The unit's accessories are reloaded on top of the fetched entity before the redraw,
            // so the slot icons show the new equipment.
            unit = ServerModel.Unit.ReloadAccessories(unit);
            Refresh(unit);

            // 装飾品が装着・つけ外ししたタイミングでボイスの可能性ありなので、聞いてみる
            if (afterId != null)
            {
                VoiceType voiceType = VoiceType.AC_UP_2;
                if (RandomUtil.Bool(0.5f))
                {
                    voiceType = VoiceType.AC_UP_1;
                }
                // The voice is looked up by the unit id written as a string.
                VoiceSetting setting = VoiceSetting.CreateInstance(""+unit.UnitId, voiceType);
                setting.PlayVoice();
            }

            // Called last, after the panel has been redrawn and the voice started, with the
            // reloaded unit.
            if (OnAccessoryChanged != null)
            {
                OnAccessoryChanged(unit);
            }
        }
        /// <summary>
        /// Set by the owner of the panel; raised only from EquipAccessory, after the panel has been
        /// refreshed.
        /// </summary>
        public System.Action<UnitEntity> OnAccessoryChanged;
    }
}
