/*
 * Builds guardian grids on top of the generic wrap list. Guardian entities become
 * WrapGuardianListViewData entries keyed by primary key and are pushed into the shared _listBody,
 * and each refreshed cell is reported through OnRefreshData. Filter and sort delegates are built
 * here over the view data and handed to _listBody. Because they read each entry's Guardian, the
 * remove-button entry (Guardian null) passes every filter and gets sort keys at the end of the
 * range that put it first. Populate the list before ApplySort, since ApplySort only stamps the
 * sort type onto icons already present.
 */
using GeServerAgent.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public abstract class WrapGuardianListBase : WrapListBase<WrapGuardianListViewData>
    {
        // オブジェクト
        protected abstract override UnityEngine.Component IconPrefab { get; }

        public override string DefaultEmptyText => "表示可能なガーディアンがありません";

        /// <summary>
        /// The remove-button entry is added first, under the empty-string key, and then one entry
        /// per guardian keyed by GetPrimaryKey. Three guardians with hasRemoveButton true give four
        /// entries, with the button at the start. GetRemoveButtonData in the base class reads
        /// AllIcons[0] and relies on this order.
        /// </summary>
        public virtual IEnumerable<WrapGuardianListViewData> InitializeGuardians(
        IEnumerable<GuardianEntity> guardianList,
        WrapGuardianListViewData.UsingSituationEnum usingSituation,
        bool hasRemoveButton = false)
        {
            if (hasRemoveButton)
            {
                // This entry has a null Guardian, and the filter and sort delegates below check
                // for that before they read any guardian field.
                this._listBody.Add(string.Empty, new WrapGuardianListViewData(null, WrapGuardianListViewData.UsingSituationEnum.RemoveButton));
            }

            foreach (var guardian in guardianList)
            {
                var data = new WrapGuardianListViewData(guardian, usingSituation);
                _listBody.Add(guardian.GetPrimaryKey(), data);
            }

            // This callback runs for each bound cell. The view data is refreshed with the cell's
            // rect and index before OnRefreshData fires, so subscribers see the refreshed state.
            this._listBody.ApplyAndUpdateData((data, rect, index) =>
            {
                ((WrapGuardianListViewData)data).Refresh(rect, index);
                OnRefreshData?.Invoke((WrapGuardianListViewData)data);
            });

            // The result is every icon in the body, including any added before this call.
            return this._listBody.AllIcons.Cast<WrapGuardianListViewData>();
        }

        /// <summary>
        /// The first guardian in the sequence is stored under the fixed key "base" instead of its
        /// primary key, so it can be fetched with GetData("base"). The rest keep their primary
        /// keys, and an empty sequence adds nothing.
        /// </summary>
        public IEnumerable<WrapGuardianListViewData> InitializeEnhanceSelectList(IEnumerable<GuardianEntity> guardianList)
        {
            var index = 0;
            foreach (var guardian in guardianList)
            {
                var data = new WrapGuardianListViewData(guardian, WrapGuardianListViewData.UsingSituationEnum.EnhanceGuardian);

                if (index == 0)
                {
                    this._listBody.Add("base", data);
                }
                else
                {
                    _listBody.Add(guardian.GetPrimaryKey(), data);
                }

                index++;
            }

            this._listBody.ApplyAndUpdateData((data, rect, _) =>
            {
                var guardian = ((WrapGuardianListViewData)data);
                // Unlike InitializeGuardians, this path does not pass the cell index to Refresh.
                guardian.Refresh(rect);
                OnRefreshData?.Invoke((WrapGuardianListViewData)data);
            });

            return this._listBody.AllIcons.Cast<WrapGuardianListViewData>();
        }

        public void ApplyFilters(Func<object, bool> filterCallback)
        {
            _listBody.SetFilterCallback(filterCallback);
        }

        public void ApplyFilters(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            _listBody.SetFilterCallback(GetFilterCallbackByFilterTypes(filterTypes));
        }

        /// <summary>
        /// Attribute flags are ORed together, rarity flags are ORed together, and those two groups
        /// and every other flag are ANDed. For Fire, Water, SSR and Locked, a guardian passes only
        /// if it is locked, Fire or Water, and SSR. Contradictory pairs such as Locked with
        /// NotLocked hide every guardian. A null or empty set accepts everything.
        /// </summary>
        public Func<object, bool> GetFilterCallbackByFilterTypes(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            if (filterTypes == null || filterTypes.Count() == 0)
            {
                return _ => true;
            }

            List<Func<GuardianEntity, bool>> whereConditions = new List<Func<GuardianEntity, bool>>();
            List<BattleAttribute> battleAttributes = new List<BattleAttribute>();
            List<Rarity> rarities = new List<Rarity>();

            // フィルタ条件作成
            foreach (var type in filterTypes)
            {
                // Flags with no case here add no condition.
                switch (type)
                {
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

                    // Squad membership is looked up through GuardianService each time the
                    // predicate runs, not when it is built.
                    case PlayerDataFilterType.Organized:
                        whereConditions.Add((guardian) => {
                            return GuardianService.Instance.IsOrganizedGardianInSquad(guardian.PlayerGuardianId);
                        });
                        break;
                    case PlayerDataFilterType.NotOrganized:
                        whereConditions.Add((guardian) => {
                            return !GuardianService.Instance.IsOrganizedGardianInSquad(guardian.PlayerGuardianId);
                        });
                        break;
                    case PlayerDataFilterType.Enhanced:
                        whereConditions.Add((guardian) => {
                            return 0 < guardian.PlusValue;
                        });
                        break;
                    case PlayerDataFilterType.NotEnhanced:
                        whereConditions.Add((guardian) => {
                            return guardian.PlusValue <= 0;
                        });
                        break;
                    case PlayerDataFilterType.Locked:
                        whereConditions.Add((guardian) => {
                            return guardian.IsLock;
                        });
                        break;
                    case PlayerDataFilterType.NotLocked:
                        whereConditions.Add((guardian) => {
                            return !guardian.IsLock;
                        });
                        break;
                }
            }

            // A group adds a condition only when it has members, so selecting no attribute leaves
            // attribute unrestricted.
            if (0 < battleAttributes.Count)
            {
                whereConditions.Add((unit) => {
                    return battleAttributes.Contains(unit.BattleAttribute);
                });
            }

            if (0 < rarities.Count)
            {
                whereConditions.Add((unit) => {
                    return rarities.Contains(unit.Rarity);
                });
            }

            // All returns true when no condition was added and stops at the first condition that
            // fails.
            return data => {
                var guardianData = data as WrapGuardianListViewData;
                // ガーディアンが編成済で、編成済ガーディアン同士の入れ替え時は常に表示するとする
                if (guardianData.UsingSituation == WrapGuardianListViewData.UsingSituationEnum.RemoveButton)
                {
                    return true;
                }

                return whereConditions.All((con) => con.Invoke(guardianData.Guardian));
            };
        }


        // ソート
        public void ApplySort(PlayerDataSortType sortType, Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> extraHighPiroritySort)
        {
            // 使われかたによってソートの挙動が異なる
            foreach (var icon in _listBody.AllIcons)
            {
                ((WrapGuardianListViewData)icon).SortType = sortType;
            }

            // The body receives two callbacks in this order: the function for sortType, then
            // extraHighPiroritySort. Icons added after this call do not get SortType from here.
            this._listBody.SetSortCalback(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>() {
                GetSortFunctionBySortType(sortType),
                extraHighPiroritySort
            });
        }

        // 複数条件ソート。
        public void ApplyMutipleSort(PlayerDataSortType[] sortType)
        {
            // Select is deferred, so the array is mapped to sort functions each time the body
            // enumerates the sequence.
            ApplyMutipleSort(sortType.Select(s => {
                return GetSortFunctionBySortType(s);
            }));
        }

        public void ApplyMutipleSort(IEnumerable<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>> sortCallbacks)
        {
            this._listBody.SetSortCalback(sortCallbacks);
        }

        /// <summary>
        /// The direction comes from the enum name. Any member ending in "Desc" uses
        /// OrderByDescending and all others use OrderBy, so a new member has to follow that naming.
        /// </summary>
        public Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> GetSortFunctionBySortType(PlayerDataSortType sortType)
        {
            // 条件を逆にしてもうまくソートされなかった時用にnull基準を設ける
            Func<WrapGuardianListViewData, IComparable> sorter = null;
            switch (sortType)
            {
                case PlayerDataSortType.PlusValueAsc:
                    // A null Guardian gets the lowest key in ascending sorts and the highest in
                    // descending ones, so the remove button leads both ways. With PlusValueDesc
                    // and guardians at +3 and +0, the order is button (int.MaxValue), +3, +0.
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.PlusValue.Value;
                    break;
                case PlayerDataSortType.PlusValueDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.PlusValue.Value;
                    break;
                case PlayerDataSortType.RarityAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : (int)d.Guardian.Rarity;
                    break;
                case PlayerDataSortType.RarityDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : (int)d.Guardian.Rarity;
                    break;
                case PlayerDataSortType.DateAsc:
                    // Dates compare by Ticks, so the null case uses long bounds; all keys in one
                    // sort must share one type for the default comparer to compare them.
                    sorter = (d) => d.Guardian == null ? long.MinValue : d.Guardian.CreatedAt.Ticks;
                    break;
                case PlayerDataSortType.DateDesc:
                    sorter = (d) => d.Guardian == null ? long.MaxValue : d.Guardian.CreatedAt.Ticks;
                    break;
                case PlayerDataSortType.TotalPowerAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.TotalPower;
                    break;
                case PlayerDataSortType.TotalPowerDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.TotalPower;
                    break;
                case PlayerDataSortType.HpAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.HitPoint.Value;
                    break;
                case PlayerDataSortType.HpDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.HitPoint.Value;
                    break;
                case PlayerDataSortType.AttackAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.Attack.Value;
                    break;
                case PlayerDataSortType.AttackDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.Attack.Value;
                    break;
                case PlayerDataSortType.DefenceAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.Defense.Value;
                    break;
                case PlayerDataSortType.DefenceDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.Defense.Value;
                    break;
                case PlayerDataSortType.ActivityAsc:
                    sorter = (d) => d.Guardian == null ? int.MinValue : d.Guardian.Activity.Value;
                    break;
                case PlayerDataSortType.ActivityDesc:
                    sorter = (d) => d.Guardian == null ? int.MaxValue : d.Guardian.Activity.Value;
                    break;
                case PlayerDataSortType.NameAsc:
                    // There is only an ascending name sort; the empty string sorts before any
                    // non-empty name.
                    sorter = (d) => d.Guardian == null ? "" : d.Guardian.GuardianName;
                    break;
                // Every entry gets the same key, and OrderBy and OrderByDescending are stable, so
                // entries keep their incoming order.
                default:
                    // ソートが無い場合はデータを入力した順に並ぶ
                    sorter = (d) => { return 0; };
                    break;
            }

            // 昇順・降順設定
            if (sortType.ToString().EndsWith("Desc"))
            {
                return (list) => list.OrderByDescending((data) => sorter.Invoke((WrapGuardianListViewData)data));
            }
            else
            {
                return (list) => list.OrderBy((data) => sorter.Invoke((WrapGuardianListViewData)data));
            }
        }
    }
}
