/*
 * Draws one entry of a scrolling unit list and forwards taps on it. Data arrives through Refresh,
 * either called directly or from LateUpdate while the inherited _isDirty flag is set. Refresh
 * first stores the data in _data, because Data, Unit and InSituation all read that field. It then
 * branches on UsingSituation to choose which badges, labels, colors and guide texts appear. Squad,
 * support and expedition status comes from the PartyService and ExpeditionService singletons.
 * Clicks and long clicks call back into delegates carried by the data object.
 */
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using General;
using Gemini.Resource.Cache;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;


namespace Gemini
{
    /// <summary>
    /// ユニット一覧のWrapRectアイテムです。
    /// </summary>
    public class WrapUnitIcon : WrapIconBase
    {
        /// <summary>
        /// 表示データ
        /// </summary>
        public WrapUnitListViewData Data
        {
            // The `as` cast returns null while _data is unset or holds another type, which is why
            // LateUpdate checks Data for null before refreshing.
            get { return _data as WrapUnitListViewData; }
        }


        /// <summary>有効な表示を行う為の前回設定データ</summary>
        private bool _prevRefresh = true;
        /// <summary>キャラクタ情報表示文言・レベルMAX表示色定義</summary>
        private readonly Color textColorLevelMax = new Color(0f, 1f, 1f, 1f);
        /// <summary>キャラクタ情報表示文言・通常</summary>
        private readonly Color textColorDefault = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// _asRemoveButton and _asUnitIcon are alternative roots: Refresh activates _asRemoveButton
        /// only in the RemoveButton situation and _asUnitIcon in every other.
        /// </summary>
        [SerializeField] GameObject _asRemoveButton;
        [SerializeField] GameObject _asUnitIcon;
        [SerializeField] Button _removeButton;

        [SerializeField] Button iconButton;              // ユニットアイコン
        [SerializeField] Image selectedFrameImage;       // 選択状態を示す背景
        [SerializeField] Image rarityBGImage;            // 背景
        [SerializeField] Image rarityFrameImage;         // 額縁
        [SerializeField] Image unitIconImage;            // 顔イラスト
        [SerializeField] Image elementalIconImage;       // 属性アイコン
        [SerializeField] Image goodMedalIconImage;       // 得意アイコン
        [SerializeField] Image newIconImage;
        [SerializeField] Text selectedNumText;           // 選択した順番
        [SerializeField] GameObject protectionIcon;      // キャラクタ保護アイコン
        [SerializeField] GameObject _squadInfo;          // 編成状態表示UI
        [SerializeField] Text _squadNumberText;          // 編成位置
        [SerializeField] GameObject _supportUnitImage;   // サポートキャラクタの場合に表示
        [SerializeField] GameObject _leaderIcon;         // リーダーの場合に表示
        [SerializeField] GameObject _favouriteIcon;      // お気に入りの場合に表示
        [SerializeField] Text _unitInfoText;             // 選択後の文言
        [SerializeField] Text _guidInfoText;             // ガイド表示文言
        [SerializeField] Text _sortInfoText;             // ソート表示文言
        [SerializeField] FadeSwitchGraphic _leaderSquadInfoSwitchComponent;

        [SerializeField] Image _goodAtBattle;           // 対人戦得意なユニットの場合に表示
        [SerializeField] Image _goodAtExploring;        // 探索得意なユニットの場合に表示
        [SerializeField] FadeSwitchGraphic _goodAtBlinkComponent;

        /// <summary>
        /// Template for the ability overlay; Refresh instantiates it lazily into
        /// _unitIconShowAbility under this icon and destroys that copy when switching to the
        /// remove-button look.
        /// </summary>
        [SerializeField] UnitIconShowAbility unitIconShowAbilityPrefab;
        private UnitIconShowAbility _unitIconShowAbility;

        /// <summary>
        /// Expedition badge shown in EditSelect and SupportSelect when the unit has an expedition,
        /// and also handed out through GetExpeditionInfo.
        /// </summary>
        [SerializeField] private ExpeditionInfo _expeditionInfo;

        public Button IconButton
        {
            get { return iconButton; }
        }
        public Button RemoveButton
        {
            get { return _removeButton; }
        }
        public Image SelectedFrameImage
        {
            get { return selectedFrameImage; }
        }
        public Image UnitIconImage
        {
            get { return unitIconImage; }
        }

