/*
 * Keeps a list of accessory icons in step with a parallel list of accessory entities. Filters and
 * sorts are worked out on the entity data, then applied to icons that are looked up by each
 * entity's primary key. AddIcon appends to both lists. ApplyFilter narrows the entity list with
 * every chosen condition and shows the icons that match, and ApplySort reorders the entities and
 * hands the new key order to the list body. An optional remove icon is built on demand and shares
 * the icon store under the key "remove", and OnClear empties the entity list and forgets that
 * icon.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
  public class AccessoryList : ListBase, IFilterableList
  {
    /// <summary>
    /// Cached so that repeated AddRemoveIcon calls return one instance; OnClear sets it back to
    /// null.
    /// </summary>
    private RemoveIcon _removeIcon = null;

    public override string DefaultEmptyText => "表示可能な装飾品がありません";

    public RemoveIcon AddRemoveIcon()
    {
      if (_removeIcon != null)
      {
        return _removeIcon;
      }
      // Built from the cached prefab only on the first call and parented to this list; later calls
      // return the same icon until OnClear runs.
      _removeIcon = Object.Instantiate(SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.RemoveIconPrefab, transform);
      _removeIcon.Initialize();
      _listBody.Add("remove", _removeIcon);
      return _removeIcon;
    }

    public AccessoryIcon AddIcon(AccessoryEntity accessory, AccessoryIcon.UsingSituationType usingSituation, bool isBase = false)
    {
      // The entity is recorded before the icon so that later filters and sorts include it.
      _accessories.Add(accessory);
      var icon = AccessoryIcon.GetInstance(accessory, usingSituation, true);
      // A base icon is stored under the primary key plus "_base". FindIcon, Select and Unselect
      // use the plain key, so they do not reach a base icon.
      var key = isBase ? $"{accessory.GetPrimaryKey()}_base" : accessory.GetPrimaryKey();
      _listBody.Add(key, icon);
      return icon;
    }

    public AccessoryIcon FindIcon(AccessoryEntity accessory)
    {
      // Returns null when nothing is stored under the accessory's key.
      var icon = _listBody.Find(accessory.GetPrimaryKey());
      if (null != icon)
      {
        return (AccessoryIcon)icon;
      }
      return null;

    }

    public AccessoryIcon Select(AccessoryEntity accessory) => (AccessoryIcon)Select(accessory.GetPrimaryKey());
    public void Unselect(AccessoryEntity accessory) => Unselect(accessory.GetPrimaryKey());

    /// <summary>
    /// The entities behind the icons, in the order they were added until ApplySort replaces the
    /// list with a reordered copy.
    /// </summary>
    List<AccessoryEntity> _accessories = new List<AccessoryEntity>();

    public void ApplyFilter(List<PlayerDataFilterType> filterTypes)
    {
      // Each recognised filter type adds one condition; a type with no case adds nothing.
      var predicates = new List<System.Func<AccessoryEntity, bool>>();

      foreach (var filterType in filterTypes)
      {
        switch (filterType)
        {
          case PlayerDataFilterType.Neckless:
            predicates.Add(accessory => accessory.AccessoryType == AccessoryType.Neckless);
            break;
          case PlayerDataFilterType.Earrings:
            predicates.Add(accessory => accessory.AccessoryType == AccessoryType.Earrings);
            break;
          case PlayerDataFilterType.Bracelet:
            predicates.Add(accessory => accessory.AccessoryType == AccessoryType.Bracelet);
            break;
          case PlayerDataFilterType.FingerRing:
            predicates.Add(accessory => accessory.AccessoryType == AccessoryType.FingerRing);
            break;
          case PlayerDataFilterType.UR:
            predicates.Add(accessory => accessory.Rarity == Rarity.UR);
            break;
          case PlayerDataFilterType.SSR:
            predicates.Add(accessory => accessory.Rarity == Rarity.SSR);
            break;
          case PlayerDataFilterType.SR:
            predicates.Add(accessory => accessory.Rarity == Rarity.SR);
            break;
          case PlayerDataFilterType.R:
            predicates.Add(accessory => accessory.Rarity == Rarity.R);
            break;
          case PlayerDataFilterType.Equiped:
            predicates.Add(accessory => accessory.PlayerUnitId.HasValue);
            break;
          case PlayerDataFilterType.NotEquiped:
            predicates.Add(accessory => !accessory.PlayerUnitId.HasValue);
            break;
          case PlayerDataFilterType.Enhanced:
            // PlusValue is compared as an int, so zero or below counts as not enhanced.
            predicates.Add(accessory => (int)accessory.PlusValue > 0);
            break;
          case PlayerDataFilterType.NotEnhanced:
            predicates.Add(accessory => (int)accessory.PlusValue <= 0);
            break;
          case PlayerDataFilterType.Locked:
            predicates.Add(accessory => accessory.IsLock);
            break;
          case PlayerDataFilterType.NotLocked:
            predicates.Add(accessory => !accessory.IsLock);
            break;
        }
      }

      // With no conditions, every accessory passes.
      IEnumerable<AccessoryEntity> query = _accessories;
      if (0 < predicates.Count)
      {
        foreach (var predicate in predicates)
        {
          // Each Where narrows the result, so conditions combine with AND. For example, [Neckless,
          // UR] keeps only UR necklaces, while [Neckless, Earrings] keeps nothing because an
          // accessory has a single type.
          query = query.Where(predicate);
        }
      }

      _listBody.FilterIcons(() =>
      {
        var count = 0;
        // The query is deferred and is only evaluated here, when the list body runs this callback.
        foreach (var accessory in query.ToList())
        {
          FindIcon(accessory)?.gameObject.SetActive(true);
          // The count goes up for every matching accessory, even when FindIcon finds no icon for
          // it.
          count++;
        }
        return count;
      });
    }

    public async Task ApplySort(PlayerDataSortType sortType)
    {
      switch (sortType)
      {
        case PlayerDataSortType.PlusValueAsc:
          // LINQ OrderBy is stable, so accessories with equal keys keep their previous relative
          // order.
          _accessories = _accessories.OrderBy(accessory => accessory.PlusValue).ToList();
          break;
        case PlayerDataSortType.PlusValueDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.PlusValue).ToList();
          break;

        case PlayerDataSortType.RarityAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.Rarity).ToList();
          break;
        case PlayerDataSortType.RarityDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.Rarity).ToList();
          break;

        case PlayerDataSortType.DateAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.CreatedAt).ToList();
          break;
        case PlayerDataSortType.DateDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.CreatedAt).ToList();
          break;

        case PlayerDataSortType.TotalPowerAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.TotalPower).ToList();
          break;
        case PlayerDataSortType.TotalPowerDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.TotalPower).ToList();
          break;

        case PlayerDataSortType.HpAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.HitPoint).ToList();
          break;
        case PlayerDataSortType.HpDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.HitPoint).ToList();
          break;

        case PlayerDataSortType.AttackAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.Attack).ToList();
          break;
        case PlayerDataSortType.AttackDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.Attack).ToList();
          break;

        case PlayerDataSortType.DefenceAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.Defense).ToList();
          break;
        case PlayerDataSortType.DefenceDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.Defense).ToList();
          break;

        case PlayerDataSortType.ActivityAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.Activity).ToList();
          break;
        case PlayerDataSortType.ActivityDesc:
          _accessories = _accessories.OrderByDescending(accessory => accessory.Activity).ToList();
          break;

        // Only ascending name order exists; any sort type without a case leaves the order
        // unchanged, but the icons are still re-sorted to it below.
        case PlayerDataSortType.NameAsc:
          _accessories = _accessories.OrderBy(accessory => accessory.AccessoryName).ToList();
          break;
      }

      // The primary keys in the new entity order; base icons' "_base" keys and "remove" are not
      // among them.
      var prevKeys = _accessories.Select(accessory => accessory.GetPrimaryKey()).ToList();

      await _listBody.SortByNewKeys(prevKeys);

      // Runs after the reorder finishes, so every accessory icon shows the stat that matches the
      // new sort; the remove icon is not one and is passed over.
      _listBody.AllIcons.ForEach(icon =>
      {
        (icon as AccessoryIcon)?.SetSortContext(sortType);
      });
    }

    protected override void OnClear()
    {
      // Resetting _removeIcon makes the next AddRemoveIcon call build a fresh icon.
      _accessories?.Clear();
      _removeIcon = null;
    }
  }
}
