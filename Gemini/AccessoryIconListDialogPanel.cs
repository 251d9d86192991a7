/*
 * Lets the player pick a weapon or an ornament for a unit, or pick material for enhancing an
 * accessory, from a scrolling icon list. OnPanelDeploy builds the list, a detail panel and a
 * filter component once, and wires the OK and cancel buttons. CreateListIcons or
 * CreateEnhanceIcons must run after that, since they fill the list it created. Choices flow back
 * through OnRefresh: tapping an enabled row shows its details and stores it as the pending pick,
 * and OK passes that pick on unless a unit involved is on an expedition. _impossibleAccessoryTypes
 * is set while icons are built and drives both greying-out and the sort order.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using ServerProvider = GeServerAgent.ServerProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Gemini
{
  public class AccessoryIconListDialogPanel : SelectedIconListDialogPanel<AccessoryIconListDialog, AccessoryIconListDialog.ShowParameterType, AccessoryList, AccessoryEntity>
  {
    [SerializeField] AccessoryDetailPanel _accessoryDetailPrefab = null;
    AccessoryDetailPanel _accessoryDetail = null;

    [SerializeField] Sprite  _detailFrame = null;

    [SerializeField] Button _cancelButton = null;
    [SerializeField] Button _okButton = null;
    
    ListFilterComponent _listFilter = null;
    WrapAccessoryList   _accessoryList = null;

    AccessoryEntity _selectedAccessory;

    protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
      // On screens wider than the default aspect the whole panel is scaled by a shared factor;
      // this runs on every deploy, before the early return below.
      if (ScreenUtil.ScreenIsWiderAspectThanDefault())
      {
        this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
      }

      // The list field doubles as the built-once marker: OnPanelUndeploy nulls it, so the next
      // deploy builds the list, detail panel and filter again.
      if (_accessoryList != null)
        return;

      // The list takes this panel's current width so its rows fit inside it.
      _accessoryList = await ListPrefabCache.Instance.DeployWrapAccessoryList(this, new ListLayoutOption() { Width = (int)base.rectTransform.rect.width }, base.rectTransform);

      _accessoryDetail = await _accessoryDetailPrefab.Deploy<AccessoryDetailPanel>(_accessoryDetailPrefab, this , new LayoutOption() { UseRightAnchor = true, MarginRight = 40, MarginTop = 50});
      // The detail panel starts hidden and appears only when an enabled row is tapped.
      _accessoryDetail.Hide();

      // Swaps the detail window's frame sprite; Find walks the child path of the deployed prefab,
      // so renaming those children breaks this line.
      _accessoryDetail.transform.Find("FrameWindow(Clone)/Frame").GetComponent<Image>().sprite = _detailFrame;

      _listFilter = await ListPrefabCache.Instance.DeployListFilter(this, new LayoutOption() { MarginLeft = 50, MarginTop = 60 });

      // Sort and filter changes from the filter component go to this panel's own handlers, which
      // add the equip-specific ordering.
      _listFilter.OnApplySort = ApplySort;
      _listFilter.OnApplyFilters = ApplyFilters; 

      _cancelButton.OnCancel(_ => _parentDialog.Hide());
      // OK does nothing until a row was picked and a target unit was set. It is refused when
      // either the target unit or the unit now wearing the picked item is on an expedition; only
      // otherwise is the pick reported through OnRefresh.
      _okButton.OnClick(_ =>
      {
        if (null == _selectedAccessory)
        {
          return;
        }

        if (selectedUnit == null)
        {
          return;
        }

        if (selectedUnit.isExpeditionForPlayerUnit)
        {
          RestrictOperationExpedition();
        }
        else
        {
          var equipmentPlayerUnitId = _selectedAccessory.PlayerUnitId;
          if (equipmentPlayerUnitId.HasValue)
          {
            var equipmentUnit = GeServerAgent.ServerProvider.Model.Unit.GetUnit(equipmentPlayerUnitId.Value);
            if (equipmentUnit.isExpeditionForPlayerUnit)
            {
              RestrictOperationExpedition();
              return;
            }
          }

          OnRefresh?.Invoke(_selectedAccessory);
        }
      }, 0.5f);

      // Starts with no pending pick, so OK stays inert until a row is tapped.
      _selectedAccessory = null;
    }

    void ApplySort(PlayerDataSortType sortType)
    {
      // Adds a key on top of the chosen sort type: the remove row gets -1 and comes first, rows
      // the unit can't take add 10, and equipped rows add 1. Example: a usable unworn item scores
      // 0, a usable item worn elsewhere scores 1, and a blocked, equipped one scores 11, so usable
      // unworn items lead.
      _accessoryList.ApplySort(
        sortType,
        list => list.OrderBy(x => {
          var viewData = (WrapAccessoryListViewData)x;
          if (viewData.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.RemoveButton)
          {
            return -1;
          }

          bool canEquipBase = true;
          // Without a base unit every item counts as equippable for sorting.
          if (_baseUnit != null)
          {
            canEquipBase = viewData.Accessory.canEquip(_baseUnit.UnitId);
          }

          return (
            (_impossibleAccessoryTypes.Contains(viewData.Accessory.AccessoryType) || !canEquipBase) 
            ? 10 : 0
          ) + (
            viewData.Accessory.IsEquipped() ?
            1 : 0
          );
        })
      );
    }

    void ApplyFilters(IEnumerable<PlayerDataFilterType> filters)
    {
      _accessoryList.GetFilterCallbackByFilterTypes(filters);
      _accessoryList.ApplyFilters(filters);
    }

    UnitEntity _baseUnit = null;
    public UnitEntity selectedUnit = null;
    public AccessoryIconListDialog.ShowParameterType parameter;

    AccessoryEntity _baseAccessory;
    List<AccessoryType> _impossibleAccessoryTypes;
    /// <summary>
    /// Resets the list for equip selection and records the unit and the current item, which the
    /// sort key and click handlers read later. Weapons and ornaments use separate type sets, and
    /// only the weapon list sets an empty-list text.
    /// </summary>
    public async Task CreateListIcons(AccessoryEntity baseAccessory, UnitEntity unit)
    {
      Title = parameter.Title;
      _accessoryList.Clear();
      _accessoryList.IsMultiSelectable = false;
      _accessoryList.ScrollToTop();

      _baseUnit = unit;
      _baseAccessory = baseAccessory;

      if (parameter.isWeapon)
      {
        await CreateWeaponIcons(baseAccessory, unit);
        _accessoryList.SetDefaultEmptyText("表示可能な武器がありません");
      }
      else
      {
        await CreateOrnamentIcons(baseAccessory, unit);
      }
    }

    /// <summary>
    /// Wraps the entities into rows and wires their taps. The remove row reports null through
    /// OnRefresh, meaning take the item off, unless the target unit is on an expedition.
    /// </summary>
    async Task CreateEquipmentIcons(AccessoryEntity baseEquipment, IEnumerable<AccessoryEntity> equipmentEntities, UnitEntity unit, PlayerDataSortType sortType) 
    {
      // The last argument is true when a base item exists, so the list can add the "remove" icon
      // that shows up as RemoveButton.
      foreach (var data in _accessoryList.InitializeAccessories(equipmentEntities, WrapAccessoryListViewData.UsingSituationEnum.EquipSelect, baseEquipment != null))
      {
        if (data.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.RemoveButton)
        {
          data.OnClick = (_) => {
            if (selectedUnit == null)
            {
              return;
            }

            if (selectedUnit.isExpeditionForPlayerUnit)
            {
              RestrictOperationExpedition();
            }
            else
            {
              OnRefresh?.Invoke(null);
            }
          };
          continue;
        }

        data.SortType = sortType;
        // A row is greyed out when the unit already wears that type or cannot equip the item at
        // all; a greyed row still reacts to taps, but only with an explanation.
        data.ShowAsDisabled = _impossibleAccessoryTypes.Contains(data.Accessory.AccessoryType) || !data.Accessory.canEquip(unit.UnitId);
        data.isExclusiveEquipment = data.Accessory.hasDesignationUnitId();
        
        data.OnClick = (d) => {
          if (!data.ShowAsDisabled)
          {
            _accessoryDetail.Show(d.Accessory);
            // The row is highlighted by primary key, and the item is kept for the OK button.
            _accessoryList.Select(data.Accessory.GetPrimaryKey());
            _selectedAccessory = data.Accessory;
          }
          else
          {
            string typeName = "装飾品";
            if (parameter.isWeapon)
            {
              typeName = "武器";
            }
            // The message tells the two causes apart: if the unit could equip the item, the block
            // must come from a same-type item it already wears.
            string messsage = data.Accessory.canEquip(unit.UnitId) 
              ? $"同種類の{typeName}を装備しています。"
              : "このユニットには装備させることができません。";
            SceneModel.View.ShowMessageDialog("確認", messsage, () => { });
          }
        };
        // A long press opens the item's editable detail dialog whether or not the row is greyed.
        data.OnLongClick = (d) => {
          SceneModel.View.ShowDialog(new DetailDialogArgs() { dataId = d.Accessory.PlayerAccessoryId, playerUnitIdForAccessory = d.Accessory.PlayerUnitId, dataType = DetailDataType.PlayerAccessory, editable = true });
        };
      }
    }

    async Task CreateWeaponIcons(AccessoryEntity baseWeapon, UnitEntity unit)
    {
      _listFilter.Reset(PlayerDataType.Weapon);
      // For weapons the list holds Weapon once per weapon the unit wears; removing the replaced
      // weapon's entry leaves Weapon blocked only if the unit wears another weapon.
      _impossibleAccessoryTypes = unit.Accessories.Where(x => x.AccessoryType == AccessoryType.Weapon).Select(x => x.AccessoryType).ToList();
      if (baseWeapon != null)
      {
        _impossibleAccessoryTypes.Remove(baseWeapon.AccessoryType);
      }
      // Uses the sort type saved for this panel class, with PlusValueDesc as the fallback.
      var sortType = _listFilter.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.PlusValueDesc);
      ApplySort(sortType);

      // Weapons already on this unit are left out; weapons worn by other units stay in the list.
      var entities = ServerProvider.Model.Accessory
        .GetAllWeapon()
        .Where(x => !(x.PlayerUnitId == unit.PlayerUnitId) && x.AccessoryType == AccessoryType.Weapon);

      await CreateEquipmentIcons(baseWeapon, entities, unit, sortType);
    }

    async Task CreateOrnamentIcons(AccessoryEntity baseAccessory, UnitEntity unit)
    {
      _listFilter.Reset(PlayerDataType.Accessory);
      // Types the unit already wears block same-type picks, except the type of the item being
      // replaced, because the swap frees that slot. Example: a unit wearing a ring and a necklace
      // that is replacing the ring blocks only necklaces. Remove drops one occurrence, so a type
      // worn twice stays blocked.
      _impossibleAccessoryTypes = unit.Accessories.Where(x => x.AccessoryType != AccessoryType.Weapon).Select(x => x.AccessoryType).ToList();
      if (baseAccessory != null)
      {
        _impossibleAccessoryTypes.Remove(baseAccessory.AccessoryType);
      }
      var sortType = _listFilter.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.PlusValueDesc);
      ApplySort(sortType);

      var entities = ServerProvider.Model.Accessory
        .GetAllAccessories()
        .Where(x => !(x.PlayerUnitId == unit.PlayerUnitId) && x.AccessoryType != AccessoryType.Weapon);

      await CreateEquipmentIcons(baseAccessory, entities, unit, sortType);
    }

    /// <summary>
    /// Builds the material picker for enhancing baseAccessory from every owned stack with the same
    /// AccessoryId. The base stack is put first; if it holds more than one, it is split so one copy
    /// stands for the base and the rest stay pickable as material.
    /// </summary>
    public async Task CreateEnhanceIcons(AccessoryEntity baseAccessory)
    {
      Title = parameter.Title;
      _accessoryList.Clear();
      _accessoryList.IsMultiSelectable = false;
      _accessoryList.ScrollToTop();

      // 初期選択を決めるため
      var AccessoryId = baseAccessory.AccessoryId;
      var list = ServerProvider.Model.Accessory.GetAccessories(AccessoryId);
      var removed = list.Find(x => x.GetPrimaryKey() == baseAccessory.GetPrimaryKey());
      list.Remove(removed);

      AccessoryEntity clone;
      // Example: a base stack of 3 becomes a disabled copy of 1 followed by a selectable copy of
      // 2; both are inserted at index 0, so the base copy ends up first.
      if (removed.Quantity.Value > 1)
      {
        clone = removed.DeepClone();
        clone.Quantity.Value = 1;

        var insert = removed.DeepClone();
        insert.Quantity.Value -= 1;

        list.Insert(0, insert);
        list.Insert(0, clone);
      }
      else
      {
        clone = removed;
        list.Insert(0, removed);
      }
      // 初期選択を決めるため

      foreach (var data in _accessoryList.InitializeEnhanceSelectList(list))
      {
        // Matched by reference to the copy made above, so only that row stands for the base.
        if (data.Accessory == clone)
        {
          data.ShowAsDisabled = true;
        }
        else
        {
          // Locked items and items worn by any unit can't be used as material.
          if (data.Accessory.IsLock || data.Accessory.PlayerUnitId != null)
          {
            data.ShowAsDisabled = true;
          }
          else
          {
            data.ShowAsDisabled = false; 
          }
        }
        
        // Disabled rows get no tap handler; enabled rows report the picked material through
        // OnRefresh.
        if (!data.ShowAsDisabled)
        {
          data.OnClick = (d) => {
            OnRefresh?.Invoke(d.Accessory);
          };
        }
      }
    }

    /// <summary>
    /// Shared refusal shown whenever an expedition unit would be changed; closing it does nothing
    /// more.
    /// </summary>
    void RestrictOperationExpedition()
    {
      SceneModel.View.ShowMessageDialog("確認", "遠征中のユニットの装飾品は\n操作することができません。", 
                                        () => { });
    }

    /// <summary>
    /// Clears the rows and drops the list so the next deploy rebuilds it.
    /// </summary>
    protected override void OnPanelUndeploy()
    {
      _accessoryList?.Clear();
      _accessoryList = null;
    }
  }
}
