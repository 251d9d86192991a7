/*
 * Keeps guardian entities in a private list in step with the icons held by the inherited list
 * body, and uses that list to drive filtering, sorting and selection. AddIcon appends each
 * guardian to the list and registers its icon under the guardian's primary key as a string.
 * ApplyFilter and ApplySort find icons again through that same key. ApplyFilter builds predicates
 * over the list and hands the body a callback that activates matching icons. ApplySort reorders
 * the list, passes the new key order to the body and stamps every icon with the sort type. A
 * guardian is only seen by the filters and sorts if it was added through AddIcon.
 */
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using System.Linq;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using System.Collections.Generic;
using Gemini.Resource.Cache;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// ガーディアンリスト
    /// </summary>
    public class GuardianList : ListBase
    {
        /// <summary>
        /// Entities in the order they were added, replaced with a reordered copy by each ApplySort.
        /// Filtering never removes entries, it only toggles icons. Adding the same guardian twice
        /// leaves two entries, and ApplyFilter would count that guardian twice.
        /// </summary>
        private List<GuardianEntity> _guardianList = new List<GuardianEntity>();
        /// <summary>
        /// Cached so AddRemoveIcon can hand back the same instance, and so ApplySort can tell it
        /// apart from guardian icons by reference.
        /// </summary>
        private RemoveIcon _removeIcon;

        public override string DefaultEmptyText
        {
            get
            {
                return "表示可能なガーディアンがありません";
            }
        }

        /// <summary>
        /// Returns the cached icon only if the field is set and the body still holds the "remove"
        /// key. If the body has lost the key, for example after it was emptied, a new icon is
        /// created under this transform, initialized and registered again. The field then points at
        /// the new instance.
        /// </summary>
        public RemoveIcon AddRemoveIcon()
        {
            if (null != _removeIcon && _listBody.IconMap.ContainsKey("remove")) { return _removeIcon; }
            _removeIcon = Instantiate(SingletonMonoBehaviour<ListPrefabCache>.Instance.RemoveIconPrefab, transform);
            _removeIcon.Initialize();
            _listBody.Add("remove", _removeIcon);
            return _removeIcon;
        }

        /// <summary>
        /// The key passed to the body must match the one built in FindIcon and ApplySort. All three
        /// build it from GetPrimaryKey, so changing the format here alone would break lookups and
        /// sorting.
        /// </summary>
        public virtual GuardianIcon AddIcon(GuardianEntity guardian, GuardianIcon.UsingSituation usingSituation)
        {
            _guardianList.Add(guardian);
            var icon = GuardianIcon.GetInstance(guardian, usingSituation);
            _listBody.Add($"{guardian.GetPrimaryKey()}", icon);
            return icon;
        }

        /// <summary>
        /// Returns null when the body has no icon for the guardian's key. The cast assumes any icon
        /// stored under a primary-key string is a GuardianIcon.
        /// </summary>
        public GuardianIcon FindIcon(GuardianEntity guardian)
        {
            var icon = _listBody.Find($"{guardian.GetPrimaryKey()}");
            if (null != icon)
            {
                return (GuardianIcon)icon;
            }
            return null;
        }

        public List<GuardianIcon> GetAllData()
        {
            // Entries whose value is null are dropped. A non-null entry that is not a GuardianIcon,
            // such as the remove icon, is skipped as well.
            return _listBody.IconMap.Where(kv => kv.Value != null).Select(kv => kv.Value).OfType<GuardianIcon>().ToList();
        }

        /// <summary>
        /// Unlike AddIcon and FindIcon, which key icons by GetPrimaryKey, the key here is built
        /// from PlayerGuardianId.Value. The base Select result is cast to GuardianIcon.
        /// </summary>
        public GuardianIcon Select(GuardianEntity guardian)
        {
            return (GuardianIcon)base.Select($"{guardian.PlayerGuardianId.Value}");
        }

        /// <summary>
        /// Builds its key the same way as Select, from PlayerGuardianId.Value.
        /// </summary>
        public void Unselect(GuardianEntity guardian)
        {
            base.Unselect($"{guardian.PlayerGuardianId.Value}");
        }

        /// <summary>
        /// Every selected key must be a numeric string. Otherwise long.Parse throws
        /// FormatException, so a selected non-numeric key such as "remove" would fail here.
        /// </summary>
        public List<long> GetSelectedKeys()
        {
            return _listBody.SelectedIconKeys.Select(key => long.Parse(key)).ToList();
        }

        /// <summary>
        /// Predicates in the filters list are combined with AND. Attribute choices are combined
        /// with OR, and so are rarity choices. For example, Fire, Water, SSR and Locked match only
        /// locked SSR guardians whose attribute is Fire or Water. Picking both Locked and NotLocked
        /// matches nothing. An empty filterTypes adds no predicates, so every guardian in the list
        /// is activated.
        /// </summary>
        public void ApplyFilter(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            // 条件式リスト
            List<System.Func<GuardianEntity, bool>> filters = new List<System.Func<GuardianEntity, bool>>();
            // Attributes are gathered first and tested with one Contains call. A separate AND
            // predicate per attribute would match nothing once two attributes were chosen, because
            // each guardian has a single BattleAttribute.
            var battleAttributes = new List<BattleAttribute>();
            var rarities = new List<Rarity>();

            // フィルタをかける
            foreach (var filterType in filterTypes)
            {
                // Filter types not listed in this switch are ignored and add no condition.
                switch (filterType)
                {
                    // 属性
                    case PlayerDataFilterType.Fire:
                        battleAttributes.Add(BattleAttribute.Fire);
                        break;
                    case PlayerDataFilterType.Wind:
                        battleAttributes.Add(BattleAttribute.Wind);
                        break;
                    case PlayerDataFilterType.Earth:
                        battleAttributes.Add(BattleAttribute.Earth);
                        break;
                    case PlayerDataFilterType.Water:
                        battleAttributes.Add(BattleAttribute.Water);
                        break;
                    case PlayerDataFilterType.Light:
                        battleAttributes.Add(BattleAttribute.Light);
                        break;
                    case PlayerDataFilterType.Dark:
                        battleAttributes.Add(BattleAttribute.Dark);
                        break;
                    // レア度
                    case PlayerDataFilterType.UR:
                        rarities.Add(Rarity.UR);
                        break;
                    case PlayerDataFilterType.SSR:
                        rarities.Add(Rarity.SSR);
                        break;
                    case PlayerDataFilterType.SR:
                        rarities.Add(Rarity.SR);
                        break;
                    case PlayerDataFilterType.R:
                        rarities.Add(Rarity.R);
                        break;
                    //使用状況
                    case PlayerDataFilterType.Organized:
                        // This lambda runs when the query is enumerated inside the FilterIcons
                        // callback, not here. GuardianService is therefore consulted at that
                        // moment.
                        filters.Add((guardian) => GuardianService.Instance.IsOrganizedGardianInSquad(guardian.PlayerGuardianId));
                        break;
                    case PlayerDataFilterType.NotOrganized:
                        filters.Add((guardian) => !GuardianService.Instance.IsOrganizedGardianInSquad(guardian.PlayerGuardianId));
                        break;
                    case PlayerDataFilterType.Enhanced:
                        // A PlusValue of 0 or below counts as not enhanced, matching the
                        // NotEnhanced test below.
                        filters.Add((guardian) => 0 < guardian.PlusValue);
                        break;
                    case PlayerDataFilterType.NotEnhanced:
                        filters.Add((guardian) => guardian.PlusValue <= 0);
                        break;
                    case PlayerDataFilterType.Locked:
                        filters.Add((guardian) => guardian.IsLock);
                        break;
                    case PlayerDataFilterType.NotLocked:
                        filters.Add((guardian) => !guardian.IsLock);
                        break;
                }
            }

            if (0 < battleAttributes.Count)
            {
                filters.Add((guardian) => battleAttributes.Contains(guardian.BattleAttribute));
            }
            if (0 < rarities.Count)
            {
                filters.Add((guardian) => rarities.Contains(guardian.Rarity));
            }

            // The cast lets query be reassigned with each Where result. It captures the list
            // object that exists now, so a later ApplySort that replaces _guardianList does not
            // affect this query.
            var query = (IEnumerable<GuardianEntity>)_guardianList;
            if (0 < filters.Count)
            {
                foreach (var item in filters)
                {
                    // Each Where wraps the previous one, so a guardian must pass every predicate.
                    // Nothing is evaluated until ToList runs inside the callback.
                    query = query.Where(item);
                }
            }

            // 適用
            _listBody.FilterIcons(() =>
            {
                // The count returned is the number of entities that passed the filters, taken in
                // the current order of _guardianList. It is counted whether or not FindIcon finds
                // an icon.
                var count = 0;
                foreach (var entity in query.ToList())
                {
                    // Only matching icons are set active here. FindIcon returns null for a
                    // guardian without an icon, and the null-conditional skips it.
                    FindIcon(entity)?.gameObject.SetActive(true);
                    count++;
                }
                return count;
            });
        }

        /// <summary>
        /// Each sort type fully re-sorts the list and re-pushes the key order. The last type
        /// therefore decides the final order and the sort context on the icons. Earlier passes only
        /// matter where the later one's keys all tie, because LINQ OrderBy is stable. An empty
        /// array changes nothing.
        /// </summary>
        public void ApplyMultiSort(params PlayerDataSortType[] sortTypes)
        {
            foreach (var sortType in sortTypes)
            {
                ApplySort(sortType);
            }
        }

        /// <summary>
        /// Ties are broken by Rarity descending, then PlusValue descending, then GuardianId
        /// ascending. The plus-value and rarity sorts skip the tie-breaker that duplicates their
        /// main key. Rarity order follows the enum's underlying values.
        /// </summary>
        public void ApplySort(PlayerDataSortType sortType)
        {
            switch (sortType)
            {
                // For example, two guardians at PlusValue 3 are ordered by descending Rarity. Only
                // if their rarity also matches does the lower GuardianId come first.
                case PlayerDataSortType.PlusValueAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.PlusValue)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.PlusValueDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.PlusValue)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.DateAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.CreatedAt)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.DateDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.CreatedAt)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.TotalPowerAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.TotalPower)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.TotalPowerDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.TotalPower)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.HpAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.HitPoint)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.HpDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.HitPoint)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.AttackAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.Attack)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.AttackDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.Attack)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.DefenceAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.Defense)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.DefenceDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.Defense)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.ActivityAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.Activity)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.ActivityDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.Activity)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                // OrderBy on strings uses the default comparer, which compares names by the
                // current culture.
                case PlayerDataSortType.NameAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.GuardianName)
                        .ThenByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.RarityAsc:
                    _guardianList = _guardianList
                        .OrderBy((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                case PlayerDataSortType.RarityDesc:
                    _guardianList = _guardianList
                        .OrderByDescending((guardian) => guardian.Rarity)
                        .ThenByDescending((guardian) => guardian.PlusValue)
                        .ThenBy((guardian) => guardian.GuardianId)
                        .ToList();
                    break;
                // An unhandled sort type keeps the current order, but the code below still
                // re-pushes keys and sets this sort type on every icon.
                default:
                    break;
            }

            // 並び替え処理
            var newKeys = _guardianList.Select((guardian) => $"{guardian.GetPrimaryKey()}").ToList();
            _listBody.SortByNewKeys(newKeys);

            // Every icon other than the remove icon is treated as a GuardianIcon and told which
            // sort type is active. If no remove icon was created, _removeIcon is null and every
            // icon takes this branch.
            _listBody.AllIcons.ForEach((icon) =>
            {
                if (icon != _removeIcon)
                {
                    (icon as GuardianIcon).SetSortContext(sortType);
                }
                else
                {
                    // The remove icon has no place in newKeys, so it is moved to the first sibling
                    // to keep it at the front after the reorder.
                    icon.gameObject.transform.SetAsFirstSibling();
                }
            }
            );
        }

        /// <summary>
        /// Uses the current sorted order of _guardianList, which still contains guardians hidden by
        /// a filter. First() throws InvalidOperationException when no guardian has been added.
        /// </summary>
        public GuardianIcon SelectFirst()
        {
            return Select(_guardianList.First());
        }
    }
}
