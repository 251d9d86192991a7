/*
 * Builds a grid of lineup icons under this panel. LoadUnitImage and LoadItemImage each create one
 * icon parented to this object, record it and return it to the caller for further setup. Dispose
 * disposes every recorded unit and item icon, empties both lists and then runs the base disposal,
 * so icons made here need no separate cleanup.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaLineupImageGridLayoutPanel : IconBase
    {
		private List<UnitIcon> _unitIcons = new List<UnitIcon>();
		private List<ItemIcon> _itemIcons = new List<ItemIcon>();
	    private RectTransform _rectTransform;

	    /// <summary>
	    /// Caches the cast transform on first read. The as-cast yields null when the transform
	    /// isn't a RectTransform, and a null result is tried again on the next read.
	    /// </summary>
	    private RectTransform RectTransform
	    {
		    get
		    {
			    if (this._rectTransform == null)
			    {
				    this._rectTransform = this.transform as RectTransform;
			    }

			    return this._rectTransform;
		    }
	    }
	    

	    public UnitIcon LoadUnitImage(long unitId)
	    {
		    UnitIcon icon = UnitIcon.GetInstance(UnitService.Instance.CreateEmptyUnitEntity(unitId, 1, 1), this.RectTransform, true, true);
		    icon.IsMaxStatusCautionVisible = true;
			this._unitIcons.Add(icon);
		    return icon;
		}

	    public ItemIcon LoadItemImage(BaseItemEntity item)
	    {
			ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(this.transform, item);
		    itemIcon.ShowItemQuantity(true);
			this._itemIcons.Add(itemIcon);
		    return itemIcon;
	    }

	    protected override void OnSelect()
	    {
	    }
	    protected override void OnUnselect()
	    {
	    }
	    public override void Dispose()
	    {
		    foreach (var unitIcon in this._unitIcons)
		    {
			    unitIcon.Dispose();
		    }

		    foreach (var itemIcon in this._itemIcons)
		    {
			    itemIcon.Dispose();
		    }

		    this._unitIcons.Clear();
		    this._itemIcons.Clear();

		    base.Dispose();
	    }
    }
}