        /// <summary>
        /// Refresh writes either the squad slot number or selection labels such as 選択中 through this
        /// property.
        /// </summary>
        public string UnitInfoText
        {
            get
            {
                return _unitInfoText.text;
            }
            set
            {
                _unitInfoText.text = value;
            }
        }

        /// <summary>
        /// Reads through Data, so it is only usable once _data holds a WrapUnitListViewData.
        /// </summary>
        [SerializeField]
        private UnitEntity Unit { get { return Data.Unit; } }

        /// <summary>
        /// GetSelectedColor multiplies these component by component: one factor for selection, one
        /// for the disabled state.
        /// </summary>
        private static Color SelectedColor = new Color(0.32F, 0.32F, 0.32F, 1);
        private static Color UnselectedColor = new Color(1F, 1F, 1F, 1);
        private static Color DisabledColor = new Color(0.5F, 0.5F, 0.5F, 1);
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WrapUnitIcon() : base()
        {
        }

        /// <summary>
        /// Both buttons share OnClick. The long-click handler is attached only if Data is already
        /// set and long-clickable when Start runs; OnLongClick checks IsLongClickable again when it
        /// fires.
        /// </summary>
        private void Start()
        {
            // 「閉じる」ボタン
            _removeButton.OnClick(OnClick);
            iconButton.OnClick(OnClick);
            if (Data != null && Data.IsLongClickable)
            {
                iconButton.OnLongClick(OnLongClick);
            }
        }

        /// <summary>
        /// Last data whose unit was pushed into the ability overlay. Comparing against it avoids
        /// redrawing the overlay when the same unit is refreshed again. It is cleared in
        /// remove-button mode, so the next icon-mode refresh always redraws the overlay.
        /// </summary>
        private WrapUnitListViewData prevData;


        /// <summary>
        /// Deferred redraw at the end of the frame; because Refresh clears _isDirty first, each
        /// raise of the flag produces one redraw.
        /// </summary>
        private void LateUpdate()
        {
            if (!_isDirty || Data == null)
            {
                return;
            }

            Refresh(Data);
        }

