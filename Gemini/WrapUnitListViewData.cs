/*
 * Data object behind each unit icon in a recycled list. It holds display flags, squad placement
 * and callbacks for a unit. Each flag setter calls SetDirty only when the value actually changes.
 * SetDirty forwards to the bound WrapUnitIcon only while that icon's Data is still this object.
 * The binding is made in Refresh(RectTransform, int), so changes made before that call reach no
 * icon. Refresh(UnitEntity) swaps player-owned units for the UnitService copy, and SetSquadInfo
 * finds the unit's squad and slot by scanning every squad.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// UnitListに渡すデータ情報
    /// </summary>
    public class WrapUnitListViewData : IWrapListIconData
    {
        /// <summary>
        /// 各シーンごとに使う画面の種類
        /// </summary>
        public enum UsingSituationEnum
        {
            /// <summary>
            /// In this situation Refresh discards the incoming unit, so Unit stays null after
            /// construction.
            /// </summary>
            RemoveButton,       // 削除ボタン表示。１行の場合
            EditTop,            // 編成画面。１行の場合
            EditSelect,         // 編成変更画面
            PartyList,          // 編成一覧
            EnhanceList,        // 強化一覧
            LimitBreak,         // 限界突破素材選択
            StatusRaising,      // ステータス上昇選択
            EnhanceSelectLeft,  // 強化画面素材選択
            EnhanceSelectRight,   // 強化画面
            Sell,               // 売却
            SellConfirm,        // 売却確認
            Relationship,       // 絆
            Gallery,            // ギャラリー
            SupportSelect,      // ギルド支援選択
            Vote,               // キャスト総選挙
            ChoosePickup,       // ピックアップガチャキャラ選択
            Expedition,         //遠征
            EditGuest
        }

        /// <summary>
        /// 使用箇所
        /// </summary>
        /// <value>The using situation.</value>
        public UsingSituationEnum UsingSituation { get; private set; }

        ///
        /// Icon用のデータ
        ///

        private WrapUnitIcon _icon;
        /// <summary>
        /// アイコンの取得
        /// </summary>
        public WrapUnitIcon Icon
        {
            // Null until Refresh(RectTransform, int) binds an icon.
            get { return _icon; }
        }

        /// <summary>
        /// ＮＥＷマークの表示
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        private bool _isNew;
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                // Assigning the same value does not mark the icon dirty.
                if (_isNew != value)
                {
                    SetDirty();
                }
                _isNew = value;
            }
        }

        /// <summary>
        /// 編成クラス番号
        /// ０以上は編成番号
        /// -１は未編成
        /// </summary>
        /// <value>The squad number.</value>
        public int SquadNumber { get; protected set; }

        /// <summary>
        /// 編成スロット位置
        /// 0-4	ﾊﾟｰﾃｨ１	先頭から順に	1_1、1_2、1_3、1_4、1_5
        /// 5-9	ﾊﾟｰﾃｨ２	先頭から順に	2_1、2_2、2_3、2_4、2_5
        /// 10-14	ﾊﾟｰﾃｨ３	先頭から順に	3_1、3_2、3_3、3_4、3_5
        /// 15-19	ﾊﾟｰﾃｨ４	先頭から順に	4_1、4_2、4_3、4_4、4_5
        /// 20-24	ﾊﾟｰﾃｨ５	先頭から順に	5_1、5_2、5_3、5_4、5_5
        /// 25-29	ﾊﾟｰﾃｨ６	先頭から順に	6_1、6_2、6_3、6_4、6_5
        /// 30-34	ﾊﾟｰﾃｨ７	先頭から順に	7_1、7_2、7_3、7_4、7_5
        /// 35-39	ﾊﾟｰﾃｨ８	先頭から順に	8_1、8_2、8_3、8_4、8_5
        /// 40-44	ﾊﾟｰﾃｨ９	先頭から順に	9_1、9_2、9_3、9_4、9_5
        /// 45-49	ﾊﾟｰﾃｨ10	先頭から順に	10_1、10_2、10_3、10_4、10_5
        /// </summary>
        public int SquadSlotNumber { get; protected set; }

        /// <summary>
        /// リーダーの装着判定
        /// </summary>
        /// <value><c>true</c> if is leader; otherwise, <c>false</c>.</value>
        private bool _isLeader;
        public bool IsLeader
        {
            get
            {
                return _isLeader;
            }
            set
            {
                if (_isLeader != value)
                {
                    SetDirty();
                }
                _isLeader = value;
            }
        }

        /// <summary>
        /// ユニット詳細
        /// </summary>
        /// <value>The unit.</value>
        public UnitEntity Unit { get; set; } = null;

        /// <summary>
        /// ユニット表示無効（アイコンとして使用した場合に「？？？」を表示するが、ボタンから見た目も変更したいので）
        /// </summary>
        /// <value><c>true</c> if show as disable; otherwise, <c>false</c>.</value>
        private bool _showAsDisable = false;
        public bool ShowAsDisabled
        {
            get
            {
                return _showAsDisable;
            }
            set
            {
                if (_showAsDisable != value)
                {
                    SetDirty();
                }
                _showAsDisable = value;
            }
        }

        /// <summary>
        /// ボタン操作可能・不可能
        /// </summary>
        private bool _buttonIntertractable = true;
        public bool ButtonIntertractable
        {
            get
            {
                return _buttonIntertractable;
            }
            set
            {
                if (_buttonIntertractable != value)
                {
                    SetDirty();
                }
                _buttonIntertractable = value;
                // Also drives ShowAsDisabled to the inverse, so setting false makes the icon show
                // as disabled and can mark it dirty a second time.
                ShowAsDisabled = !_buttonIntertractable;
            }
        }


        ///
        /// IWrapListIcon用のデータ
        /// 

        /// <summary>
        /// お気に入りかどうか
        /// </summary>
        /// <value><c>true</c> if this instance is favourite; otherwise, <c>false</c>.</value>
        public bool IsFavourite { get; set; } = false;

        /// <summary>
        /// 上昇MAX、SS解放MAXアイコン
        /// </summary>
        /// <value><c>true</c> if this instance is maximum status caution visible; otherwise, <c>false</c>.</value>
        public bool IsMaxStatusCautionVisible { get; set; }
        /// <summary>
        /// 選択状態かどうか
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    SetDirty();
                }
                _isSelected = value;
            }
        }

        /// <summary>
        /// アニドラのシルエットで選択されているユニットを見せるため、Icon.IsSelectedの付け替えを防止する
        /// </summary>
        private bool _isBase;
        public bool IsBase {
            get { return _isBase; }
            set {
                if (_isBase != value) {
                    SetDirty();
                }
                _isBase = value;
            }
        }

        /// <summary>
        /// 限界突破素材を満たしているかどうか
        /// </summary>
        private bool _isEnouphLimitBreakMaterial;
        public bool IsEnouphLimitBreakMaterial
        {
            get { return _isEnouphLimitBreakMaterial; }
            set
            {
                if ( _isEnouphLimitBreakMaterial != value)
                {
                    SetDirty();
                }
                _isEnouphLimitBreakMaterial = value;
            }
        }

        /// <summary>
        /// 選択されている順番情報
        /// </summary>
        /// <value>The selected number.</value>
        private int _selectedOrder = -1;
        public virtual int SelectedOrder
        {
            get
            {
                return _selectedOrder;
            }
            set
            {
                if (_selectedOrder != value)
                {
                    SetDirty();
                }
                _selectedOrder = value;
                // Only orders above 0 count as selected, so the default -1 and 0 both leave
                // IsSelected false, while 1 sets it true.
                IsSelected = (_selectedOrder > 0);
            }
        }

        /// <summary>
        /// ソートタイプ
        /// </summary>
        /// <value>The type of the sort.</value>
        private PlayerDataSortType _sortType;
        public PlayerDataSortType SortType
        {
            get
            {
                return _sortType;
            }
            set
            {
                if (_sortType != value)
                {
                    SetDirty();
                }
                _sortType = value;
            }
        }

        /// <summary>
        /// ロングタップ可能か
        /// </summary>
        public bool IsLongClickable { get; set; } = true;

        /// <summary>
        /// いろんな固有のパラメーターを表示する
        /// 遠征編成で必要になった
        /// </summary>
        private bool _isShowAblity = true;
        public bool IsShowAbility
        {
            get
            {
                return _isShowAblity;
            }
            set
            {
                if (_isShowAblity != value)
                {
                    SetDirty();
                }
                _isShowAblity = value;
            }
        }

        public Action<WrapUnitListViewData> OnClick { get; set; } = null;
        public Action<UnitEntity> OnChangeSDDisplayClick { get; set; } = null;
        public Action<UnitEntity> OnChangeLockClick { get; set; } = null;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="unit">Unit.</param>
        public WrapUnitListViewData(UnitEntity unit , UsingSituationEnum usingSituation)
        {
            // Set before Refresh because Refresh branches on the situation.
            UsingSituation = usingSituation;

            Refresh(unit);
        }

        public void Refresh(UnitEntity unit)
        {
            // In every other situation, unit is dereferenced, so it must not be null there.
            if (UsingSituation == UsingSituationEnum.RemoveButton)
            {
                // 削除ボタンならunit側は何もしない
                unit = null;
            }
            else
            {
                // プレイヤーが所持している場合(解放されている)はPlayerUnitのデータを所持する
                Unit = (unit.IsPlayerOwnUnit ? UnitService.Instance.GetUnit((long)unit.PlayerUnitId) : unit);
            }

            // Has no visible effect during construction because no icon is bound yet.
            SetDirty();
        }

        public virtual void Refresh(RectTransform rect, int index)
        {
            // Binds the WrapUnitIcon on the given rect and has it redraw from this data; from now
            // on SetDirty reaches that icon.
            _icon = rect?.GetComponent<WrapUnitIcon>();
            _icon.Refresh(this);
        }

        public void Select()
        {
            IsSelected = true;
        }

        public void Unselect()
        {
            IsSelected = false;
        }

        /// <summary>
        /// PartyListに入った際に編成を全件調査して、キャラが装着中かどうか確認
        /// </summary>
        /// <param name="squads">Squads.</param>
        public void SetSquadInfo(List<SquadEntity> squads)
        {
            var isFind = false;
            // Every squad's slot map is searched for this unit's player id; the key is the slot
            // number, and empty slots are skipped. The break exits only the inner loop, so if the
            // unit appears in several squads, the last match decides the result.
            foreach (var squad in squads)
            {
                foreach (var kv in squad.SquadPlayerUnitIds)
                {
                    if (kv.Value.HasValue)
                    {
                        var pUnitId = kv.Value.Value;
                        if (pUnitId == (long)Unit.PlayerUnitId)
                        {
                            //値を見つけた
                            this.SetSquadInfo(((ISquadEntity)squad).SquadNumber, kv.Key);
                            // Leader only when the squad's leader id is present and equals this
                            // unit's player id.
                            IsLeader = (squad.LeaderPlayerUnitId.HasValue && squad.LeaderPlayerUnitId.Value == (long)Unit.PlayerUnitId);
                            isFind = true;
                            break;
                        }
                    }
                }
            }

            // 何も見つからないならそのままにしておく
            if( !isFind )
            {
                // No match stores -1 for both values, the unassigned marker; IsLeader is left
                // unchanged in this case.
                this.SetSquadInfo(-1, -1);
            }
        }

        /// <summary>
        /// Unlike the property setters, this marks dirty unconditionally.
        /// </summary>
        public void SetSquadInfo(int squadNumber, int slotNumber)
        {
            SquadNumber = squadNumber;
            SquadSlotNumber = slotNumber;
            SetDirty();
        }

        public void RemoveSqaudInfo()
        {
            // Same effect as SetSquadInfo(-1, -1).
            SquadNumber = -1;
            SquadSlotNumber = -1;
            SetDirty();
        }

        public void SetDirty()
        {
            // A recycled icon now showing another item has a different Data, so only the icon
            // currently showing this item is redrawn.
            if ((_icon != null) && (_icon.Data == this))
            {
                _icon.SetDirty();
            }
        }

        public void Dispose()
        {
        }

        public void setLongClick()
        {
            if (Icon != null)
            {
                // Changing IsLongClickable alone does not update the icon; this call applies it,
                // and it does nothing before an icon is bound.
                Icon.gameObject.SetLongPointerEnable( IsLongClickable );
            }
        }

        public bool IsCurrenSituationEnum(UsingSituationEnum usingSituation)
        {
            return UsingSituation == usingSituation;
        }
    }
}
