/*
 * Shows one accessory, or an empty slot, as a selectable, clickable icon. The static GetInstance
 * factories look up a master icon in AccessoryIconResourceCache by the accessory's primary key. On
 * a miss they build the master from the prefab, initialize it and cache it, and they normally
 * return a freshly initialized clone of it. Initialize and OnRefresh both reload the sprite, clear
 * the lock badges and set label visibility from the UsingSituationType chosen at creation; only
 * Initialize also wires the button and the selection-order display. The static setWeaponList and
 * setAccessoryList fill an existing row of icons from a unit, and SetSortContext feeds the current
 * sort value into a blinking label.
 */
using Gemini.Config;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class AccessoryIcon : IconBase
    {
        /// <summary>
        /// SetIconText replaces this sprite, and the background sprite below, with the one for the
        /// accessory's rarity.
        /// </summary>
        [SerializeField]
        Image frameImage;

        [SerializeField]
        Image backImage;

        [SerializeField]
        Image iconImage;

        /// <summary>
        /// SetIconText turns this on only in situations that check equipment, and only when
        /// CheckEquipped finds the owning unit.
        /// </summary>
        [SerializeField]
        GameObject equippedImage;

        [SerializeField]
        Text plusValueText;

        [SerializeField]
        Text countText;

        [SerializeField]
        Text sortValueText;

        /// <summary>
        /// LoadIconImage shows this placeholder instead of iconImage when Accessory is null.
        /// </summary>
        [SerializeField]
        Image unequippedImage;
        
        /// <summary>
        /// setLockStatus keeps exactly one of this and CanUnlockImage active, and unLock turns both
        /// off; while either is active, IsLocked is true and a click shows the lock message instead
        /// of raising OnClick.
        /// </summary>
        [SerializeField]
        Image LockImage;

        [SerializeField]
        Image CanUnlockImage;
        
        /// <summary>
        /// SetSortContext stops or resets this at graphic 0 for date sorts, and otherwise hands it
        /// the new sortValueText content through a callback for graphic 1.
        /// </summary>
        [SerializeField]
        private General.FadeSwitchGraphic blinkSwitchTextComponent;
        
        [SerializeField]
        GameObject _expeditionInfo;

        [SerializeField]
        Text _expeditionText;

        /// <summary>
        /// Driven by the _selectedOrder subscription made in Bind.
        /// </summary>
        [SerializeField]
        Text selectedNumText;

        /// <summary>
        /// The expedition marker is switched on or off in every case, but its label is inset only
        /// when shown in PartyListUnitRight, by 10 units from each horizontal edge; other
        /// situations keep the prefab layout.
        /// </summary>
        public void SetExpedition(bool isExpedition)
        {
            _expeditionInfo.SetActive(isExpedition);
            if (!isExpedition)
            {
                return;
            };
            switch (usingSituation)
            {
                case UsingSituationType.PartyListUnitRight:
                    var rtf = _expeditionText.gameObject.transform as RectTransform;
                    rtf.offsetMin = new Vector2(10, 0);
                    rtf.offsetMax = new Vector2(-10, 0);
                    break;
            }
        }

        public Image IconImage
        {
            get { return iconImage; }
        }

        /// <summary>
        /// Because unLock clears both badges, any icon passed through Initialize or OnRefresh reads
        /// as unlocked until setLockStatus runs again.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return LockImage.gameObject.activeSelf || CanUnlockImage.gameObject.activeSelf;
            }
        }

        bool _binded = false;

        public AccessoryEntity Accessory { get; private set; }

        /// <summary>
        /// Writing this pushes the value through _selectedOrder, so the number label updates as
        /// soon as Bind has subscribed.
        /// </summary>
        public override int SelectedOrder
        {
            get
            {
                return _selectedOrder.Value;
            }
            set
            {
                _selectedOrder.Value = value;
            }
        }

        public enum StateLabelType
        {
            New,
            Equip,

        }

        /// <summary>
        /// setAccessoryList walks exactly this many icons, so its icon list needs at least five
        /// entries.
        /// </summary>
        public const int MAX_ACCESSORY_LIST = 5;
        public const int MAX_WEAPON_LIST = 1;

        /// <summary>
        /// Set only by Initialize; OnRefresh keeps the value from creation. SetIconText,
        /// SetExpedition and the long-tap handler read it.
        /// </summary>
        UsingSituationType usingSituation;
        public bool isWeaponIcon = false;

        public enum UsingSituationType
        {
            UnitDetail,
            PartyListAccesory,
            PartyListAccesoryRight,
            PartyListUnitRight,
            ListForEquip,
            AbilityDetail,
            ItemList,
            MaterialSelect,
            Vote,
        }

        /// <summary>
        /// Raised from the button click only when the icon is not locked and the current scene is
        /// not DearEvent.
        /// </summary>
        public Action<AccessoryIcon> OnClick { get; set; }

        /// <summary>
        /// On a cache hit with clone set, the cached master is instantiated under parent, adjusted
        /// and reinitialized. With clone false, the master itself is adjusted and returned but not
        /// reinitialized, so it keeps the situation it was cached with. On a miss, the master is
        /// created under parent, so it stays there alongside the returned clone.
        /// </summary>
        public static AccessoryIcon GetInstance(AccessoryEntity accessory, Transform parent, UsingSituationType usingSituation, bool clone = true)
        {
            AccessoryIcon icon;
            // キャッシュされていたらクローンを生成
            if (SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.TryGetIconInstance(accessory.GetPrimaryKey(), out icon))
            {
                if (clone)
                {
                    AccessoryIcon result = Instantiate(icon, parent);
                    AdjustmentIcon(result);

                    result.Initialize(accessory, usingSituation);

                    return result;
                }
                else
                {
                    AdjustmentIcon(icon);
                    return icon;
                }
            }

            // キャッシュがなかったらインスタンス生成し、キャッシュ後にクローンを返す
            icon = Instantiate(SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.AccessoryIconPrefab, parent);
            icon.iconImage.sprite = null;
            icon.Initialize(accessory, usingSituation);

            // Later requests for the same primary key clone this instance instead of the prefab.
            SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.CacheIconInstance(accessory.GetPrimaryKey(), icon);

            return GetCachedInstanceClone(accessory, usingSituation, icon, parent);
        }

        /// <summary>
        /// Zeroes the local z with SetZ and resets the scale to 1 on all axes, so an instance
        /// placed under a scaled or offset parent lays out at its own size.
        /// </summary>
        private static void AdjustmentIcon(AccessoryIcon icon)
        {
            var iconRect = icon.GetComponent<RectTransform>();

            // ローカル座標を設定
            iconRect.SetZ(0);
            iconRect.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// A null accessory gives a new, uncached empty-slot icon with no parent. Otherwise the
        /// cache flow matches the other overload, except that with clone false the cached master is
        /// returned without adjustment.
        /// </summary>
        public static AccessoryIcon GetInstance(AccessoryEntity accessory, UsingSituationType usingSituation, bool clone = true)
        {
            if (accessory == null)
            {
                AccessoryIcon emptyIcon = Instantiate(SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.AccessoryIconPrefab);
                emptyIcon.Initialize(null, usingSituation);
                return emptyIcon;
            }

            AccessoryIcon icon;
            // キャッシュされていたらクローンを生成
            if (SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.TryGetIconInstance(accessory.GetPrimaryKey(), out icon))
            {
                if (clone)
                {
                    return GetCachedInstanceClone(accessory, usingSituation, icon);
                }
                else
                {
                    return icon;
                }
            }

            // キャッシュがなかったらインスタンス生成し、キャッシュ後にクローンを返す
            icon = Instantiate(SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.AccessoryIconPrefab);
            icon.iconImage.sprite = null;
            icon.Initialize(accessory, usingSituation);

            SingletonMonoBehaviour<AccessoryIconResourceCache>.Instance.CacheIconInstance(accessory.GetPrimaryKey(), icon);

            return GetCachedInstanceClone(accessory, usingSituation, icon);
        }

        /// <summary>
        /// Instantiate copies the master's serialized state, and Initialize then runs on the clone
        /// so its own button handlers and selection subscription are registered.
        /// </summary>
        private static AccessoryIcon GetCachedInstanceClone(AccessoryEntity accessory, UsingSituationType usingSituation, AccessoryIcon original, Transform parent = null)
        {
            // originalから更にクローンを生成し、初期化して返す
            AccessoryIcon clone = parent == null ? Instantiate(original) : Instantiate(original, parent);

            AdjustmentIcon(clone);

            clone.Initialize(accessory, usingSituation);

            return clone;
        }

        /// <summary>
        /// Reuses an existing icon for another accessory or for null without rebinding. Lock badges
        /// are cleared here, so a caller that needs a badge must call setLockStatus afterwards, as
        /// setAccessoryList does.
        /// </summary>
        public void OnRefresh(AccessoryEntity accessoryEntity)
        {
            this.Accessory = accessoryEntity;
            LoadIconImage();
            unLock();

            SetIconText(accessoryEntity);
			unLock();
        }

        /// <summary>
        /// Accessory has to be assigned first, because LoadIconImage and SetIconText read it.
        /// </summary>
        private void Initialize(AccessoryEntity accessory, UsingSituationType usingSituation)
        {
            this.Accessory = accessory;
            this.usingSituation = usingSituation;
            LoadIconImage();
            unLock();

            SetIconText(accessory);
            Bind();
        }

        /// <summary>
        /// The sort label is hidden first; SetSortContext is what shows it.
        /// </summary>
        private void SetIconText(AccessoryEntity accessory)
        {
            sortValueText.gameObject.SetActive(false);
            // With no accessory, all three labels are hidden and the method returns before the
            // rarity sprites are touched.
            if (accessory == null)
            {
                equippedImage.SetActive(false);
                plusValueText.gameObject.SetActive(false);
                countText.gameObject.SetActive(false);
                return;
            }

            // Each of the nine situations picks which of the equipped mark, plus value and count
            // labels are visible.
            switch (usingSituation)
            {
                case UsingSituationType.ItemList:
                    equippedImage.SetActive(false);
                    plusValueText.gameObject.SetActive(false);
                    countText.gameObject.SetActive(true);
                    break;
                case UsingSituationType.ListForEquip:
                    equippedImage.SetActive(CheckEquipped(accessory));
                    plusValueText.gameObject.SetActive(true);
                    countText.gameObject.SetActive(true);
                    break;
                case UsingSituationType.PartyListAccesory:
                    equippedImage.SetActive(CheckEquipped(accessory));
                    plusValueText.gameObject.SetActive(true);
                    countText.gameObject.SetActive(true);
                    break;
                case UsingSituationType.PartyListAccesoryRight:
                    equippedImage.SetActive(false);
                    plusValueText.gameObject.SetActive(false);
                    countText.gameObject.SetActive(true);
                    break;
                case UsingSituationType.UnitDetail:
                case UsingSituationType.PartyListUnitRight:
                case UsingSituationType.AbilityDetail:
                    equippedImage.SetActive(false);
                    plusValueText.gameObject.SetActive(true);
                    countText.gameObject.SetActive(false);
                    break;
                case UsingSituationType.MaterialSelect:
                    equippedImage.SetActive(CheckEquipped(accessory));
                    plusValueText.gameObject.SetActive(true);
                    countText.gameObject.SetActive(false);
                    break;
                case UsingSituationType.Vote:
                    equippedImage.SetActive(false);
                    plusValueText.gameObject.SetActive(false);
                    countText.gameObject.SetActive(false);
                    break;
            }

            // At the cap the outline colour differs: for example, PlusValue 5 with MaxPlusValue 5
            // gives red text with a white outline, while 4 gives white text with a brown outline.
            if (accessory.PlusValue >= accessory.MaxPlusValue)
            {
                TextOutlineConfig.SwitchColor(TextColorType.TextRed_LineWhite, plusValueText);
            }
            else
            {
                TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBrown, plusValueText);
            }

            // Text is written only to visible labels; hidden labels keep whatever they showed
            // before.
            if (countText.gameObject.activeSelf)
            {
                countText.text = string.Format("x{0}", accessory.Quantity);
            }

            if (plusValueText.gameObject.activeSelf)
            {
                plusValueText.text = string.Format("+{0}", accessory.PlusValue);
            }

            // A plus value below 1 is hidden after the text is set: with PlusValue 0 in
            // ListForEquip, "+0" is written and then hidden.
            if (accessory.PlusValue < 1)
            {
                plusValueText.gameObject.SetActive(false);
            }

            // Reads rarity from the Accessory property, which both callers set to this same entity
            // beforehand.
            backImage.sprite = IconRaritySet.GetBack(Accessory.Rarity);
            frameImage.sprite = IconRaritySet.GetFrame(Accessory.Rarity);
        }

        /// <summary>
        /// Returns true only when the accessory names a unit and that unit exists in the model. An
        /// id with no matching unit logs an error and counts as unequipped.
        /// </summary>
        private bool CheckEquipped(AccessoryEntity accessory)
        {
            if (accessory.PlayerUnitId.HasValue)
            {
                var unit = GeServerAgent.ServerProvider.Model.Unit.GetUnit(accessory.PlayerUnitId.Value);
                if (unit != null)
                {
                    return true;
                }

                GeLogger.Error(string.Format("Player unit id {0} for accessory {1} is not exist!", accessory.PlayerUnitId.Value, accessory.PlayerAccessoryId));
            }

            return false;
        }

        /// <summary>
        /// With no accessory, every label including the sort label is hidden.
        /// </summary>
        public void SetSortContext(PlayerDataSortType sortType)
        {
            if (Accessory == null)
            {
                equippedImage.SetActive(false);
                plusValueText.gameObject.SetActive(false);
                countText.gameObject.SetActive(false);
                sortValueText.gameObject.SetActive(false);
                return;
            }

            sortValueText.gameObject.SetActive(true);
            
            var parameterName = "Unkown ";
            var parameterValue = sortType.ToString();
            
            // For date sorts the label is made active but its text is not changed; the blink is
            // only stopped or reset at graphic 0.
            if(sortType == PlayerDataSortType.DateAsc || sortType == PlayerDataSortType.DateDesc)
            {
                if (blinkSwitchTextComponent.IsRunning)
                {
                    blinkSwitchTextComponent.StopAtVisible(0);
                    return;
                }
                else
                {
                    blinkSwitchTextComponent.ResetOneVisible(0);
                    return;
                }
            }
            
            // The label becomes the parameter name, a space and the accessory's value, for example
            // the HP name followed by 350 when HitPoint is 350. Sort types not listed keep the
            // "Unkown " placeholder with the enum name.
            switch (sortType)
            {
                case PlayerDataSortType.PlusValueAsc:
                case PlayerDataSortType.PlusValueDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.PlusValue);
                    parameterValue = Accessory.PlusValue.ToString();
                    break;
                case PlayerDataSortType.RarityAsc:
                case PlayerDataSortType.RarityDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.Rarity);
                    parameterValue = Accessory.Rarity.ToString().ToUpper();
                    break;
                case PlayerDataSortType.TotalPowerAsc:
                case PlayerDataSortType.TotalPowerDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.TotalPower);
                    parameterValue = Accessory.TotalPower.ToString();
                    break;
                case PlayerDataSortType.HpAsc:
                case PlayerDataSortType.HpDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.HP);
                    parameterValue = Accessory.HitPoint.ToString();
                    break;
                case PlayerDataSortType.AttackAsc:
                case PlayerDataSortType.AttackDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.Attack);
                    parameterValue = Accessory.Attack.ToString();
                    break;
                case PlayerDataSortType.DefenceAsc:
                case PlayerDataSortType.DefenceDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.Deffence);
                    parameterValue = Accessory.Defense.ToString();
                    break;
                case PlayerDataSortType.ActivityAsc:
                case PlayerDataSortType.ActivityDesc:
                    parameterName = ItemParameterText.GetName(ItemParameterType.Activity);
                    parameterValue = Accessory.Activity.ToString();
                    break;
            }

            string parameterString = parameterName + " " + parameterValue;

            // The blink is started if idle, and a pending stop is cancelled, before the text
            // update is queued.
            if (!blinkSwitchTextComponent.IsRunning)
            {
                blinkSwitchTextComponent.StartBlink();
            }

            if (blinkSwitchTextComponent.IsToStop)
            {
                blinkSwitchTextComponent.CancelStop();
            }

            // The text is not set directly; the captured string is applied from the blink
            // component's callback for graphic 1.
            blinkSwitchTextComponent.ExecuteWhenInvisible(1, p =>
            {
                sortValueText.text = parameterString;
            });
        }

        /// <summary>
        /// Registers the selection-number display, the long tap and the click on this icon's
        /// button.
        /// </summary>
        private void Bind()
        {
            if (_binded)
            {
                // 念のため2回目は登録しない
                return;
            }

            _selectedOrder.Subscribe(order =>
            {
                // An order of 3 shows "3"; 0 or below clears the text and hides the label.
                selectedNumText.text = order > 0 ? order.ToString() : string.Empty;
                selectedNumText.gameObject.SetActive(order > 0);
            });

            // ロングタップイベント追加
            IconButton.OnLongClick(_ =>
            {
                // The scene model is looked up on each tap, not stored.
                var sceneModel = FindObjectOfType<SceneModel>();

                // Long tap does nothing in the DearEvent scene, in the Vote situation or on an
                // empty slot.
                if (sceneModel.Loader.CurrentScene == SceneFlag.DearEvent ||
                    this.usingSituation == UsingSituationType.Vote)
                {
                    return;
                }

                if (this.Accessory != null)
                {
                    // Opens the editable player-accessory detail dialog, passing the owning unit
                    // id along with the accessory id.
                    var detailArgs = new DetailDialogArgs
                    {
                        dataId = this.Accessory.PlayerAccessoryId,
                        playerUnitIdForAccessory = this.Accessory.PlayerUnitId,
                        dataType = DetailDataType.PlayerAccessory,
                        editable = true
                    };
                    sceneModel.View.ShowDialog(detailArgs);
                }
            });

            IconButton.OnClick(button =>
            {
                var sceneModel = FindObjectOfType<SceneModel>();

                string lockText = "同一のユニットを強化の素材にすることで\n未解放の装備枠を1つ解放することができます。";

                // In DearEvent, OnClick is never raised; a locked slot only shows the lock
                // message.
                if (sceneModel.Loader.CurrentScene == SceneFlag.DearEvent)
                {
                    if (this.IsLocked)
                    {
                        sceneModel.View.ShowMessageDialog
                        (
                            "装飾品",
                            lockText,
                            () =>
                            {
                            },
                            null,
                            true
                        );
                    }
                    return;
                }
                
                if(!this.IsLocked)
                {
                    OnClick?.Invoke(this);
                }
                else
                {
                    sceneModel.View.ShowMessageDialog
                    (
                        "装飾品",
                        lockText,
                        () =>
                        {
                        },
                        null,
                        true
                    );
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Linear blend: Mathf.Lerp clamps t to 0..1, so blending from 0 to 1 at t = 0.25 gives
        /// 0.25.
        /// </summary>
        float AlphaCurve(float fromAlpha, float toAlpha, float t)
        {
            return Mathf.Lerp(fromAlpha, toAlpha, t);
        }

        /// <summary>
        /// The tint changes only when selection is not shown by a frame.
        /// </summary>
        protected override void OnSelect()
        {
            if (!UseFrameOnSelect)
            {
                SetColor(GetSelectedColor(true));
            }
        }

        protected override void OnUnselect()
        {
            if (!UseFrameOnSelect)
            {
                SetColor(GetSelectedColor(false));
            }
        }

        /// <summary>
        /// The tint is recomputed from the current selection so it matches the new interactable
        /// state.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            IconButton.interactable = interactable;
            SetColor(GetSelectedColor(IsSelected));
        }

        /// <summary>
        /// Uses only the first icon, so the list must not be empty. With no weapon the icon is
        /// emptied, and its expedition marker is left as it was.
        /// </summary>
        public static void setWeaponList(List<AccessoryIcon> weaponIconList, UnitEntity unit)
        {
            var weaponList = unit.getWeaponList();

            weaponIconList.First().gameObject.SetActive(true);
            if (weaponList.Any())
            {
                weaponIconList.First().OnRefresh(weaponList.First());
                weaponIconList.First().SetExpedition(unit.isExpeditionForPlayerUnit);
            }
            else
            {
                weaponIconList.First().OnRefresh(null);
            }
        }

        /// <summary>
        /// 装飾品をセットします。
        /// </summary>
        /// <param name="ornamentIconList"></param>
        /// <param name="unit"></param>
        /// <param name="accesory_count">スロット数、一時的にここから取得する仕様で</param>
        /// <param name="is_player_unit"></param>
        public static void setAccessoryList(List<AccessoryIcon> ornamentIconList, UnitEntity unit, int accesory_count, bool is_player_unit)
        {
            // For a player unit, slot_null_count is the sum of BurstMedalLevel over the player's
            // other units with the same UnitId. lock_check numbers the closed slots from 1.
            var lock_check = 1;
            var slot_null_count = 0;

            if (is_player_unit)
            {
                slot_null_count = GeServerAgent.ServerProvider.Model.Unit.GetUnitsByUnitId(unit.UnitId).Where(it => it.PlayerUnitId != unit.PlayerUnitId).Sum(it => (int)it.BurstMedalLevel);
            }

            var ornamentList = unit.getOrnamentList();

            for (var i = 0; i < MAX_ACCESSORY_LIST; i++)
            {
                ornamentIconList[i].gameObject.SetActive(true);

                // A slot is open if its index is below either the unit's SlotCount or
                // accesory_count. Open slots take ornaments in list order, and any left over
                // become empty slots.
                if (i < unit.SlotCount || i < accesory_count)
                {
                    if (i < ornamentList.Count)
                    {
                        ornamentIconList[i].OnRefresh(ornamentList[i]);
                        ornamentIconList[i].SetExpedition(unit.isExpeditionForPlayerUnit);
                    }
                    else
                    {
                        ornamentIconList[i].OnRefresh(null);
                        ornamentIconList[i].SetExpedition(unit.isExpeditionForPlayerUnit);
                    }
                }
                else
                {
                    // For a player's own unit with SlotCount 2, accesory_count 0 and
                    // slot_null_count 1, slot 2 gets lock_check 1 and shows as unlockable, while
                    // slots 3 and 4 show as locked. Closed slots of non-player units are hidden.
                    ornamentIconList[i].OnRefresh(null);

                    if (is_player_unit)
                    {
                        ornamentIconList[i].setLockStatus(unit, lock_check <= slot_null_count && unit.IsPlayerOwnUnit);
                        lock_check++;

                        ornamentIconList[i].SetExpedition(false);
                    }
                    else
                    {
                        ornamentIconList[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 解除バッジの状態を制御します。
        /// </summary>
        /// <param name="unit">バッジのオーナーユニット</param>
        /// <param name="can_unlock">解除ボタンの表示フラグ</param>
        public void setLockStatus(UnitEntity unit, bool can_unlock)
        {
            // Exactly one badge stays active after this call.
            LockImage.gameObject.SetActive(!can_unlock);
            CanUnlockImage.gameObject.SetActive(can_unlock);
        }

        /// <summary>
        /// 残数が0になったときに解放可能ボタン・ロックボタンともに無効化する
        /// </summary>
        public void unLock()
        {
            LockImage.gameObject.SetActive(false);
            CanUnlockImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Null shows the "unequipped" placeholder from IconAtlas. Otherwise the sprite name comes
        /// from IconResourceId, and a missing accessory atlas leaves the sprite null through the ?.
        /// operator.
        /// </summary>
        private void LoadIconImage()
        {
            if(Accessory == null)
            {
                iconImage.sprite = null;
                unequippedImage.gameObject.SetActive(true);
                unequippedImage.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite("unequipped");

                return;
            }
            unequippedImage.gameObject.SetActive(false);

            string sprite_name = AccessoryImageConfig.GetFaceSpriteName(Accessory.IconResourceId);
            iconImage.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AccessoryIconAtlas?.GetSprite(sprite_name);
        }

        private void SetColor(Color col)
        {
            iconButton.image.color = col;
        }

        private void SetText(string str)
        {
            selectedNumText.text = str;
        }

        /// <summary>
        /// Starts at 0, which the Bind subscription receives at once on subscribing, so the number
        /// stays hidden until an order is set.
        /// </summary>
        ReactiveProperty<int> _selectedOrder = new ReactiveProperty<int>();
    }
}