        /// <summary>
        /// Order matters below. The EnhanceList block rewrites data.ShowAsDisabled before SetColor
        /// reads it. The EditSelect squad block sets UnitInfoText and font size before the
        /// guide-text block may overwrite them. Guide text is cleared first, so only EnhanceList
        /// and LimitBreak can leave a message.
        /// </summary>
        public void Refresh(WrapUnitListViewData data)
        {
            _isDirty = false;

            // Reset each time so a message from an earlier refresh, such as 素材不足, does not stay on
            // a reused cell.
            _guidInfoText.text = "";

            // Must happen before any InSituation call, since that helper reads the situation from
            // _data.
            _data = data;
            // 表示状況
            if (data.UsingSituation == WrapUnitListViewData.UsingSituationEnum.RemoveButton)
            {
                // The RemoveButton situation shows only the remove button. It returns early, so none of
                // the icon state below is touched.
                _asRemoveButton.SetActive(true);
                _asUnitIcon.SetActive(false);

                // 能力表示を破棄
                if (_unitIconShowAbility != null)
                {
                    Destroy(_unitIconShowAbility.gameObject);
                    _unitIconShowAbility = null;
                }
                prevData = null;
                return;
            }
            else
            {
                _asUnitIcon.SetActive(true);
                if (_unitIconShowAbility == null)
                {
                    // Created once and kept across refreshes until the remove-button situation
                    // destroys it.
                    _unitIconShowAbility = Instantiate(unitIconShowAbilityPrefab, transform as RectTransform);
                }
                // In these situations the overlay is hidden whatever IsShowAbility says.
                if (InSituation(WrapUnitListViewData.UsingSituationEnum.Relationship,
                WrapUnitListViewData.UsingSituationEnum.SellConfirm,
                WrapUnitListViewData.UsingSituationEnum.Gallery))
                {
                    _unitIconShowAbility.gameObject.SetActive(false);
                }
                else
                {
                    _unitIconShowAbility.gameObject.SetActive(data.IsShowAbility);
                }
                // かかわり度アイコンは、IsShowAbilityが無効状態でも更新する
                if (!InSituation(WrapUnitListViewData.UsingSituationEnum.Gallery))
                {
                   // The overlay is redrawn only when the unit identity changes: by PlayerUnitId
                   // for player-owned units, otherwise by UnitId. Example: a reused cell going
                   // from player unit 12 to 15 redraws it, while refreshing unit 12 again after a
                   // selection change does not. In Gallery neither the overlay nor prevData is
                   // updated.
                   if (prevData == null || (data.Unit.IsPlayerOwnUnit ? prevData.Unit.PlayerUnitId != data.Unit.PlayerUnitId : prevData.Unit.UnitId != data.Unit.UnitId))
                   {
                       prevData = data;
                       _unitIconShowAbility.Refresh(data.Unit, UnitAbilityIconPositionType.Bottom);
                   }
                }

                _asRemoveButton.SetActive(false);
            }

            if (InSituation(WrapUnitListViewData.UsingSituationEnum.Relationship,
                WrapUnitListViewData.UsingSituationEnum.Gallery))
            {
                // The new badge appears only in Relationship and Gallery.
                newIconImage.enabled = Data.IsNew;
            }
            else
            {
                newIconImage.enabled = false;
            }

            if (InSituation(WrapUnitListViewData.UsingSituationEnum.Gallery))
            {
                // The favourite badge appears only in Gallery.
                _favouriteIcon.SetActive(Data.IsFavourite);
            }
            else
            {
                _favouriteIcon.SetActive(false);
            }

            // 編成中かどうかの表示
            if (InSituation(WrapUnitListViewData.UsingSituationEnum.PartyList,
                WrapUnitListViewData.UsingSituationEnum.EnhanceList))
            {
                // The badge shows when the unit sits in any squad, or is a support in any party.
                // The label is 編成中 in both cases.
                _squadInfo.SetActive(GetSquadNumber(this.Unit) >= 0 || IsSupportUnit(this.Unit));
                _squadNumberText.text = "編成中";
                _leaderIcon.SetActive(false);
                _supportUnitImage.SetActive(false);
            }
            else if (InSituation(WrapUnitListViewData.UsingSituationEnum.Expedition))
            {
                // The badge turns on if any of three checks holds. The label then follows the
                // first match in order: squad, support, expedition, bonus. Support units get the
                // support image and no badge. isExpeditionUnitBonus also returns true when no
                // expedition record matches the unit's UnitId, so such a unit shows ボーナス.
                _squadInfo.SetActive(GetSquadNumber(this.Unit) >= 0 || IsExpeditionUnit(this.Unit) || isExpeditionUnitBonus(this.Unit));
                _leaderIcon.SetActive(false);
                _supportUnitImage.SetActive(false);

                if (GetSquadNumber(this.Unit) >= 0)
                {
                    _squadNumberText.text = "編成中";
                }
                else if (IsSupportUnit(this.Unit))
                {
                    // A support unit keeps whatever _squadNumberText held before, since only the
                    // badge visibility changes here.
                    _squadInfo.SetActive(false);        //ｻﾎﾟｰﾄは編成欄非表示
                    _supportUnitImage.SetActive(true);
                }
                else if(IsExpeditionUnit(this.Unit))
                {
                    _squadNumberText.text = "遠征中";
                }
                else if(isExpeditionUnitBonus(this.Unit))
                {
                    _squadNumberText.text = "ボーナス";
                }
            }
            else if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.EditSelect,
                WrapUnitListViewData.UsingSituationEnum.SupportSelect))
            {
                // 遠征のバッチ表示
                _expeditionInfo.gameObject.SetActive(Unit.existExpeditionForUnit);
                // These situations use the squad number carried by the data rather than scanning
                // PartyService; 0 or more means the unit is placed in a squad.
                int squadNumber = Data.SquadNumber;
                // 編成中表示
                if (0 <= squadNumber)
                {
                    _leaderIcon.SetActive(true);
                    _squadInfo.SetActive(true);
                    // For example, squadNumber 2 gives 第2部隊.
                    _squadNumberText.text = string.Format("第{0}部隊", squadNumber);
                    {
                        if (Data.IsLeader)
                        {
                            // Leaders keep the fade switch animating. Non-leaders have it stopped,
                            // or reset, so graphic index 1 stays visible.
                            _leaderSquadInfoSwitchComponent.PlayOrCarryOn();
                        }
                        else if (_leaderSquadInfoSwitchComponent.IsRunning)
                        {
                            _leaderSquadInfoSwitchComponent.StopAtVisible(1);
                        }
                        else
                        {
                            _leaderSquadInfoSwitchComponent.ResetOneVisible(1);
                        }
                    }
                    _supportUnitImage.SetActive(false);
                    // In EditSelect and SupportSelect, the guide-text block further down sets the
                    // font to 21 and replaces this text. Only the enabled flag set here survives
                    // there.
                    _unitInfoText.enabled = Data.SquadSlotNumber >= 0;
                    _unitInfoText.fontSize = 67;
                    UnitInfoText = Data.SquadSlotNumber.ToString();
                }
                else if (IsSupportUnit(this.Unit, PartyService.Instance.ActivePartyNumber))
                {
                    _leaderIcon.SetActive(false);
                    _squadInfo.SetActive(false);
                    _supportUnitImage.SetActive(true);
                    _unitInfoText.enabled = false;
                }
                else
                {
                    _leaderIcon.SetActive(false);
                    _squadInfo.SetActive(false);
                    _supportUnitImage.SetActive(false);
                    _unitInfoText.enabled = false;
                }
            }
            else if (InSituation(WrapUnitListViewData.UsingSituationEnum.EditGuest))
            {
                // Same layout as the squad case above, but the badge reads ゲスト and the slot number
                // text is not overwritten later.
                if (0 <= Data.SquadNumber)
                {
                    _leaderIcon.SetActive(true);
                    _squadInfo.SetActive(true);
                    _squadNumberText.text = "ゲスト";
                    {
                        if (Data.IsLeader)
                        {
                            _leaderSquadInfoSwitchComponent.PlayOrCarryOn();
                        }
                        else if (_leaderSquadInfoSwitchComponent.IsRunning)
                        {
                            _leaderSquadInfoSwitchComponent.StopAtVisible(1);
                        }
                        else
                        {
                            _leaderSquadInfoSwitchComponent.ResetOneVisible(1);
                        }
                    }
                    _supportUnitImage.SetActive(false);
                    _unitInfoText.enabled = Data.SquadSlotNumber >= 0;
                    _unitInfoText.fontSize = 67;
                    UnitInfoText = Data.SquadSlotNumber.ToString();
                }
                else
                {
                    _leaderIcon.SetActive(false);
                    _squadInfo.SetActive(false);
                    _supportUnitImage.SetActive(false);
                    _unitInfoText.enabled = false;
                }
            }
            else
            {
                // Any other situation hides all three squad markers; _unitInfoText is left as it
                // was.
                _leaderIcon.SetActive(false);
                _squadInfo.SetActive(false);
                _supportUnitImage.SetActive(false);
            }

