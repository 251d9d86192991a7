/*
 * Displays one unit in the UI: rarity background and frame, element, medal, face sprite, and
 * optional markers for lock, leader, squad, new, pick-up and expedition. GetInstance keeps one
 * prototype per unit primary key in UnitIconResourceCache, creating it on the first request, and
 * hands back a clone of that prototype on both paths. Each clone is bound to its tap, long-press
 * and selected-order handlers, and is filled from the unit through Refresh when refresh is true.
 * Selection, gray-out, removal and squad states all recolor the same set of graphics through
 * SetColor.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using UniRx;
using GeServerAgent.Model.Service;
using Gemini.Party;

namespace Gemini
{
    public class UnitIcon : IconBase
    {
        [SerializeField]
        private Image rarityBGImage;

        [SerializeField]
        private Image rarityFrameImage;

        [SerializeField]
        private Image unitIconImage;

        [SerializeField]
        private Image elementalIconImage;

        [SerializeField]
        private Image goodMedalIconImage;

        [SerializeField]
        private Image newIconImage;

        [SerializeField]
        private Image pickUpImage;

        [SerializeField]
        private Text selectedNumText;

        [SerializeField]
        private UnitStatusPanel unitStatus;


        [SerializeField]
        private Image protectionIcon;

        [SerializeField]
        private Text RemoveText;

        [SerializeField]
        private Image leaderIcon;

        [SerializeField]
        private Image crownIcon;

        [SerializeField]
        private GameObject squadInfo;

        [SerializeField]
        private Text squadNumberText;

        [SerializeField]
        private Text slotNumberText;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private GameObject expeditionInfo;

        private bool isGuestUnit;
        private long? friendId;

        /// <summary>
        /// When false, changes to SelectedOrder leave the number text untouched.
        /// </summary>
        public bool IsSelectedOrderVisible { get; set; } = true;

        /// <summary>
        /// 選択された順番を表示するオブジェクトに反映するリアクティブプロパティ
        /// </summary>
        private ReactiveProperty<int> _selectedOrder = new ReactiveProperty<int>();
        public Image UnitIconImage
        {
            get
            {
                return unitIconImage;
            }
        }

        public GameObject CrownIcon
        {
            get
            {
                return crownIcon.gameObject;
            }
        }

        /// <summary>
        /// Looked up on every access; PreferredSize reads and writes through it.
        /// </summary>
        private LayoutElement LayoutElement
        {
            get
            {
                return this.gameObject.GetComponent<LayoutElement>();
            }
        }

        private float _unitIconWidth;

        /// <summary>
        /// UI上でのサイズ比率
        /// </summary>
        public float UnitIconWidth
        {
            get
            {
                return _unitIconWidth;
            }
            // Storing the width also creates the ability overlay if it is missing, then passes the
            // value to its SetLeftUpScale.
            set
            {
                _unitIconWidth = value;
                // The same lazy creation appears in SetUnitAbilityFadeMode and Refresh, so
                // whichever of them runs first creates the overlay and the others reuse it.
                if (_unitIconShowAbility == null) _unitIconShowAbility = Instantiate(unitIconShowAbilityPrefab, this.transform as RectTransform);
                _unitIconShowAbility.SetLeftUpScale(_unitIconWidth);
            }
        }

        [SerializeField] private UnitIconShowAbility unitIconShowAbilityPrefab = null;
        private UnitIconShowAbility _unitIconShowAbility = null;
        
        /// <summary>
        /// サイズ.
        /// </summary>
        internal Vector2 PreferredSize
        {
            get
            {
                return new Vector2(LayoutElement.preferredWidth, LayoutElement.preferredHeight);
            }
            set
            {
                LayoutElement.preferredWidth = value.x;
                LayoutElement.preferredHeight = value.y;
            }
        }

        #region スクロールビューヘルパー用のインプリメンタ
        /// <summary>
        /// Backed by a reactive property, so the subscription made in Bind updates the number text
        /// whenever the value changes.
        /// </summary>
        public override int SelectedOrder
        {
            get { return _selectedOrder.Value; }
            set { _selectedOrder.Value = value; }
        }

        public UnitEntity UnitEntity { get; private set; }

        private bool _isFaceImageLoading = false;
        /// <summary>
        /// The cached prototype this clone was made from. Null means this instance is itself the
        /// prototype, as IsOriginalInstance reports.
        /// </summary>
        private UnitIcon _originalInstance;

        private Subject<Sprite> _onFaceImageLoaded;

        private bool _isClickable;

        /// <summary>
        /// True once a face sprite has been assigned; GetInstance clears the prototype's sprite, so
        /// a new prototype starts false.
        /// </summary>
        private bool IsFaceImageLoaded
        {
            get { return null != unitIconImage.sprite; }
        }

        private bool IsOriginalInstance
        {
            get { return null == _originalInstance; }
        }

        public bool IsMaxStatusCautionVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Shorthand that creates the icon without a parent.
        /// </summary>
        public static UnitIcon GetInstance(UnitEntity unit, bool refresh = true, bool isClickable = true)
        {
            return GetInstance(unit, null, refresh, isClickable);
        }

        /// <summary>
        /// UnitIcon取得
        /// キャッシュされていればローダーに頼らず同期的に完成まで受け取れる
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        /// <param name="showInformationButton">false: a long press opens no unit detail</param>
        /// <param name="isBadge">false: the good-medal badge is hidden</param>
        /// <param name="isJewel">false: the element jewel is hidden</param>
        /// <param name="isNewIcon">true: the new mark is shown</param>
        /// <param name="isFriendPanel">true: the unit is another player's (a guest unit)</param>
        /// <param name="useFavoriteFrame">true: selecting the icon shows the emphasis frame</param>
        public static UnitIcon GetInstance(UnitEntity unit, Transform parent, bool refresh = true, bool isClickable = true,
            bool showInformationButton = true, bool isBadge = true, bool isJewel = true, bool isNewIcon = false,
            bool isFriendPanel = false, bool useFavoriteFrame = false)
        {
            // Option flags are applied after the clone is built. Each flag acts only when it is
            // given its non-default value.
            var icon = GetInstance(unit, parent, refresh, isClickable);
            if (!showInformationButton) icon.IsLongClickable = false;
            if (!isBadge) icon.goodMedalIconImage.gameObject.SetActive(false);
            if (!isJewel) icon.elementalIconImage.gameObject.SetActive(false);
            if (isNewIcon) icon.ShowNewIcon(true);
            if (isFriendPanel) icon.isGuestUnit = true;
            if (useFavoriteFrame) icon.UseFrameOnSelect = true;
            return icon;
        }

        private static UnitIcon GetInstance(UnitEntity unit, Transform parent, bool refresh, bool isClickable)
        {
            UnitIcon instance;
            // On a cache hit, the stored prototype is cloned directly and no prefab is
            // instantiated.
            if (SingletonMonoBehaviour<UnitIconResourceCache>.Instance.TryGetIconInstance(unit.PrimaryKey, out instance))
            {
                return GetCachedInstanceClone(unit, instance, parent, refresh, isClickable);
            }

            // On a miss, a prototype is instantiated from the prefab. With refresh false, it is
            // left inactive.
            instance = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitIconPrefab);
            if (!refresh)
            {
                instance.gameObject.SetActive(false);
            }

            instance.unitIconImage.sprite = null;
            instance._onFaceImageLoaded = new Subject<Sprite>();
            instance.Bind();

            // The prototype is stored before cloning, so the next request with the same key takes
            // the hit path.
            SingletonMonoBehaviour<UnitIconResourceCache>.Instance.CacheIconInstance(unit.PrimaryKey, instance);
            return GetCachedInstanceClone(unit, instance, parent, refresh, isClickable);
        }

        public void SetUnitAbilityFadeMode(UnitAbilityIconFadeMode mode)
        {
            if (_unitIconShowAbility == null) _unitIconShowAbility = Instantiate(unitIconShowAbilityPrefab, this.transform as RectTransform);
            _unitIconShowAbility.SetFadeMode(mode);
        }

        private static UnitIcon GetCachedInstanceClone
            (UnitEntity unit, UnitIcon original, Transform parent, bool refresh, bool isClickable)
        {
            // Clones the prototype under the given parent, or at the root when parent is null.
            var icon = UnityEngine.Object.Instantiate(original, parent);

            // The clone's active state follows refresh; Refresh activates it later.
            icon.gameObject.SetActive(refresh);
            icon._originalInstance = original;
            icon._isClickable = isClickable;
            // _isClickable is assigned before Bind because Bind reads it once and then never runs
            // again for this instance.
            icon.Bind();

            icon.UnitEntity = unit;

            if (refresh)
            {
                // Refresh runs through the main-thread observer rather than inline, so the caller
                // may receive the icon before it is filled. UnitEntity is set immediately,
                // however.
                Observable.Return(Unit.Default)
                    .ObserveOnMainThread()
                    .Subscribe(async _ =>
                    {
                        icon.Refresh(unit);
                    });
            }
            return icon;
        }

        /// <summary>
        /// Called by the tap handler with the current entity and this icon; a null value makes taps
        /// do nothing.
        /// </summary>
        public Action<UnitEntity, UnitIcon> OnClick { get; set; }

        public void Refresh(UnitEntity unit)
        {
            // A null unit leaves the icon unchanged.
            if (unit == null) return;

            if (_unitIconShowAbility == null) _unitIconShowAbility = Instantiate(unitIconShowAbilityPrefab, this.transform as RectTransform);
            _unitIconShowAbility.Refresh(unit);

            UnitEntity = unit;

            var CommonSpriteAtlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas;

            #region ロックアイコン
            // The lock marker is optional on the prefab, so it is updated only when present.
            if (null != protectionIcon)
            {

                protectionIcon.gameObject.SetActive(unit.IsLock);
                protectionIcon.sprite = CommonSpriteAtlas.GetSprite("protectionaicon_protectionaicon");
            }
            #endregion
            // Background and frame sprites depend on both rarity and whether the burst level is
            // maxed.
            var rarityIconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;

            rarityBGImage.sprite = rarityIconSet.GetBack(unit.Rarity, unit.IsBurstLevelMax);
            rarityFrameImage.sprite = rarityIconSet.GetFrame(unit.Rarity, unit.IsBurstLevelMax);
            elementalIconImage.sprite = rarityIconSet.GetElemental(unit.BattleAttribute);
            goodMedalIconImage.sprite = unit.GoodMedalType.GetGoodMedalIcon();

            // LoadFaceImage reads the UnitEntity assigned just above.
            LoadFaceImage();

            // 色設定
            SetColor(GetSelectedColor(false));
            // Activates the icon even if it was cloned inactive.
            gameObject.SetActive(true);
        }

        public void SetScale(float scale)
        {

        }
        #endregion

        /// <summary>
        /// When false, the long-press handler returns before opening the detail dialog.
        /// </summary>
        private bool _isLongClickable = true;
        public bool IsLongClickable
        {
            get
            {
                return _isLongClickable;
            }
            set
            {
                _isLongClickable = value;
            }
        }

        /// <summary>
        /// 初期化の時にすすめるインデックス
        /// </summary>
        private int _initializeIndex;
        public int InitializeIndex
        {
            get
            {
                return _initializeIndex;
            }
            set
            {
                _initializeIndex = value;
            }
        }

        /// <summary>
        /// Set by OnChangeUnitParameter and invoked from the detail dialog's callbacks.
        /// </summary>
        private Action<UnitEntity> OnChangeLockClick;
        private Action<UnitEntity> OnChangeSDDisplayClick;
        private bool _binded = false;

        /// <summary>
        /// PartyPageModel 使っとる
        /// </summary>
        /// <param name="model"></param>
        public void OnChangeUnitParameter(PartyPageModel model)
        {
            // Both callbacks forward the changed unit to the model. The lock callback is read from
            // the field when it fires, but the SD callback is captured when the dialog opens, so
            // this method must be called before the long press.
            OnChangeLockClick = (unit) =>
            {
                model.ChangeUnitParamter(unit);
            };

            OnChangeSDDisplayClick = (unit) =>
            {
                model.ChangeUnitParamter(unit);
            };
        }

        public void ShowGoodAt()
        {
            // Enables the image matching the unit's good activity type; any other type leaves both
            // images disabled. Requires UnitEntity to be set.
            var type = UnitEntity.GoodActivityType;
            _goodAtBattle.enabled = (type == UnitActivityType.Battle);
            _goodAtExploring.enabled = (type == UnitActivityType.Expedition);
            _goodAtBlinkComponent.PlayOrCarryOn();
        }

        [SerializeField]
        private Image _goodAtBattle;

        [SerializeField]
        private Image _goodAtExploring;

        [SerializeField]
        private General.FadeSwitchGraphic _goodAtBlinkComponent;

        /// <summary>
        /// ユニットアイコンをタップした時の処理
        /// </summary>
        public void Bind()
        {
            // The flag makes Bind run at most once per instance.
            if (_binded) return;
            _binded = true;

            // A non-clickable icon disables raycasts on its face image and returns before
            // attaching any handler, so it gets no selected-order display, tap or long press.
            if (_isClickable)
            {
                unitIconImage.raycastTarget = true;
            }
            else
            {
                unitIconImage.raycastTarget = false;
                return;
            }

            // Orders of zero or less hide the number. AddTo ends the subscription together with
            // this component.
            _selectedOrder.Subscribe(order =>
            {
                if (IsSelectedOrderVisible)
                {
                    selectedNumText.text = (order > 0) ? order.ToString() : string.Empty;
                    selectedNumText.gameObject.SetActive(order > 0);
                }
            }).AddTo(this);

            IconButton.OnLongClick(async _ =>
            {
                if (!_isLongClickable)
                {
                    return;
                }

                try
                {
                    // The dialog is editable except in the Battle and BattleMap scenes.
                    var scene = GameObject.FindObjectOfType<SceneModel>();
                    bool editable = scene.Loader.CurrentScene != SceneFlag.Battle &&
                        scene.Loader.CurrentScene != SceneFlag.BattleMap;

                    // Reads PlayerUnitId.Value from the entity. Any exception thrown while opening
                    // the dialog is passed to ExceptionHandler instead of propagating.
                    scene.View.ShowDialog<UnitDetailDialog, UnitDetailDialogView>
                        (new DetailDialogArgs()
                    {
                        dataId = UnitEntity.PlayerUnitId.Value,
                        unit = UnitEntity,
                        dataType = DetailDataType.PlayerUnit,
                        editable = editable,
                        initializeTabindex = _initializeIndex,
                        lockClickCollback = unit =>
                        {
                            {
                                // The lock marker is updated immediately, then the registered lock
                                // callback is notified.
                                protectionIcon.gameObject.SetActive(unit.IsLock);
                                OnChangeLockClick?.Invoke(unit);
                            }
                        },
                        changeSDImageClickCollback = OnChangeSDDisplayClick,
                        isMaxStatusCautionVisible = IsMaxStatusCautionVisible
                    });
                }
                catch (System.Exception ex)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }
            });

            var this_ = this;
            IconButton.OnClick(button =>
            {
                // プレゼントボックス連打して入手でアイコンが消えた際に、nullなので、チェック
                if (OnClick != null)
                {
                    // Passes the entity as it is when the tap happens, not as it was when Bind
                    // ran.
                    OnClick(this_.UnitEntity, this_);
                }
            });
        }

        public override void Dispose()
        {
            // RemoveSprite dereferences the image fields, so it must run before they are nulled
            // below. Disposing _selectedOrder then ends its subscriptions.
            RemoveSprite();
            rarityBGImage = null;
            rarityFrameImage = null;
            unitIconImage = null;
            elementalIconImage = null;
            goodMedalIconImage = null;
            newIconImage = null;
            pickUpImage = null;
            selectedNumText = null;
            unitStatus = null;
            protectionIcon = null;
            RemoveText = null;
            leaderIcon = null;
            crownIcon = null;
            squadInfo = null;
            squadNumberText = null;
            slotNumberText = null;
            levelText = null;
            _selectedOrder?.Dispose();
            base.Dispose();
        }

        public void SetInteractable(bool interactable)
        {
            // Colors are reapplied for the current selection state after interactability changes.
            this.IconButton.interactable = interactable;
            SetColor(GetSelectedColor(IsSelected));
        }

        /// <summary>
        /// グレーアウトのセット
        /// </summary>
        /// <param name="shouldGrayOut"></param>
        public void SetGrayOut(bool shouldGrayOut)
        {
            // Graying out also tints the lock marker and the ability overlay. Clearing it restores
            // only the graphics covered by SetColor, using UnselectedColor.
            if (shouldGrayOut)
            {
                SetColor(DisabledColor);
                protectionIcon.color = DisabledColor;
                if (_unitIconShowAbility != null)
                    _unitIconShowAbility.SetColor(DisabledColor);
            }
            else
            {
                SetColor(UnselectedColor);
            }
        }

        protected override void OnSelect()
        {
            // With UseFrameOnSelect set, selecting the icon leaves the colors alone.
            if (UseFrameOnSelect == false)
            {
                // 色を変える
                SetColor(GetSelectedColor(true));
            }
        }

        protected override void OnUnselect()
        {
            if (UseFrameOnSelect == false)
            {
                // 色を戻す
                SetColor(GetSelectedColor(false));
            }
        }

        /// <summary>
        /// ゲスト・ユニット登録.
        /// </summary>
        /// <param name="id">ゲスト・ユニットID</param>
        public void SetFriendId(long id)
        {
            // Marks the icon as a guest unit and records the friend id.
            isGuestUnit = true;
            friendId = id;
        }

        public void ShowNewIcon(bool isVisible)
        {
            newIconImage.gameObject.SetActive(isVisible);
        }

        public void ShowPickUpIcon(bool isVisible)
        {
            pickUpImage.gameObject.SetActive(isVisible);
        }

        public void SetRemove()
        {
            // Tints every SetColor graphic red and shows the remove text.
            SetColor(Color.red);
            RemoveText.gameObject.SetActive(true);
        }

        /// <summary>
        /// リーダーフラグをセット.
        /// </summary>
        /// <param name="isLeader"></param>
        public void ShowLeaderIcon(bool isLeader)
        {
            leaderIcon.gameObject.SetActive(isLeader);
        }

        /// <summary>
        /// 分隊番号をセット
        /// </summary>
        /// <param name="squadNumber"></param>
        /// <param name="slotNumber"></param>
        public void ShowSquadNumber(int squadNumber, int slotNumber, bool isBelong)
        {
            // A member unit gets its squad number formatted through squadNumberFormat, its slot
            // number, a mid-gray tint of 0.5 and a visible squad panel. Otherwise the texts are
            // cleared and the unselected color is restored.
            if (isBelong)
            {
                squadNumberText.text = string.Format(squadNumberFormat, squadNumber.ToString());
                slotNumberText.text = slotNumber.ToString();
                SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
                squadInfo.SetActive(true);
            }
            else
            {
                squadNumberText.text = string.Empty;
                slotNumberText.text = string.Empty;
                SetColor(GetSelectedColor(false));
                squadInfo.SetActive(false);
            }
        }

        /// <summary>
        /// 空白にする
        /// </summary>
        public void LoadEmptyIcon()
        {
            // Uses the Rarity.none background and frame, and hides the element, medal, lock marker
            // and face image.
            var rarityIconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;

            rarityBGImage.sprite = rarityIconSet.GetBack(Rarity.none, false);
            rarityFrameImage.sprite = rarityIconSet.GetFrame(Rarity.none, false);
            elementalIconImage.gameObject.SetActive(false);
            goodMedalIconImage.gameObject.SetActive(false);
            if (protectionIcon != null)
            {
                protectionIcon.gameObject.SetActive(false);
            }
            this.unitIconImage.gameObject.SetActive(false);

            // 色設定
            SetColor(GetSelectedColor(false));
        }

        public void ShowExpedition(bool isExpedition)
        {
            SetGrayOut(isExpedition);
            expeditionInfo.SetActive(isExpedition);
            // Moved to last sibling so the expedition overlay draws above the icon's other
            // children.
            expeditionInfo.transform.SetAsLastSibling();
        }

        public void LoadFaceImage()
        {
            if (UnitEntity == null) return;

            // An uncap count of 3 or less selects atlas 00, anything higher atlas 01. For example,
            // unit 1001 with uncap 4 loads "1001_01_face" from UnitIconAtlas01.
            var imageSet = UnitEntity.UncapCount <= 3 ? "00" : "01";
            var unitCommonResources =
                imageSet == "00" ? SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas00 : SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas01;

            unitIconImage.sprite = unitCommonResources.GetSprite(string.Format("{0}_{1}_face", UnitEntity.UnitId.Value, imageSet));
        }

        /// <summary>
        /// 色の設定.
        /// </summary>
        /// <param name="col"></param>
        private void SetColor(Color col)
        {
            // These five graphics always share one color; the lock marker and the overlay are
            // tinted separately.
            this.iconButton.image.color = col;
            this.rarityBGImage.color = col;
            this.rarityFrameImage.color = col;
            this.elementalIconImage.color = col;
            this.goodMedalIconImage.color = col;
        }

        public void RemoveSprite()
        {
            // Destroys and clears each assigned sprite. protectionIcon is dereferenced without a
            // null check, so it must be assigned.
            if (protectionIcon.sprite != null)
            {
                UnityEngine.GameObject.Destroy(protectionIcon.sprite);
                protectionIcon.sprite = null;
            }

            if (rarityBGImage.sprite != null)
            {
                UnityEngine.GameObject.Destroy(rarityBGImage.sprite);
                rarityBGImage.sprite = null;
            }

            if (rarityFrameImage.sprite != null)
            {
                UnityEngine.GameObject.Destroy(rarityFrameImage.sprite);
                rarityFrameImage.sprite = null;
            }

            if (elementalIconImage.sprite != null)
            {
                UnityEngine.GameObject.Destroy(elementalIconImage.sprite);
                elementalIconImage.sprite = null;
            }

            if (goodMedalIconImage.sprite != null)
            {
                UnityEngine.GameObject.Destroy(goodMedalIconImage.sprite);
                goodMedalIconImage.sprite = null;
            }

            if (unitIconImage.sprite != null)
            {
                UnityEngine.GameObject.Destroy(unitIconImage.sprite);
                unitIconImage.sprite = null;
            }
        }

        /// <summary>
        /// ShowSquadNumber formats the squad number into the {0} slot.
        /// </summary>
        private string squadNumberFormat = "第{0}部隊";
    }
}
