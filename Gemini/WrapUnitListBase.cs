/*
 * Builds and manages a Unity scrolling list of unit rows on top of `_listBody`. Units are turned
 * into `WrapUnitListViewData` rows, either all at once or spread over frames by a coroutine. Units
 * whose `StartAt`–`EndAt` window does not contain server time are skipped, and an optional first
 * row with an empty key and no unit can come before them. Each row is keyed by its player-unit id
 * as a string, so the select, lookup and refresh helpers turn a long back into that key. Filters
 * and sorts are built as delegates from enum values and handed to `_listBody`, which applies them.
 * The expedition fade animation only runs if its flag is set before the list is initialised.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Party;
using UniRx;
using UnityEngine;
using Time = GeServerAgent.ServerProvider.Model.Time;

namespace Gemini
{
    /// <summary>
    /// キャラフィルタ要素
    /// </summary>
    public abstract class WrapUnitListBase : WrapListBase<WrapUnitListViewData>
    {
        /// <summary>
        /// 選ばれている素材リスト
        /// </summary>
        private List<long> specifiedUnitList = new List<long>();

        /// <summary>
        /// Fade manager set in the Inspector. It is only used while `isExpeditionInfoAnimation` is
        /// true, and then it is sent `isAnimation` and the expedition info of each refreshed row.
        /// </summary>
        [SerializeField]
        ExpeditionInfoFadeTimeManager _expeditionInfoFadeManager;
        /// <summary>
        /// Read during row creation and refresh, so it takes effect only if
        /// `SetExpeditionInfoAnimation` is called before `InitializeUnits` or
        /// `InitializeUnitsOnCoroutine`.
        /// </summary>
        bool isExpeditionInfoAnimation = false;

        /// <summary>
        /// Each concrete list supplies the icon component to use for its rows.
        /// </summary>
        protected abstract override Component IconPrefab { get; }

        /// <summary>
        /// デフォルト空文字
        /// </summary>
        public override string DefaultEmptyText
        {
            get
            {
                return "表示可能なユニットがありません";
            }
        }

        /// <summary>
        /// ユニットリスト要素
        /// </summary>
        /// <param name="unitList"></param>
        /// <param name="situation"></param>
        /// <param name="hasRemoveButton"></param>
        /// <returns></returns>
        public virtual IEnumerable<WrapUnitListViewData> InitializeUnits(IEnumerable<UnitEntity> unitList, WrapUnitListViewData.UsingSituationEnum situation, bool hasRemoveButton = false)
        {
            // フィルター要素
            if (hasRemoveButton)
            {
                // The remove-button row has an empty string key and a null unit. The filter
                // callback below always lets it through, and most sort keys map a null unit to the
                // front of the order.
                _listBody.Add("", new WrapUnitListViewData(null, WrapUnitListViewData.UsingSituationEnum.RemoveButton));
            }

            // リスト要素にデータ追加
            foreach (UnitEntity unit in unitList)
            {
                // ガチャピックアップ時に間違ったキャラが追加されたため、追加時にチェック
                if (unit.StartAt > Time.NowOnServer ||
                    unit.EndAt < Time.NowOnServer) { continue; }

                // The window check above keeps both bounds: a unit whose `StartAt` or `EndAt`
                // equals `Time.NowOnServer` is still added.
                var data = new WrapUnitListViewData(unit, situation);

                // The key is the player-unit id as text. `Select`, `Unselect`, `GetData` and
                // `ResetData` rebuild the same key from a long to find this row again.
                _listBody.Add(unit.PlayerUnitId.ToString(), data);

                if (isExpeditionInfoAnimation)
                {
                    // This is set once for each unit added, and only while the animation flag is
                    // on. With an empty `unitList` it is never set.
                    _expeditionInfoFadeManager.isAnimation = true;
                }
            }

            // リストに表示するリスト要素を追加
            _listBody.ApplyAndUpdateData((data, rect, index) =>
            {
                var unitData = (WrapUnitListViewData)data;
                unitData.Refresh(rect, index);

                if (isExpeditionInfoAnimation)
                {
                    _expeditionInfoFadeManager.AddInfo(unitData.Icon.GetExpeditionInfo());
                }

                OnRefreshData?.Invoke(unitData);
            });
            // リスト表示時のデータを返すが、返す必要はない気がする
            return _listBody.AllIcons.Cast<WrapUnitListViewData>();
        }
        
        /// <summary>
        /// アニメーションのセットを行います。
        /// </summary>
        /// <param name="isAnimation">アニメーションの実行有無</param>
        public void SetExpeditionInfoAnimation(bool isAnimation)
        {
            // Only stores the flag; rows already built are not changed until the next
            // initialisation or refresh pass.
            isExpeditionInfoAnimation = isAnimation;
        }

        /// <summary>
        /// ユニットリスト初期化コルーチン
        /// </summary>
        /// <param name="unitList"></param>
        /// <param name="situation"></param>
        /// <param name="callback"></param>
        /// <param name="finishNotice"></param>
        /// <param name="intervalFrame"></param>
        /// <param name="hasRemoveButton"></param>
        /// <returns></returns>
        public virtual IEnumerator InitializeUnitsOnCoroutine(
            IEnumerable<UnitEntity> unitList,
            WrapUnitListViewData.UsingSituationEnum situation,
            Action<IEnumerable<WrapUnitListViewData>> callback, Action<bool> finishNotice,
            int intervalFrame = 2,
            bool hasRemoveButton = false)
        {
            // フレーム停止フラグ
            bool isFrameMoving = true;

            // フレーム停止管理コルーチン
            Observable
                .TimerFrame(intervalFrame)
                .Subscribe(_ =>
                {
                    // Starts true, so the first unit added always causes a yield. This timer also
                    // sets it true again after `intervalFrame` frames.
                    isFrameMoving = true;
                });

            // Same rows as `InitializeUnits`, but unit rows are added across frames and the result
            // goes to `callback` instead of being returned.
            if (hasRemoveButton)
            {
                // フィルター要素 nullは処理しない
                _listBody.Add("", new WrapUnitListViewData(null,
                    WrapUnitListViewData.UsingSituationEnum.RemoveButton));
            }

            // リスト要素にデータ追加
            foreach (UnitEntity unit in unitList)
            {
                // ガチャピックアップ時に間違ったキャラが追加されたため、追加時にチェック
                if (unit.StartAt > Time.NowOnServer || unit.EndAt < Time.NowOnServer)
                {
                    continue;
                }

                var data = new WrapUnitListViewData(unit, situation);

                _listBody.Add(unit.PlayerUnitId.ToString(), data);

                // フレームストップフラグがtrueの時Nullを返して、処理を一時停止する
                if (isFrameMoving)
                {
                    // Clearing the flag stops further yields until the new `TimerFrame` fires
                    // after `intervalFrame` frames; until then, units are added without pausing.
                    isFrameMoving = false;

                    // フレーム停止管理コルーチン
                    Observable
                        .TimerFrame(intervalFrame)
                        .Subscribe(_ =>
                        {
                            isFrameMoving = true;
                        });

                    // Gives up the rest of this frame, so a long unit list is not built all in one
                    // frame.
                    yield return null;
                }
            }

            // リストに表示するリスト要素を追加
            _listBody.ApplyAndUpdateData((data, rect, index) =>
            {
                var unitData = (WrapUnitListViewData)data;
                unitData.Refresh(rect, index);

                if (isExpeditionInfoAnimation)
                {
                    _expeditionInfoFadeManager.AddInfo(unitData.Icon.GetExpeditionInfo());
                }
                OnRefreshData?.Invoke(unitData);

            });
            // リスト表示時のデータを返すが、返す必要はない気がする
            callback(_listBody.AllIcons.Cast<WrapUnitListViewData>());
            // アニメ終了フラグ更新
            finishNotice(true);
        }

        /// <summary>
        /// リストのデータを取得する
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public WrapUnitIcon GetDataByListNumber(int number)
        {
            // `number` is a child index under the active content transform, not a unit id. It
            // returns null if that child has no `WrapUnitIcon`.
            return _listBody.ActiveViewContent.GetChild(number).GetComponent<WrapUnitIcon>();
        }

        /// <summary>
        /// ボタン制御
        /// </summary>
        /// <param name="can"></param>
        public void SetAllButtonClickAllowIgnoreFirst(bool can)
        {
            // Skips whichever child comes first in transform order and updates the rest. For
            // example, with five children, four rows get both buttons set to `can`.
            bool ignoreFirst = false;
            foreach (Transform child in _listBody.ActiveViewContent)
            {
                WrapUnitIcon data = child.GetComponent<WrapUnitIcon>();
                if (!ignoreFirst)
                {
                    ignoreFirst = true;
                    continue;
                }
                // Both the icon button and the remove button take the same interactable state.
                data.IconButton.interactable = can;
                data.RemoveButton.interactable = can;
            }
        }

        /// <summary>
        /// PlayerUnitId指定で選択
        /// </summary>
        /// <param name="playerUnitID"></param>
        public void Select(long playerUnitID)
        {
            // Converts to the same string key the rows were stored under in `InitializeUnits`.
            Select(playerUnitID.ToString());
        }

        /// <summary>
        /// PlayerUnitId指定で選択解除
        /// </summary>
        /// <param name="playerUnitID"></param>
        public void Unselect(long playerUnitID)
        {
            Unselect(playerUnitID.ToString());
        }

        /// <summary>
        /// PlayerUnitId指定でデータ取得
        /// </summary>
        /// <param name="playerUnitID"></param>
        /// <returns></returns>
        public WrapUnitListViewData GetData(long playerUnitID)
        {
            // Returns whatever the string overload finds for that key; callers below treat a null
            // result as "row not present".
            return GetData(playerUnitID.ToString());
        }

        /// <summary>
        /// 再取得/更新
        /// </summary>
        /// <param name="unit"></param>
        public void ResetData(UnitEntity unit)
        {
            // `PlayerUnitId` must have a value, because `.Value` on an empty nullable throws.
            WrapUnitListViewData data = GetData(unit.PlayerUnitId.Value);

            if (data != null)
            {
                // Only player-owned units are fetched again from `UnitService`, using the row's
                // current unit id. Other units keep their stored entity, and the row is refreshed
                // from the passed unit.
                if (unit.IsPlayerOwnUnit)
                {
                    data.Unit = UnitService.Instance.GetUnit((long)data.Unit.PlayerUnitId);
                }

                // Runs for any row that was found, whether or not the entity was replaced above.
                data.Refresh(unit);
            }
        }

        /// <summary>
        /// ユニットデータの更新
        /// </summary>
        /// <param name="unit"></param>
        public void RefreshUnitEntity(UnitEntity unit)
        {
            WrapUnitListViewData data = GetData(unit.PlayerUnitId.Value);

            if (data != null)
            {
                // Unlike `ResetData`, this always replaces the row's entity from `UnitService`,
                // without checking ownership.
                data.Unit = UnitService.Instance.GetUnit((long)data.Unit.PlayerUnitId);
                data.Refresh(unit);
            }
        }

        // フィルター設定

        /// <summary>
        /// フィルター設定
        /// </summary>
        /// <param name="filterCallback"></param>
        public void ApplyFilters(Func<object, bool> filterCallback)
        {
            // Accepts any predicate over row objects; it replaces the filter with this one.
            _listBody.SetFilterCallback(filterCallback);
        }

        /// <summary>
        /// プレイヤーへのフィルター設定
        /// </summary>
        /// <param name="filterTypes"></param>
        public void ApplyFilters(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            // Builds the predicate from enum values with `GetFilterCallbackByFilterTypes`, then
            // installs it.
            _listBody.SetFilterCallback(GetFilterCallbackByFilterTypes(filterTypes));
        }

        /// <summary>
        /// フィルターコールバック取得
        /// </summary>
        /// <param name="filterTypes"></param>
        /// <returns></returns>
        public Func<object, bool> GetFilterCallbackByFilterTypes(IEnumerable<PlayerDataFilterType> filterTypes)
        {
            // With null or empty input every row passes, including all unit rows.
            if (filterTypes == null || filterTypes.Count() == 0)
            {
                return _ => true;
            }

            // Attributes and rarities are collected first and become one OR condition each after
            // the loop. Every other condition is ANDed, so for example Fire + Water + SSR keeps
            // units that are FIRE or WATER and also SUPER_RARE.
            var battleAttributes = new List<BattleAttribute>();
            var rarities = new List<Rarity>();
            var whereConditions = new List<Func<UnitEntity, bool>>();
            List<long> unitIDs = new List<long>();
            // Fetched lazily and at most once, so `HasUnit` and `NotHasUnit` share a single
            // snapshot of the player's units.
            List<UnitEntity> playerUnits = null;

            foreach (var filterType in filterTypes)
            {
                switch (filterType)
                {
                    case PlayerDataFilterType.Fire:
                        battleAttributes.Add(BattleAttribute.FIRE);
                        break;
                    case PlayerDataFilterType.Wind:
                        battleAttributes.Add(BattleAttribute.WIND);
                        break;
                    case PlayerDataFilterType.Earth:
                        battleAttributes.Add(BattleAttribute.EARTH);
                        break;
                    case PlayerDataFilterType.Water:
                        battleAttributes.Add(BattleAttribute.WATER);
                        break;
                    case PlayerDataFilterType.Light:
                        battleAttributes.Add(BattleAttribute.LIGHT);
                        break;
                    case PlayerDataFilterType.Dark:
                        battleAttributes.Add(BattleAttribute.DARK);
                        break;
                    case PlayerDataFilterType.UR:
                        rarities.Add(Rarity.UNIQUE);
                        break;
                    case PlayerDataFilterType.SSR:
                        rarities.Add(Rarity.SUPER_RARE);
                        break;
                    case PlayerDataFilterType.SR:
                        rarities.Add(Rarity.SELECTIVE_RARE);
                        break;
                    case PlayerDataFilterType.R:
                        rarities.Add(Rarity.RARE);
                        break;
                    case PlayerDataFilterType.MaxFriendship:
                        // The friendship cases compare `Friendship` or `MaxFriendship` against
                        // fixed values, using the exact operators shown: greater-or-equal,
                        // less-than, or exact equality.
                        whereConditions.Add(unit => unit.Friendship >= 10000);
                        break;
                    case PlayerDataFilterType.NotMaxFriendship:
                        whereConditions.Add(unit => unit.Friendship < 9999);
                        break;
                    case PlayerDataFilterType.FriendshipPoint150:
                        whereConditions.Add(unit => unit.Friendship == 15000);
                        break;
                    case PlayerDataFilterType.FriendshipPoint100:
                        whereConditions.Add(unit => unit.Friendship == 10000);
                        break;
                    case PlayerDataFilterType.FriendshipLimit150:
                        whereConditions.Add(unit => 15000 <= unit.MaxFriendship);
                        break;
                    case PlayerDataFilterType.HasAccessory:
                        // Accessory count zero fails `HasAccessory` and passes `HasNotAccessory`.
                        whereConditions.Add(unit => unit.Accessories.Count > 0);
                        break;
                    case PlayerDataFilterType.HasNotAccessory:
                        whereConditions.Add(unit => unit.Accessories.Count <= 0);
                        break;
                    case PlayerDataFilterType.Locked:
                        whereConditions.Add(unit => unit.IsLock);
                        break;
                    case PlayerDataFilterType.NotLocked:
                        whereConditions.Add(unit => !unit.IsLock);
                        break;
                    case PlayerDataFilterType.ExploringTreasureBox:
                        // Each exploring case keeps units for which the entity reports the named
                        // treasure or blockade ability.
                        whereConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.TREASURE_BOX));
                        break;
                    case PlayerDataFilterType.ExploringTreasureMine:
                        whereConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.TREASURE_MINE));
                        break;
                    case PlayerDataFilterType.ExploringTreasureTake:
                        whereConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.TREASURE_TAKE));
                        break;
                    case PlayerDataFilterType.ExploringTreasureFruit:
                        whereConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.TREASURE_FRUIT));
                        break;
                    case PlayerDataFilterType.ExploringTreasureExtract:
                        whereConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.TREASURE_EXTRACT));
                        break;
                    case PlayerDataFilterType.ExploringFly:
                        whereConditions.Add(unit => unit.HasBlockadeAbility(BattleMapBlockadeType.FLY));
                        break;
                    case PlayerDataFilterType.ExploringDamage:
                        whereConditions.Add(unit => unit.HasBlockadeAbility(BattleMapBlockadeType.DAMAGE));
                        break;
                    case PlayerDataFilterType.HasUnit:
                        // The owned-unit snapshot is fetched only on first use.
                        if (playerUnits == null)
                        {
                            playerUnits = UnitService.Instance.GetAllUnits();
                        }

                        // Matches on `UnitId`, not `PlayerUnitId`, so any owned copy of the same
                        // unit counts.
                        whereConditions.Add(unit =>
                            playerUnits.FirstOrDefault(data => data.UnitId == unit.UnitId) != null);
                        break;
                    case PlayerDataFilterType.NotHasUnit:
                        if (playerUnits == null)
                        {
                            playerUnits = UnitService.Instance.GetAllUnits();
                        }

                        whereConditions.Add(unit =>
                            playerUnits.FirstOrDefault(data => data.UnitId == unit.UnitId) == null);
                        break;
                    case PlayerDataFilterType.ExpeditionBonus:
                        /*
                         * ボーナス対象外の遠征ユニットID
                         */
                        var noBonusUnitList = ExpeditionService.Instance.GetAllExpditionSquad().Where(unit => !unit.IsBonus && !ExpeditionService.Instance.IsDailyBonusUnit(unit)).Select(x => x.UnitId).ToList();
                        // The kept ids are the `UnitId` values from `Unit.GetAllUnits`, minus
                        // those whose expedition squad entry is neither a bonus nor a daily bonus
                        // unit.
                        var unitIdList = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits().Select(x => (long)x.UnitId).ToList();
                        unitIdList.AddRange(unitIdList);
                        unitIdList.RemoveAll(unitId => noBonusUnitList.Contains(unitId));
                        unitIDs.AddRange(unitIdList);

                        // The lambda captures `unitIDs`, which is declared outside the loop and
                        // shared by every `ExpeditionBonus` condition.
                        whereConditions.Add(unit => unitIDs.Contains((long)unit.UnitId));
                        break;
                    case PlayerDataFilterType.JoiningParty:
                    case PlayerDataFilterType.NotJoiningParty:
                        var joiningUnits = new HashSet<long>();
                        // Joined units are the player-unit ids from every squad plus the support
                        // member ids. Both are collected into a set, so duplicates collapse.
                        var squadEntityUnits = PartyService.Instance.GetAllSquadValues()
                            .SelectMany(it => ((ISquadEntity)it).GetAllUnits().Select(unit => unit.PlayerUnitId.Value));
                        var partyMemberIds = PartyService.Instance.GetAllSupportMemberIds();
                        joiningUnits.UnionWith(squadEntityUnits);
                        joiningUnits.UnionWith(partyMemberIds);
                        // One block serves both filter types. If both are selected, the two ANDed
                        // conditions contradict each other and no unit row passes.
                        bool isJoinning = filterType == PlayerDataFilterType.JoiningParty;
                        whereConditions.Add(unit => joiningUnits.Contains(unit.PlayerUnitId.Value) == isJoinning);
                        break;

                    case PlayerDataFilterType.AbilityHuman:
                    case PlayerDataFilterType.AbilityBeast:
                    case PlayerDataFilterType.AbilityElf:
                    case PlayerDataFilterType.AbilityDwarf:
                    case PlayerDataFilterType.AbilityWizard:
                    case PlayerDataFilterType.AbilityAdventurer:
                    case PlayerDataFilterType.AbilityCleric:
                    case PlayerDataFilterType.AbilityKnight:
                    case PlayerDataFilterType.AbilityTempleKnight:
                    case PlayerDataFilterType.AbilityMercenary:
                    case PlayerDataFilterType.AbilityMaid:
                        // The ability id is looked up once per filter type. A unit passes if any
                        // of its usable abilities has that id.
                        var abilityId = PlayerDataFilter.GetAbilityId(filterType);
                        whereConditions.Add(unit => unit.UsableAbilities.Any(ability => ability.AbilityId == abilityId));
                        break;
                    default:
                        break;
                }
            }

            // Added only when at least one attribute was chosen, so an empty group does not
            // exclude every unit.
            if (0 < battleAttributes.Count)
            {
                whereConditions.Add(unit => battleAttributes.Contains(unit.BattleAttribute));
            }

            // Rarities work the same way: any chosen rarity matches, and none chosen adds no
            // condition.
            if (0 < rarities.Count)
            {
                whereConditions.Add(unit => rarities.Contains(unit.Rarity));
            }

            // The remove-button row (no unit) passes every filter. Any other row must pass all the collected
            // conditions, which AND together; with none collected, All returns true and every row
            // passes.
            return data =>
            {
                // A row of any other type leaves unitData null and makes the next line throw.
                var unitData = data as WrapUnitListViewData;
                if (unitData.UsingSituation == WrapUnitListViewData.UsingSituationEnum.RemoveButton)
                {
                    return true;
                }

                return whereConditions.All(cond => cond(unitData.Unit));
            };
        }

        // ソート設定
        /// <summary>
        /// ソート
        /// </summary>
        /// <param name="sortType"></param>
        public void ApplySort(PlayerDataSortType sortType)
        {
            // Stores the sort type on every row, including the remove-button row, before
            // installing the sort.
            foreach (var allIcon in _listBody.AllIcons)
            {
                ((WrapUnitListViewData)allIcon).SortType = sortType;
            }

            // Replaces the sort callbacks with a single function for `sortType`.
            _listBody.SetSortCalback(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>
            {
                GetSortFunctionBySortType(sortType)
            });
        }

        /// <summary>
        /// 隊列ソート
        /// </summary>
        /// <param name="sortType"></param>
        /// <param name="extraHighPiroritySort"></param>
        public void ApplySort(PlayerDataSortType sortType,
            Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> extraHighPiroritySort)
        {
            // Installs the type-based sort followed by the extra function. Unlike the
            // single-argument overload, it does not store `SortType` on the rows.
            _listBody.SetSortCalback(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>
            {
                GetSortFunctionBySortType(sortType),
                extraHighPiroritySort
            });
        }

        /// <summary>
        /// アビリティ使用可能
        /// </summary>
        /// <param name="isShow"></param>
        public void ApplyShowAbility(bool isShow)
        {
            // Every row, including the remove-button row, gets `IsShowAbility` set to the negation
            // of `isShow`.
            foreach (var allIcon in _listBody.AllIcons)
            {
                ((WrapUnitListViewData)allIcon).IsShowAbility = !isShow;
            }
        }

        /// <summary>
        /// ソート一括
        /// </summary>
        /// <param name="sortType"></param>
        public void ApplyMutipleSort(params PlayerDataSortType[] sortType)
        {
            // The `Select` is lazy, so `GetSortFunctionBySortType` runs each time the sequence is
            // enumerated, in the order of `sortType`.
            ApplyMutipleSort(sortType.Select(s => GetSortFunctionBySortType(s)));
        }

        /// <summary>
        /// 優先ソート一括
        /// </summary>
        /// <param name="sortType"></param>
        /// <param name="extraHighPiroritySort"></param>
        public void ApplyMutipleSort(PlayerDataSortType[] sortType,
            Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> extraHighPiroritySort)
        {
            // Materialised with `ToList` so the extra function can be appended after all the
            // type-based sorts.
            var sortFunctions = sortType.Select(s => GetSortFunctionBySortType(s)).ToList();
            sortFunctions.AddRange(new List<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>>
            {
                extraHighPiroritySort
            });
            _listBody.SetSortCalback(sortFunctions);
        }

        /// <summary>
        /// ソート一時
        /// </summary>
        /// <param name="sortCallbacks"></param>
        public void ApplyMutipleSort(
            IEnumerable<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>> sortCallbacks)
        {
            // Passes the caller's sequence as is, in the order given, to `_listBody`.
            _listBody.SetSortCalback(sortCallbacks);
        }

        /// <summary>
        /// ソート関数取得
        /// </summary>
        /// <param name="sortType"></param>
        /// <returns></returns>
        public Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>> GetSortFunctionBySortType(
            PlayerDataSortType sortType)
        {
            // Each key maps a row to a comparable value. A row with no unit gets `int.MinValue`
            // for ascending types and `int.MaxValue` for descending ones, so it comes first either
            // way.
            Func<WrapUnitListViewData, IComparable> sorter = null;
            switch (sortType)
            {
                case PlayerDataSortType.LevelAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.Level.Value;
                    break;
                case PlayerDataSortType.LevelDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Level.Value;
                    break;
                case PlayerDataSortType.DateAsc:
                    // The dates work the same way: 1900-01-01 sorts first ascending and 2099-12-31
                    // sorts first descending, unless a unit's `CreatedAt` lies beyond them.
                    sorter = d => d.Unit == null ? new DateTime(1900, 1, 1) : d.Unit.CreatedAt;
                    break;
                case PlayerDataSortType.DateDesc:
                    sorter = d => d.Unit == null ? new DateTime(2099, 12, 31) : d.Unit.CreatedAt;
                    break;
                case PlayerDataSortType.UncapCountAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.UncapCount.Value;
                    break;
                case PlayerDataSortType.UncapCountDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.UncapCount.Value;
                    break;
                case PlayerDataSortType.TotalPowerAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.TotalPower().Value;
                    break;
                case PlayerDataSortType.TotalPowerDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.TotalPower().Value;
                    break;
                case PlayerDataSortType.HpAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.HitPoint.Value;
                    break;
                case PlayerDataSortType.HpDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.HitPoint.Value;
                    break;
                case PlayerDataSortType.AttackAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.Attack.Value;
                    break;
                case PlayerDataSortType.AttackDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Attack.Value;
                    break;
                case PlayerDataSortType.DefenceAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.Defense.Value;
                    break;
                case PlayerDataSortType.DefenceDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Defense.Value;
                    break;
                case PlayerDataSortType.ActivityAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.Activity.Value;
                    break;
                case PlayerDataSortType.ActivityDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Activity.Value;
                    break;
                case PlayerDataSortType.NameAsc:
                    // An empty string orders before any non-empty name, so the row without a unit
                    // comes first here.
                    sorter = d => d.Unit != null ? d.Unit.UnitName : "";
                    break;
                case PlayerDataSortType.RarityAsc:
                    sorter = d => d.Unit == null ? int.MinValue : (int)d.Unit.Rarity;
                    break;
                case PlayerDataSortType.RarityDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : (int)d.Unit.Rarity;
                    break;
                case PlayerDataSortType.FriendshipAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.Friendship;
                    break;
                case PlayerDataSortType.FriendshipDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Friendship;
                    break;
                case PlayerDataSortType.IdAsc:
                    sorter = d => d.Unit == null ? int.MinValue : d.Unit.UnitId.Value;
                    break;
                case PlayerDataSortType.IdDesc:
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.UnitId.Value;
                    break;
                case PlayerDataSortType.BattleAttribute:
                    // The attribute order comes from `GetCustomBattleAttributeNumber`.
                    // `int.MinValue` puts the row without a unit ahead of COMMON, which maps to 0.
                    sorter = d => d.Unit == null ? int.MinValue : GetCustomBattleAttributeNumber(d.Unit.BattleAttribute);
                    break;
                case PlayerDataSortType.SpecifiedUnitDesc:
                    // The key is a bool. Since the type name ends in "Desc", true sorts before
                    // false, so units added with `SetspecifiedUnit` come first.
                    sorter = d => specifiedUnitList.Any(id => id == d.Unit.UnitId.Value);
                    break;
                default:
                    // Unlisted types sort by level. With ascending order, the `int.MaxValue` key
                    // places a row without a unit last.
                    sorter = d => d.Unit == null ? int.MaxValue : d.Unit.Level.Value;
                    break;
            }

            // The direction comes from the enum name. For example, `RarityDesc` uses
            // `OrderByDescending`, while `BattleAttribute` and `NameAsc` use `OrderBy`.
            if (sortType.ToString().EndsWith("Desc"))
            {
                return list => list.OrderByDescending(data => sorter((WrapUnitListViewData)data));
            }
            else
            {
                return list => list.OrderBy(data => sorter((WrapUnitListViewData)data));
            }
        }

        /// <summary>
        /// シーン内で他のフレームのモデルを使用したいタイミングで実行するメソッド
        /// </summary>
        protected override Task OnDeployInherit()
        {
            // Without a `PartyPageModel` in the scene, no event is bound and the task still
            // completes.
            var model = SceneModel.FindModel<PartyPageModel>();
            if (null == model)
            {
                return Task.CompletedTask;
            }
            // モデルとのイベントのバインドを行う
            model.OnUnitAccessoryChanged
                .Subscribe(unit =>
                {
                    // Each accessory change runs `ResetData` on the matching row. `AddTo(this)`
                    // ties the subscription to this component's lifetime.
                    ResetData(unit);
                })
                .AddTo(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 属性ソート用の並び順を取得
        /// </summary>
        /// <param name="inputAttribute">ユニット属性値</param>
        /// <returns>ソート基準値</returns>
        private int GetCustomBattleAttributeNumber(BattleAttribute inputAttribute)
        {
            // A fixed attribute order for sorting: FIRE 1, WATER 2, WIND 3, EARTH 4, DARK 5, LIGHT
            // 6, and COMMON or anything else 0.
            switch (inputAttribute)
            {
                case BattleAttribute.FIRE:
                    return 1;
                case BattleAttribute.WATER:
                    return 2;
                case BattleAttribute.WIND:
                    return 3;
                case BattleAttribute.EARTH:
                    return 4;
                case BattleAttribute.DARK:
                    return 5;
                case BattleAttribute.LIGHT:
                    return 6;
                case BattleAttribute.COMMON:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 任意のキャラを絞り込む
        /// </summary>
        /// <param name="unitID"></param>
        public void SetspecifiedUnit(long unitID)
        {
            // Stores a `UnitId`, which the `SpecifiedUnitDesc` key compares against each row's
            // `UnitId`. Adding an id twice does not change the result, and nothing shown here
            // removes ids.
            specifiedUnitList.Add(unitID);
        }
    }
}
