/*
 * Per-row state for an accessory list. It holds the accessory, the usage situation, the selection,
 * base and disabled flags, the sort type and the click callbacks. The list calls `Refresh(rect,
 * index)` to bind this data to a recycled `WrapAccessoryIcon` and draw it at once. From then on
 * each setter that changes a value marks that icon dirty, but only while the icon still shows this
 * data. A cell reused for another row is therefore not redrawn on behalf of data it no longer
 * displays.
 */
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using System;
using UnityEngine;

namespace Gemini
{
	public class WrapAccessoryListViewData : IWrapListIconData, IIconData, IDisposable
	{
		public enum UsingSituationEnum
		{
			RemoveButton = 0,
			PartyListAccesory = 1,
			EnhanceListAccesory = 2,
			EquipSelect = 3,
			MaterialSelect = 4,
			Vote = 5
		}

		private WrapAccessoryIcon _icon;

		private bool _showAsDisable;

		public bool isExclusiveEquipment;

		public UsingSituationEnum UsingSituation { get; private set; }

		public WrapAccessoryIcon Icon
		{
			get
			{
				return _icon;
			}
		}

		public AccessoryEntity Accessory { get; private set; }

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

		private bool _isBase;

		public bool IsBase
		{
			get
			{
				return _isBase;
			}
			set
			{
				if (_isBase != value)
				{
					SetDirty();
				}
				_isBase = value;
			}
		}

		private bool _isSelected;

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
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
		/// −1 means unselected, and the setter derives `IsSelected` from it.
		/// </summary>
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
				// Order 0 or above counts as selected, e.g. 0 → true and −1 → false; this may mark
				// the icon dirty again, still costing a single redraw.
				IsSelected = 0 <= _selectedOrder;
			}
		}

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

		public Action<WrapAccessoryListViewData> OnClick { get; set; }

		public Action<WrapAccessoryListViewData> OnLongClick { get; set; }

		public bool IsLongClickable { get; set; } = true;

		public WrapAccessoryListViewData(AccessoryEntity accessory, UsingSituationEnum usingSituation)
		{
			UsingSituation = usingSituation;
			UpdateUnitInfo(accessory);
		}

		public void UpdateUnitInfo(AccessoryEntity accessory)
		{
			// A remove-button row keeps no accessory and redraws at once instead of waiting for
			// the dirty flag.
			if (UsingSituation == UsingSituationEnum.RemoveButton)
			{
				if (_icon != null)
				{
					_icon.Refresh(this);
				}
			}
			else
			{
				Accessory = accessory;
				SetDirty();
			}
		}

		public virtual void Refresh(RectTransform rect, int index)
		{
			// Takes the cell's icon component and redraws immediately, so a reused cell switches
			// to this data in the same call.
			_icon = rect?.GetComponent<WrapAccessoryIcon>();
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
			// Checking `Data == this` keeps stale rows from dirtying a cell that now belongs to
			// another row.
			if (_icon != null && _icon.Data == this)
			{
				_icon.SetDirty();
			}
		}

		public void Dispose()
		{
		}
	}
}