            // UncapCount selects the face art. Example: UncapCount 3 gives "00", so atlas 00 and
            // sprite "{UnitId}_00_face"; UncapCount 4 or more gives atlas 01 and
            // "{UnitId}_01_face".
            string unitImageId = Data.Unit.UncapCount < 4 ? "00" : "01";
            
            // 顔イラスト
            var atlas = unitImageId == "00" ?
                SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas00 :
                SingletonMonoBehaviour<SpriteAtlasCache>.Instance.UnitIconAtlas01;
            unitIconImage.sprite = atlas.GetSprite(string.Format("{0}_{1}_face", Data.Unit.UnitId.Value, unitImageId));

            // 背景、額縁、属性
            var iconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;
            // Background and frame sprites depend on rarity and on whether the burst level is
            // maxed; the element icon depends on the battle attribute.
            rarityBGImage.sprite = iconSet.GetBack(Unit.Rarity, Unit.IsBurstLevelMax);
            rarityFrameImage.sprite = iconSet.GetFrame(Unit.Rarity, Unit.IsBurstLevelMax);
            elementalIconImage.sprite = iconSet.GetElemental(Unit.BattleAttribute);

            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.EditTop,
                WrapUnitListViewData.UsingSituationEnum.EditSelect,
                WrapUnitListViewData.UsingSituationEnum.PartyList,
                WrapUnitListViewData.UsingSituationEnum.EnhanceList,
                WrapUnitListViewData.UsingSituationEnum.LimitBreak,
                WrapUnitListViewData.UsingSituationEnum.StatusRaising))
            {
                // The lock icon is shown only in these unit-management situations.
                protectionIcon.SetActive(Unit.IsLock);
            }
            else
            {
                protectionIcon.SetActive(false);
            }

            // Update Good Icon
            goodMedalIconImage.sprite = Unit.GoodMedalType.GetGoodMedalIcon();

            // 何番目に選択したか
            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.Sell,
                WrapUnitListViewData.UsingSituationEnum.SupportSelect,
                WrapUnitListViewData.UsingSituationEnum.Expedition))
            {
                // The order number is written every time but stays visible only while the entry is
                // selected.
                selectedNumText.text = _data.SelectedOrder.ToString();
                selectedNumText.enabled = _data.IsSelected;
            }
            else
            {
                selectedNumText.enabled = false;
            }

            // 背景選択状態
            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.PartyList,
                WrapUnitListViewData.UsingSituationEnum.EnhanceList,
                WrapUnitListViewData.UsingSituationEnum.LimitBreak,
                WrapUnitListViewData.UsingSituationEnum.StatusRaising,
                WrapUnitListViewData.UsingSituationEnum.Relationship,
                WrapUnitListViewData.UsingSituationEnum.Gallery))
            {
                // These situations mark selection with the frame image rather than darkening the
                // tint.
                selectedFrameImage.enabled = _data.IsSelected;
            }
            else
            {
                selectedFrameImage.enabled = false;
            }


            // 強化最大値表示を行っている場合にはガイドメッセージを表示
            if (InSituation(WrapUnitListViewData.UsingSituationEnum.EnhanceList))
            {
                // A max-level unit starts out disabled. It is re-enabled when its burst level is
                // not maxed, SlotCount is below 5, and the player still owns it. Example: max
                // level, burst not maxed, 3 slots, owned: it stays usable. Otherwise it stays
                // disabled, and at uncap 4 or more a red 素材不足 appears. The flag is written onto
                // the shared data object, and the tinting below reads it.
                data.ShowAsDisabled = Unit.IsMaxLevel();
                if (data.ShowAsDisabled)
                {
                    // バーストが最大レベルでなく、スロット数が上限未満の場合は使用可能とする
                    if (!Unit.IsBurstLevelMax && Unit.SlotCount < 5 && UnitService.Instance.IsHavingUnit(Unit.UnitId, Unit.PlayerUnitId))
                    {
                        data.ShowAsDisabled = false;
                    }
                    else
                    {
                        if (Unit.UncapCount >= 4)
                        {
                            _guidInfoText.text = "素材不足";
                            _guidInfoText.color = Color.red;
                        }
                        data.ShowAsDisabled = true;
                    }
                }
            }

            // Button interactivity comes straight from the data in every situation.
            iconButton.interactable = Data.ButtonIntertractable;

            // 編成ボタンから表示している場合のガイド表示，
            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.EditSelect,
                WrapUnitListViewData.UsingSituationEnum.EnhanceSelectLeft,
                WrapUnitListViewData.UsingSituationEnum.EnhanceSelectRight,
                WrapUnitListViewData.UsingSituationEnum.Sell,
                WrapUnitListViewData.UsingSituationEnum.SupportSelect,
                WrapUnitListViewData.UsingSituationEnum.Expedition))
            {
                // The label is reset, then set to ベース\r\n選択中 for a base unit, then to 選択中 if
                // selected, so selection wins when both hold. SupportSelect and Expedition keep it
                // empty.
                _unitInfoText.fontSize = 21;
                UnitInfoText = "";
                if (!InSituation(
                    WrapUnitListViewData.UsingSituationEnum.SupportSelect,
                    WrapUnitListViewData.UsingSituationEnum.Expedition))
                {
                    if (Data.IsBase)
                    {
                        UnitInfoText = "ベース\r\n選択中";
                    }
                    if (Data.IsSelected)
                    {
                        UnitInfoText = "選択中";
                    }
                }
                // In these situations a selected entry is darkened as well as marked by its label
                // or order number.
                SetColor(GetSelectedColor(Data.IsSelected, Data.ShowAsDisabled));
            }
            else
            {
                // Elsewhere selection never darkens the icon; only the disabled state does.
                SetColor(GetSelectedColor(false, Data.ShowAsDisabled));
            }

            if (InSituation(WrapUnitListViewData.UsingSituationEnum.LimitBreak))
            {
                // The checks run in priority order. Uncap 3 or more below max level shows Lv不足.
                // Otherwise missing material shows a red 素材不足. Otherwise uncap 3 or more at max
                // level shows 神化可能. Anything else hides the text. Example: uncap 3, level 50 of
                // 60, material missing gives Lv不足. Example: uncap 2 with enough material hides it.
                bool isUncap3OrMore = 3 <= Data.Unit.UncapCount;
                if (isUncap3OrMore && Data.Unit.Level < Data.Unit.MaxLevel)
                {
                    _guidInfoText.text = "Lv不足";
                    _guidInfoText.color = Color.white;
                    _guidInfoText.enabled = true;
                }
                else if (!Data.IsEnouphLimitBreakMaterial)
                {
                    _guidInfoText.text = "素材不足";
                    _guidInfoText.color = Color.red;
                    _guidInfoText.enabled = true;
                }
                else if (isUncap3OrMore && Data.Unit.MaxLevel <= Data.Unit.Level && Data.IsEnouphLimitBreakMaterial)
                {
                    _guidInfoText.text = "神化可能";
                    _guidInfoText.color = Color.white;
                    _guidInfoText.enabled = true;
                }
                else
                {
                    _guidInfoText.enabled = false;
                }
            }

            // ガイド文言 ソート情報
            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.SupportSelect,
                WrapUnitListViewData.UsingSituationEnum.SellConfirm,
                WrapUnitListViewData.UsingSituationEnum.Expedition))
            {
                // These situations always show the level, in cyan at max level, ignoring the sort
                // type.
                _sortInfoText.enabled = true;
                _sortInfoText.color = this.textColorDefault;
                _sortInfoText.text = string.Format("Lv{0}", Data.Unit.Level);
                if (Unit.IsMaxLevel())
                {
                    _sortInfoText.color = this.textColorLevelMax;
                }
            }
            else if (InSituation(WrapUnitListViewData.UsingSituationEnum.Gallery))
            {
                // Gallery and Vote show no sort text at all.
                _sortInfoText.enabled = false;
            }
            else if (InSituation(WrapUnitListViewData.UsingSituationEnum.Vote))
            {
                _sortInfoText.enabled = false;
            }
            else
            {
                _sortInfoText.enabled = true;
                _sortInfoText.color = this.textColorDefault;

                // The label follows the active sort. Level-like, rarity, date, uncap and name
                // sorts show the level. Stat sorts show that stat's value. An unlisted sort type
                // leaves the text from the previous refresh unchanged.
                switch (Data.SortType)
                {
                    case PlayerDataSortType.LevelAsc:
                    case PlayerDataSortType.LevelDesc:
                    case PlayerDataSortType.RarityAsc:
                    case PlayerDataSortType.RarityDesc:
                    case PlayerDataSortType.DateAsc:
                    case PlayerDataSortType.DateDesc:
                    case PlayerDataSortType.UncapCountAsc:
                    case PlayerDataSortType.UncapCountDesc:
                    case PlayerDataSortType.NameAsc:
                        _sortInfoText.text = string.Format("Lv{0}", Data.Unit.Level);
                        if (Unit.IsMaxLevel())
                        {
                            _sortInfoText.color = this.textColorLevelMax;
                        }
                        break;
                    case PlayerDataSortType.HpAsc:
                    case PlayerDataSortType.HpDesc:
                        _sortInfoText.text = string.Format("{0}", Data.Unit.HitPoint.Value);
                        break;
                    case PlayerDataSortType.TotalPowerAsc:
                    case PlayerDataSortType.TotalPowerDesc:
                        _sortInfoText.text = string.Format("{0}", Data.Unit.TotalPower().Value); 
                        break;
                    case PlayerDataSortType.AttackAsc:
                    case PlayerDataSortType.AttackDesc:
                        _sortInfoText.text = string.Format("{0}", Data.Unit.Attack.Value);
                        break;
                    case PlayerDataSortType.DefenceAsc:
                    case PlayerDataSortType.DefenceDesc:
                        _sortInfoText.text = string.Format("{0}", Data.Unit.Defense.Value);
                        break;
                    case PlayerDataSortType.ActivityAsc:
                    case PlayerDataSortType.ActivityDesc:
                        _sortInfoText.text = string.Format("{0}", Data.Unit.Activity.Value);
                        break;
                    default:
                        break;
                }
            }
            
            // 得意戦闘・得意探索アイコン表示
            if (InSituation(
                WrapUnitListViewData.UsingSituationEnum.PartyList,
                WrapUnitListViewData.UsingSituationEnum.EditTop,
                WrapUnitListViewData.UsingSituationEnum.EditSelect,
                WrapUnitListViewData.UsingSituationEnum.EnhanceList,
                WrapUnitListViewData.UsingSituationEnum.EnhanceSelectRight,
                WrapUnitListViewData.UsingSituationEnum.LimitBreak,
                WrapUnitListViewData.UsingSituationEnum.StatusRaising,
                WrapUnitListViewData.UsingSituationEnum.Sell,
                WrapUnitListViewData.UsingSituationEnum.EditGuest))
            {
                // At most one of the two icons is enabled, matching the unit's good activity type.
                // The blink component runs whether or not either icon is on.
                var activityType = Data.Unit.GoodActivityType;
                _goodAtBattle.enabled = activityType == GeServerAgent.Model.Entity.Define.UnitActivityType.BATTLE;
                _goodAtExploring.enabled = activityType == GeServerAgent.Model.Entity.Define.UnitActivityType.EXPLORE;
                _goodAtBlinkComponent.PlayOrCarryOn();
            }
            else
            {
                _goodAtBattle.enabled = false;
                _goodAtExploring.enabled = false;
                // The blink is stopped on its invisible state so a reused cell shows neither icon.
                if (_goodAtBlinkComponent.IsRunning)
                {
                    _goodAtBlinkComponent.StopAtInvisible(0);
                }
            }
        }

        /// <summary>
        /// 編成されているユニットかどうかをチェック
        /// 編成されていないならｰ1が返ってくる
        /// </summary>
        private int GetSquadNumber(UnitEntity unit)
        {
            // The result is -1 when no squad contains the unit's PlayerUnitId. The break leaves
            // only the inner loop, so a unit found in several squads reports the last one scanned.
            // Example: a unit in squads 1 and 3 returns 3.
            int squadNumber = -1;

            foreach (var squad in PartyService.Instance.GetAllSquads())
            {
                foreach (var u in squad.GetAllUnits())
                {
                    if (u.PlayerUnitId == unit.PlayerUnitId)
                    {
                        squadNumber = squad.SquadNumber;
                        break;
                    }
                }
            }

            return squadNumber;
        }

        /// <summary>
        /// サポートユニットかどうかをチェック
        /// 編成されていないならﾌｫﾙｽが返ってくる
        /// </summary>
        private bool IsSupportUnit(UnitEntity unit)
        {
            bool isSupportUnit = false;
            var maxPartyCount = PartyService.Instance.GetMaxPartyNumber();
            // Party numbers run from 1 to the maximum inclusive. The loop stops at the first party
            // listing the unit as support; a maximum of 0 yields false.
            for (int i = 1; i <= maxPartyCount; i++)
            {
                // サポートユニットかどうかをチェック
                isSupportUnit = IsSupportUnit(unit, i);
                if (isSupportUnit) break;
            }
            return isSupportUnit;
        }

        /// <summary>
        /// サポートユニットかどうかをチェック
        /// 編成されていないならﾌｫﾙｽが返ってくる
        /// </summary>
        private bool IsSupportUnit(UnitEntity unit, int partyNo)
        {
            bool isSupportUnit = false;

            // サポートユニットかどうかをチェック
            var supportUnits = PartyService.Instance.GetSupportUnits(partyNo);
            // Matches by PlayerUnitId, so only the same owned instance counts, not another copy of
            // the same unit.
            foreach (var u in supportUnits)
            {
                if (u.PlayerUnitId == unit.PlayerUnitId)
                {
                    isSupportUnit = true;
                    break;
                }
            }
            return isSupportUnit;
        }

        private bool IsActivePartyMember(UnitEntity unit, int partyNo)
        {
            // True when partyNo is among the party numbers the server model reports for this
            // unit's PlayerUnitId.
            return GeServerAgent.ServerProvider.Model.Unit.GetUnitBelongsPartyNumbers(unit.PlayerUnitId.Value).Contains(partyNo);
        }

        /// <summary>
        /// 状況判定
        /// </summary>
        /// <param name="situations"></param>
        /// <returns></returns>
        private bool InSituation(params WrapUnitListViewData.UsingSituationEnum[] situations)
        {
            // With no data, or no situations passed, every check succeeds. Otherwise the current
            // situation must equal one of the arguments.
            if (this._data == null || situations.Length == 0)
            {
                return true;
            }

            return situations.Any(s => this.Data.UsingSituation == s);
        }

        /// <summary>
        /// 遠征に参加中のユニットかどうか
        /// </summary>
        private bool IsExpeditionUnit(UnitEntity unit)
        {
            // Matched by PlayerUnitId. A record without a progress id counts as not on an
            // expedition.
            var expeditionResult = ExpeditionService.Instance.GetAllExpditionSquad().FirstOrDefault(u=>u.PlayerUnitId == unit.PlayerUnitId);

            if (expeditionResult == null)
            {
                return false;
            }

            // 遠征に参加していない場合
            if (expeditionResult.PlayerExpeditionProgressId == null)
            {
                return false;
            }

            return true;
        }
        
        private bool isExpeditionUnitBonus(UnitEntity unit)
        {
            // Matched by UnitId, so any owned copy of the same unit kind matches. It returns true
            // when no record exists, when ExpeditionService reports a daily bonus for the record,
            // or when the record's IsBonus is set.
            var expeditionResult = ExpeditionService.Instance.GetAllExpditionSquad().FirstOrDefault(u => u.UnitId == unit.UnitId);

            if (expeditionResult == null)
            {
                return true;
            }

            // デイリーボーナス対象ユニット
            if (ExpeditionService.Instance.IsDailyBonusUnit(expeditionResult))
            {
                return true;
            }

            return expeditionResult.IsBonus;
        }

        #region Events
        /// <summary>
        /// Shared by the icon and remove buttons; the whole data object is passed so the handler
        /// knows which entry was tapped, and a missing callback makes this a no-op.
        /// </summary>
        public void OnClick(Button btn)
        {
            if (Data.OnClick != null)
            {
                Data.OnClick(Data);
            }
        }

        protected virtual void OnLongClick(Button btn)
        {
            // キャラクタ詳細  
            if (!Data.IsLongClickable)
            {
                return;
            }

            // 編集系では編集ﾎﾞﾀﾝを表示
            var sceneModel = UnityEngine.Object.FindObjectOfType<SceneModel>();
            // Editing from the detail dialog is turned off while the Battle or BattleMap scene is
            // loaded.
            var editable = !(sceneModel.Loader.CurrentScene == SceneFlag.Battle || sceneModel.Loader.CurrentScene == SceneFlag.BattleMap);
            // The lock callback updates the protection icon at once, so the lock shows without
            // waiting for a full refresh, and then forwards the unit to the data's own handler if
            // one is set.
            sceneModel.View.ShowDialog(new DetailDialogArgs()
            {
                dataId = Data.Unit.PlayerUnitId,
                unit = Data.Unit,
                dataType = DetailDataType.PlayerUnit,
                editable = editable,
                lockClickCollback = (unit) =>
                {
                    // lock button state
                    protectionIcon.SetActive(unit.IsLock);

                    if (Data.OnChangeLockClick != null)
                    {
                        Data.OnChangeLockClick(unit);
                    }
                },
                changeSDImageClickCollback = Data.OnChangeSDDisplayClick,
                isMaxStatusCautionVisible = Data.IsMaxStatusCautionVisible
            });
        }
        #endregion // Events

        protected Color GetSelectedColor(bool selected, bool showAsDisabled)
        {
            // Unity multiplies colors per component. Example: selected and disabled gives 0.32 ×
            // 0.5 = 0.16 per RGB channel, with alpha 1. Unselected and enabled stays white.
            return (selected ? SelectedColor : UnselectedColor) * (showAsDisabled ? DisabledColor : Color.white);
        }

        private void SetColor(Color col)
        {
            // Only the listed images take the tint; other graphics on the icon keep their own
            // colors.
            iconButton.image.color = col;
            rarityBGImage.color = col;
            rarityFrameImage.color = col;
            elementalIconImage.color = col;
            goodMedalIconImage.color = col;
        }

        public ExpeditionInfo GetExpeditionInfo()
        {
            // Gives callers direct access to the expedition badge that Refresh toggles in
            // EditSelect and SupportSelect.
            return _expeditionInfo;
        }
    }
}
