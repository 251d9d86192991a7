/*
 * Shows one party-formation slot: a frame in one of three modes (off, on, selected), a slot
 * number, and a unit icon created inside unitIconArea. Initialize must run first to store the icon
 * index and hook the frame button; Refresh then sets slot number, mode and unit, replacing any
 * unit icon it made before. Clicks on the frame button and on the unit icon both go through
 * _OnClick, which toggles between on and selected and then reports index, slot, unit and the new
 * selected state to OnClick. A slot in off mode ignores clicks.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using GeServerAgent.Model.Entity.ViewModel.Unit;

using Gemini.Party;

using UniRx;
using UniRx.Triggers;


namespace Gemini
{
    /// <summary>
    /// 編成パーティメンバーアイコンクラス
    /// </summary>
    public class SquadMemberIcon : IconBase
    {
        /// <summary>
        /// Frame state; Off means no slot number is assigned, and both IsSlotActive and _OnClick
        /// treat it as inactive.
        /// </summary>
        private enum Mode
        {
            Off,
            On,
            Select
        }

        [SerializeField] private GameObject formationOn;
        [SerializeField] private GameObject formationOff;
        [SerializeField] private GameObject formationSelect;
        [SerializeField] private Text numberText;
        [SerializeField] private RectTransform unitIconArea;
        [SerializeField] private DraggableBasic _dragComponent;
        [SerializeField] private DropTo _dropToComponent;
        private float _unitIconScale = 0.4385f;

        /// <summary>
        /// Arguments are the icon index, the slot number (null when the slot is off), the unit (may
        /// be null), and whether the icon is selected after the click.
        /// </summary>
        public Action<int, int?, UnitEntity, bool> OnClick;

        private int _iconIndex;
        private int? _slotNumber;
        private UnitEntity _unitEntity;
        private UnitIcon _unitIcon;
        private Mode _mode;
        private bool _clickable;
        /// <summary>
        /// Per-frame subscription that waits for this RectTransform to get a width before sizing
        /// the unit icon; null when no wait is pending.
        /// </summary>
        private IDisposable _checkStream;

        public DraggableBasic DragComponent
        {
            get { return _dragComponent; }
        }

        public DropTo DropToComponent
        {
            get { return _dropToComponent; }
        }

        public int? SlotNumber
        {
            get { return _slotNumber; }
        }
        public UnitEntity UnitEntity
        {
            get { return _unitEntity; }
        }

        public UnitIcon UnitIcon
        {
            get { return _unitIcon; }
        }
        public bool IsSlotActive
        {
            get { return _mode != Mode.Off; }
        }

        /// <summary>
        /// The number text stays hidden and the frame off until Refresh gives a positive slot
        /// number; with clickable false every click is ignored.
        /// </summary>
        public void Initialize(int iconIndex, bool clickable = true)
        {
            _iconIndex = iconIndex;
            _clickable = clickable;

            numberText.gameObject.SetActive(false);
            SetMode(Mode.Off);

            iconButton.OnClick(_ =>
            {
                _OnClick();
            });
        }

        public void Refresh(int slotNumber, UnitEntity unit, bool isSelected = false, bool isLeader = false)
        {
            // A slot number of zero or below means unassigned: Refresh(3, unit) shows "3" in On
            // mode, while Refresh(0, unit) clears the number text and turns the frame off but
            // still shows the unit.
            if (0 < slotNumber)
            {
                _slotNumber = slotNumber;
                if (isSelected)
                {
                    SetMode(Mode.Select);
                }
                else
                {
                    SetMode(Mode.On);
                }
                numberText.text = slotNumber.ToString();
                numberText.gameObject.SetActive(true);
            }
            else
            {
                _slotNumber = null;
                numberText.text = string.Empty;
                SetMode(Mode.Off);
            }

            _unitEntity = unit;

            // The previous unit icon and any pending width wait are disposed before the new unit
            // is shown, so the slot holds at most one icon.
            if (null != _unitIcon)
            {
                _unitIcon.Dispose();
                _unitIcon = null;

                _checkStream?.Dispose();
                _checkStream = null;
            }

            // With no unit the area is hidden and the method returns before the leader crown and
            // the icon click handler are set.
            if (null == unit)
            {
                unitIconArea.gameObject.SetActive(false);
                return;
            }
            else
            {
                unitIconArea.gameObject.SetActive(true);
                _unitIcon = UnitIcon.GetInstance(unit, unitIconArea, true, true);
                _unitIcon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);

                // Layout may not have sized this RectTransform yet, so its width is polled each
                // frame; the first width of at least 1 is copied to the unit icon and the
                // subscription then disposes itself.
                if (null == _checkStream)
                {
                    var rect = transform as RectTransform;
                    // Tying the subscription to both this component and the icon's GameObject ends
                    // the polling when either one is destroyed first.
                    _checkStream = this.UpdateAsObservable().Subscribe(_ =>
                    {
                        var width = rect.sizeDelta.x;
                        if (1.0f <= width)
                        {
                            _unitIcon.UnitIconWidth = width;
                            _checkStream.Dispose();
                            _checkStream = null;
                        }
                    }).AddTo(this).AddTo(_unitIcon.gameObject);
                }
            }

            // リーダーアイコンの表示切り替え
            _unitIcon.CrownIcon.SetActive(isLeader);

            // Clicks on the unit icon itself are routed to the same handler as the frame button.
            _unitIcon.OnClick = (_unit, _icon) =>
            {
                _OnClick();
            };
        }

        public void OnChangeUnitParameter(PartyPageModel model)
        {
            if (_unitIcon != null)
            {
                _unitIcon.OnChangeUnitParameter(model);
            }
        }

        /// <summary>
        /// Same as Refresh with slot 0 and no unit: frame off, number cleared, unit icon disposed
        /// and area hidden.
        /// </summary>
        public void Clear()
        {
            Refresh(0, null, false, false);
        }

        protected override void OnSelect()
        {
            SetMode(Mode.Select);
        }

        protected override void OnUnselect()
        {
            SetMode(Mode.On);
        }

        /// <summary>
        /// After each call exactly one of the three frame objects is active.
        /// </summary>
        private void SetMode(Mode mode)
        {
            _mode = mode;
            formationOff.gameObject.SetActive(mode == Mode.Off);
            formationOn.gameObject.SetActive(Mode.On == mode);
            formationSelect.gameObject.SetActive(Mode.Select == mode);
        }

        private void _OnClick()
        {
            if (!_clickable)
            {
                return;
            }

            // Off slots return without raising OnClick; On becomes selected and Select becomes on
            // before the event fires, so the last argument reports the state after the click.
            switch (_mode)
            {
                case Mode.Off:
                    return;

                case Mode.On:
                    Select();
                    break;

                case Mode.Select:
                    Unselect();
                    break;
            }

            OnClick?.Invoke(_iconIndex, _slotNumber, _unitEntity, _mode == Mode.Select);
        }

        /// <summary>
        /// Only replaces the stored entity; the displayed unit icon is not rebuilt.
        /// </summary>
        public void SetUnitEntity(UnitEntity unit)
        {
            _unitEntity = unit;
        }

    }
}
