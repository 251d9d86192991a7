/*
 * Holds one guardian entry's display state for a wrapping icon list and pushes changes to the
 * bound WrapGuardianIcon. Each state setter marks the icon dirty only when the value actually
 * changes, and only if the icon's Data is still this object. Refresh(RectTransform...) takes the
 * icon from the rect's components and asks it to redraw from this object.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using UnityEngine;

namespace Gemini
{
    public class WrapGuardianListViewData : IWrapListIconData, IIconData, IDisposable
    {
        /// <summary>
        /// This is fixed at construction and decides how UpdateGuardianInfo behaves.
        /// </summary>
        public enum UsingSituationEnum
        {
            RemoveButton,
            EnhanceGuardian,
            Vote,
        }

        private bool _buttonIntertractable = true;
        /// <summary>
        /// This stays null until Refresh binds a rect, and while it is null SetDirty does nothing.
        /// </summary>
        private WrapGuardianIcon _icon;
        private bool _showAsDisable;
        private bool _isBase = false;
        public UsingSituationEnum UsingSituation { get; private set; }

        public WrapGuardianIcon Icon => _icon;
        public bool IsLongClickable { get; set; } = true;
        public GuardianEntity Guardian { get; private set; }

        public bool ShowAsDisabled
        {
            get => _showAsDisable;
            set
            {
                if (_showAsDisable != value)
                {
                    SetDirty();
                }

                _showAsDisable = value;
            }
        }

        public bool ButtonIntertractable
        {
            get => _buttonIntertractable;
            set
            {
                if (_buttonIntertractable != value)
                {
                    SetDirty();
                }

                _buttonIntertractable = value;
                // This ties the disabled look to interactivity: setting false makes ShowAsDisabled
                // true, which may mark the icon dirty a second time.
                ShowAsDisabled = !_buttonIntertractable;
            }
        }

        public bool IsBase
        {
            get => _isBase;
            set
            {
                if (_isBase != value)
                {
                    SetDirty();
                }

                _isBase = value;
            }
        }
        private bool _isSelected = false;

        public bool IsSelected
        {
            get => _isSelected;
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
        /// A value of -1 means unselected, and any order of 0 or more counts as selected. For
        /// example, 2 gives IsSelected true and -1 gives false.
        /// </summary>
        private int _selectedOrder = -1;

        public virtual int SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                if (_selectedOrder != value)
                {
                    SetDirty();
                }

                _selectedOrder = value;
                IsSelected = _selectedOrder >= 0;
            }
        }
        private PlayerDataSortType _sortType;

        public PlayerDataSortType SortType
        {
            get => _sortType;
            set
            {
                if (_sortType != value)
                {
                    SetDirty();
                }

                _sortType = value;
            }
        }


        public Action<WrapGuardianListViewData> OnClick { get; set; }

        public WrapGuardianListViewData(GuardianEntity guardian, UsingSituationEnum usingSituation)
        {
            UsingSituation = usingSituation;
            UpdateGuardianInfo(guardian);
        }

        public void UpdateGuardianInfo(GuardianEntity guardian)
        {
            // In RemoveButton mode the guardian argument is not stored. If an icon is bound it is
            // redrawn at once; otherwise the call does nothing.
            if (UsingSituation == UsingSituationEnum.RemoveButton)
            {
                if (_icon != null)
                {
                    _icon.Refresh(this);
                    return;
                }
            }
            else
            {
                Guardian = guardian;

                SetDirty();
            }
        }

        public virtual void Refresh(WrapGuardianListViewData data)
        {
        }

        public virtual void Refresh(RectTransform rect)
        {
            // The icon is looked up on every call, so the entry follows whichever rect it was
            // given last.
            _icon = rect?.GetComponent<WrapGuardianIcon>();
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

        private void SetDirty()
        {
            // Skipping when the icon's Data is another object means changes to this entry never
            // dirty an icon showing a different entry.
            if (_icon != null && _icon.Data == this)
            {
                _icon.SetDirty();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// This does the same binding as Refresh(RectTransform), and index is not used.
        /// </summary>
        public void Refresh(RectTransform rect, int index)
        {
            _icon = rect?.GetComponent<WrapGuardianIcon>();
            _icon.Refresh(this);
        }
    }
}
