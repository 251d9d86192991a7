/*
 * Builds and configures a scrolling icon list of accessories. It turns accessory entities into
 * view-data entries and adds them under keys to the shared _listBody. Callers can then narrow
 * those entries by passing filter flags that become one predicate, and order them by passing sort
 * types that become ordering functions handed to _listBody as a callback list. Every step works on
 * the same _listBody. An initializer should run before ApplySort, because ApplySort updates
 * SortType only on entries already in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Security;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public abstract class WrapAccessoryListBase : WrapListBase<WrapAccessoryListViewData>
    {
        /// <summary>
        /// Text given to _listBody as its empty-list message. It is read through DefaultEmptyText
        /// and can be replaced by SetDefaultEmptyText.
        /// </summary>
        private string defaultEmptyText = "表示可能な装飾品がありません";
        
        protected abstract override Component IconPrefab { get; }
        
        public override string DefaultEmptyText => defaultEmptyText;
        
        /// <summary>
        /// Fills _listBody from accessoryList and tags every entry with the same usingSituation. It
        /// then installs the refresh callback and the empty-list text, and returns every icon now
        /// in the list. The result comes from a lazy Cast over AllIcons, so it is evaluated only
        /// when enumerated, and an icon that is not WrapAccessoryListViewData throws at that point.
        /// </summary>
        public IEnumerable<WrapAccessoryListViewData> InitializeAccessories(IEnumerable<AccessoryEntity> accessoryList, WrapAccessoryListViewData.UsingSituationEnum usingSituation, bool hasRemoveButton = false)
        {
            //Removeボタンを特殊な配置で挿入する
            if (hasRemoveButton)
            {
                // The remove-button entry has no accessory and is added before any accessory,
                // under an empty key. The filter and every sort function give a null accessory
                // special handling so that this entry still works with them.
                _listBody.Add("" , new WrapAccessoryListViewData(null, WrapAccessoryListViewData.UsingSituationEnum.RemoveButton));
            }
            // accessoryList is enumerated once here, and a null list throws.
            foreach (var accessory in accessoryList)
            {
                var data = new WrapAccessoryListViewData(accessory, usingSituation);
                
                // Each accessory is keyed by its own primary key.
                _listBody.Add(accessory.GetPrimaryKey(), data);
            }
            // Each time an entry is refreshed with its rect and index, it redraws itself first.
            // The optional OnRefreshData listener then receives it, and with no listener the
            // invoke is skipped.
            _listBody.ApplyAndUpdateData((data, rect, index) =>
            {
                ((WrapAccessoryListViewData)data).Refresh(rect, index);
                OnRefreshData?.Invoke((WrapAccessoryListViewData)data);
            });
            // The empty-list text is read here, so a SetDefaultEmptyText call only shows up on the
            // next InitializeAccessories call.
            _listBody.SetEmptyText(DefaultEmptyText);
            return _listBody.AllIcons.Cast<WrapAccessoryListViewData>();
        }


        /// <summary>
        /// Builds a selection list in which every entry uses the EquipSelect situation. Unlike
        /// InitializeAccessories, it adds no remove button and sets no empty-list text.
        /// </summary>
        public IEnumerable<WrapAccessoryListViewData> InitializeEnhanceSelectList(IEnumerable<AccessoryEntity> accessoryList)
        {
            var count = 0;
            foreach (var accessory in accessoryList)
            {
                var data = new WrapAccessoryListViewData(accessory, WrapAccessoryListViewData.UsingSituationEnum.EquipSelect);

                // The first accessory in the sequence is stored under the key "base" instead of
                // its primary key, and an empty sequence adds nothing. Example: for accessories A,
                // B, C the keys are "base", B's key and C's key.
                if (count == 0)
                {
                    _listBody.Add("base", data);
                }
                else
                {
                    _listBody.Add(accessory.GetPrimaryKey(), data);    
                } 
                count++;
            }

            _listBody.ApplyAndUpdateData((data, rect, index) =>
            {
                ((WrapAccessoryListViewData)data).Refresh(rect, index);
                OnRefreshData?.Invoke((WrapAccessoryListViewData)data);
            });
            return _listBody.AllIcons.Cast<WrapAccessoryListViewData>();
        }

        /// <summary>
        /// Hands a caller-built predicate straight to _listBody; the predicate receives list
        /// entries typed as object.
        /// </summary>
        public void ApplyFilters(Func<object, bool> filterCallback)
        {
            _listBody.SetFilterCallback(filterCallback);
        }

        public void ApplyFilters(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            _listBody.SetFilterCallback(GetFilterCallbackByFilterTypes(filterTypes));
        }

        /// <summary>
        /// Converts filter flags into one predicate. Accessory-type and rarity flags are collected
        /// into lists, and each list becomes one condition that matches any listed value. Every
        /// equip, enhance and lock flag adds its own condition, and an entry passes only if all
        /// conditions hold. Example: {UR, SSR, Neckless, Locked} passes a locked SSR necklace but
        /// rejects a locked R necklace and an unlocked UR necklace.
        /// </summary>
        public Func<object, bool> GetFilterCallbackByFilterTypes(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            // With null or no flags, the filter on _listBody is also cleared here as a side
            // effect, and the returned predicate accepts everything.
            if (filterTypes == null || filterTypes.Count() == 0)
            {
                _listBody.SetFilterCallback(null);
                return _ => true;
            }
            var whereConditions = new List<Func<AccessoryEntity, bool>>();
            var accessoryTypes = new List<AccessoryType>();
            var rarities = new List<Rarity>();
            foreach (var filterType in filterTypes)
            {
                // Flags not listed in this switch add no condition.
                switch (filterType)
                {
                    case PlayerDataFilterType.Neckless:
                        accessoryTypes.Add(AccessoryType.Neckless);
                        break;
                    case PlayerDataFilterType.Earrings:
                        accessoryTypes.Add(AccessoryType.Earrings);
                        break;
                    case PlayerDataFilterType.Bracelet:
                        accessoryTypes.Add(AccessoryType.Bracelet);
                        break;
                    case PlayerDataFilterType.FingerRing:
                        accessoryTypes.Add(AccessoryType.FingerRing);
                        break;
                    case PlayerDataFilterType.HairOrnament:
                        accessoryTypes.Add(AccessoryType.HairOrnament);
                        break;
                    case PlayerDataFilterType.Weapon:
                        accessoryTypes.Add(AccessoryType.Weapon);
                        break;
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
                    // Opposite flags each add a separate condition, so choosing both Equiped and
                    // NotEquiped leaves only the remove-button entry visible.
                    case PlayerDataFilterType.Equiped:
                        whereConditions.Add((accessory) =>
                        {
                            return accessory.PlayerUnitId != null;
                        });
                        break;
                    case PlayerDataFilterType.NotEquiped:
                        whereConditions.Add((accessory) =>
                        {
                            return accessory.PlayerUnitId == null;
                        });
                        break;
                    // PlusValue is compared after an int cast: above zero counts as enhanced, and
                    // zero or below counts as not enhanced.
                    case PlayerDataFilterType.Enhanced:
                        whereConditions.Add((accessory) =>
                        {
                            return (int)accessory.PlusValue > 0;
                        });
                        break;
                    case PlayerDataFilterType.NotEnhanced:
                        whereConditions.Add((accessory) =>
                        {
                            return (int)accessory.PlusValue <= 0;
                        });
                        break;
                    case PlayerDataFilterType.Locked:
                        whereConditions.Add((accessory) =>
                        {
                            return accessory.IsLock;
                        });
                        break;
                    case PlayerDataFilterType.NotLocked:
                        whereConditions.Add((accessory) =>
                        {
                            return !accessory.IsLock;
                        });
                        break;
                }
            }

            // The condition is skipped for an empty list, so giving no rarity flag leaves rarity
            // unrestricted rather than matching nothing.
            if (rarities.Count > 0)
            {
                whereConditions.Add((unit) => { return rarities.Contains(unit.Rarity); });
            }
            if (accessoryTypes.Count > 0)
            {
                whereConditions.Add((unit) => { return accessoryTypes.Contains(unit.AccessoryType); });
            }

            // The lists and conditions are captured by the returned closure and are read each time
            // the predicate runs.
            return (data) =>
            {
                var accessoryData = data as WrapAccessoryListViewData;
                // The remove-button entry (no accessory) skips every condition and is always shown.
                if (accessoryData.UsingSituation == WrapAccessoryListViewData.UsingSituationEnum.RemoveButton)
                {
                    return true;
                }

                // All returns true when whereConditions is empty, for example when only unhandled
                // flags were given.
                return whereConditions.All(con => con.Invoke(accessoryData.Accessory));
            };
        }

        /// <summary>
        /// Tags every current icon with sortType, then replaces the sort callbacks with the single
        /// function for that type.
        /// </summary>
        public void ApplySort(PlayerDataSortType sortType)
        {
            foreach (var data in _listBody.AllIcons)
            {
                ((WrapAccessoryListViewData)data).SortType = sortType;
            }
            _listBody.SetSortCalback(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>() { GetSortFunctionBySortType(sortType) });
        }
        
        /// <summary>
        /// Works like the single-type ApplySort, but puts a caller-supplied function into the
        /// callback list after the sort-type function.
        /// </summary>
        public void ApplySort(PlayerDataSortType sortType, Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> extraHighPiroritySort)
        {
            foreach (var data in _listBody.AllIcons)
            {
                ((WrapAccessoryListViewData)data).SortType = sortType;
            }
            _listBody.SetSortCalback(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>() { GetSortFunctionBySortType(sortType) , extraHighPiroritySort });
        }

        /// <summary>
        /// ソート優先度はsortTypesの優先順で適用され、最後にextraHighPiroritySortの優先順となる
        /// </summary>
        public void ApplyMutipleSort(PlayerDataSortType[] sortType, Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> extraHighPiroritySort)
        {
            // Builds one sort function per entry in sortType, keeping the array order, and appends
            // extraHighPiroritySort last. The icons' SortType is not changed here.
            var sortCallbacks = sortType.Select(s => GetSortFunctionBySortType(s)).ToList();
            sortCallbacks.AddRange(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>() { extraHighPiroritySort });
            _listBody.SetSortCalback(sortCallbacks);
        }
        
        public void ApplyMutipleSort(PlayerDataSortType[] sortType)
        {
            ApplyMutipleSort(sortType.Select(s => GetSortFunctionBySortType(s)));
        }

        /// <summary>
        /// Passes a caller-built sequence of sort functions straight to _listBody without touching
        /// any icon's SortType.
        /// </summary>
        public void ApplyMutipleSort(IEnumerable<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>> sortCallbacks)
        {
            _listBody.SetSortCalback(sortCallbacks);
        }

        /// <summary>
        /// Returns a function that orders a whole sequence of list entries by a primary key chosen
        /// by sortType, then by tie-breakers on rarity, accessory id and plus value. An entry
        /// without an accessory, such as the remove button, gets an extreme key value instead of
        /// reading the accessory.
        /// </summary>
        private Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> GetSortFunctionBySortType(PlayerDataSortType sortType)
        {

            // sorter returns IComparable, so within one sort every key must have the same runtime
            // type. That is why the date case uses long bounds and the name case uses an empty
            // string for a missing accessory.
            Func<WrapAccessoryListViewData, IComparable> sorter = null;
            
            // Shared tie-breakers: Condition1 is rarity, Condition2 is accessory id and Condition3
            // is plus value, each int.MinValue for an entry without an accessory. Most cases apply
            // Condition1 descending, Condition2 ascending and Condition3 descending.
            Func<WrapAccessoryListViewData, IComparable> Condition1 = (c1) => { return (c1.Accessory == null ? int.MinValue : (int)c1.Accessory.Rarity); };
            Func<WrapAccessoryListViewData, IComparable> Condition2 = (c2) => { return (c2.Accessory == null ? int.MinValue : (int)c2.Accessory.AccessoryId); };
            Func<WrapAccessoryListViewData, IComparable> Condition3 = (c3) => { return (c3.Accessory == null ? int.MinValue : (int)c3.Accessory.PlusValue); };
            Func<IWrapListIconData, WrapAccessoryListViewData> cast = (data) => { return (WrapAccessoryListViewData)data; };
            switch (sortType)
            {
                //数値昇順
                case PlayerDataSortType.PlusValueAsc:
                    // An entry with no accessory gets int.MinValue here, so in ascending order the
                    // remove button sorts before any accessory. The descending case uses
                    // int.MaxValue, so it comes first there too.
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.PlusValue.Value); };
                    // Equal plus values fall back to higher rarity first, then lower accessory id,
                    // with no plus-value tie-breaker.
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2)));
                //数値降順
                case PlayerDataSortType.PlusValueDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MaxValue : d.Accessory.PlusValue.Value); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2)));
                //レア度昇順
                case PlayerDataSortType.RarityAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : (int)d.Accessory.Rarity); };
                    // Equal rarities fall back to lower accessory id, then higher plus value, and
                    // rarity is not repeated as a tie-breaker.
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //レア度降順
                case PlayerDataSortType.RarityDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MaxValue : (int)d.Accessory.Rarity); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //獲得日時昇順
                case PlayerDataSortType.DateAsc:
                    // CreatedAt.Ticks is a long, so the missing-accessory key is long.MinValue
                    // rather than int.MinValue, which keeps every key a long.
                    sorter = (d) => { return (d.Accessory == null ? long.MinValue : d.Accessory.CreatedAt.Ticks); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //獲得日時降順
                case PlayerDataSortType.DateDesc:
                    sorter = (d) => { return (d.Accessory == null ? long.MaxValue : d.Accessory.CreatedAt.Ticks); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //総合戦力昇順
                case PlayerDataSortType.TotalPowerAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.TotalPower); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //総合戦力降順
                case PlayerDataSortType.TotalPowerDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.TotalPower); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //HP昇順
                case PlayerDataSortType.HpAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.HitPoint.Value); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //HP降順
                case PlayerDataSortType.HpDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MaxValue : d.Accessory.HitPoint.Value); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //攻撃力昇順
                case PlayerDataSortType.AttackAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.Attack.Value); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //攻撃力降順
                case PlayerDataSortType.AttackDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MaxValue : d.Accessory.Attack.Value); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //防御力昇順
                case PlayerDataSortType.DefenceAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.Defense.Value); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //防御力降順
                case PlayerDataSortType.DefenceDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.Defense.Value); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //闘技力昇順
                case PlayerDataSortType.ActivityAsc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.Activity.Value); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //闘技力降順
                case PlayerDataSortType.ActivityDesc:
                    sorter = (d) => { return (d.Accessory == null ? int.MinValue : d.Accessory.Activity.Value); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //名前順
                case PlayerDataSortType.NameAsc:
                    // Names compare through string's IComparable, so an entry without an accessory
                    // gets an empty string and sorts before any non-empty name.
                    sorter = (d) => { return (d.Accessory == null ? "" : d.Accessory.AccessoryName); };
                    return (list) => list.OrderBy(data => sorter(cast(data))).ThenByDescending(data1 => Condition1(cast(data1))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
                //デフォルト
                default:
                    // Any sort type without its own case orders by rarity, highest first, like
                    // RarityDesc. The missing-accessory key int.MaxValue puts the remove button at
                    // the top.
                    sorter = (d) => { return (d.Accessory == null ? int.MaxValue : (int)d.Accessory.Rarity); };
                    return (list) => list.OrderByDescending(data => sorter(cast(data))).ThenBy(data2 => Condition2(cast(data2))).ThenByDescending(data3 => Condition3(cast(data3)));
            }
        }

        /// <summary>
        /// Stores the text returned by DefaultEmptyText. It reaches _listBody only when
        /// InitializeAccessories runs again.
        /// </summary>
        public void SetDefaultEmptyText(string text)
        {
            defaultEmptyText = text;
        }

    }
}
