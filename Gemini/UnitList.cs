/*
 * Keeps a selectable list of unit icons, plus an optional "remove" icon, and filters and sorts
 * them for the player. AddIcon registers each unit both in the full unit list and in the list body
 * under its PlayerUnitId string, and that key is how the other methods find, select, show or hide
 * icons. ApplyFilter builds the filtered set and asks the list body to re-show only the matching
 * icons. ApplySort reorders the list body from the full unit list. GetFirstUnit reads the head of
 * whatever set the last filter or sort produced.
 */
namespace Gemini
{
	using GeServerAgent.Model.Entity.Define;
	using GeServerAgent.Model.Entity.ViewModel.Unit;
	using GeServerAgent.Model.Service;
	using GeServerAgent.Security;
	using static GeServerAgent.ServerProvider.Model;
	using Gemini.Resource.Cache;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// ユニット選択リスト
	/// </summary>
	public class UnitList : ListBase, IFilterableList
	{
		/// <summary>
		/// 解除アイコンKEY
		/// </summary>
		private const string removeKey = "remove";

		/// <summary>
		/// 解除アイコン
		/// </summary>
		private RemoveIcon _removeIcon;

		/// <summary>
		/// 該当リストが空の時の表示名
		/// </summary>
		public override string DefaultEmptyText { get { return "表示可能なユニットがありません"; } }

		/// <summary>
		/// ユニット
		/// </summary>
		private List<UnitEntity> _units = new List<UnitEntity>();

		/// <summary>
		/// 現在のユニットデータ
		/// </summary>
		public List<UnitEntity> _currentUnits = new List<UnitEntity>();

		/// <summary>
		/// 解除アイコンを追加する
		/// </summary>
		public RemoveIcon AddRemoveIcon()
		{
			// 既に生成済みであれば返す
			if (null != _removeIcon)
			{
				// Repeated calls return the same icon, so the "remove" key is only registered once
				// per list lifetime; OnClear drops the reference so the next call builds a new
				// one.
				return _removeIcon;
			}

			// Prefabの生成
			_removeIcon = Instantiate(SingletonMonoBehaviour<ListPrefabCache>.Instance.RemoveIconPrefab, transform);

			// 初期化
			this._removeIcon.Initialize();

			// アイコンを登録
			_listBody.Add(removeKey, _removeIcon);

			return _removeIcon;
		}

		/// <summary>
		/// Unitのアイコンを追加
		/// </summary>
		public UnitIcon AddIcon(UnitEntity unit, bool refresh = true, UnitAbilityIconFadeMode fadeMode = UnitAbilityIconFadeMode.Fade)
		{
			// The same unit added twice would be registered twice under one PlayerUnitId key, so
			// callers add each unit once.
			var iconView = UnitIcon.GetInstance(unit, refresh, true);
			iconView.SetUnitAbilityFadeMode(fadeMode);

			// ユニットを登録
			_units.Add(unit);
			// The key is the decimal string of PlayerUnitId, e.g. 12345 becomes "12345"; FindIcon,
			// Select, Unselect and GetSelectedKeys all depend on this exact format.
			_listBody.Add(unit.PlayerUnitId.ToString(), iconView);

			// 初期のリストを作成
			_currentUnits = _units;

			// After this, _currentUnits refers to the same list object as _units, so later AddIcon
			// calls and OnClear's Clear also show up through _currentUnits until ApplyFilter or
			// ApplySort assigns it a new list.
			return iconView;
		}

		/// <summary>
		/// プレイヤーユニットIDからアイコンを探す
		/// </summary>
		public UnitIcon FindIcon(long playerUnitId)
		{
			// Uses the same string key that AddIcon registered.
			var icon = _listBody.Find(playerUnitId.ToString());
			if (null != icon)
			{
				// Gives null for a key that holds a non-UnitIcon, such as the remove icon.
				return icon as UnitIcon;
			}

			return null;
		}

		/// <summary>
		/// クリアした際の追加処理
		/// </summary>
		protected override void OnClear()
		{
			// ユニットの情報をクリア
			_units.Clear();

			// 解除アイコンもクリア
			this._removeIcon = null;
		}

		/// <summary>
		/// プレイヤーユニットIDでアイコンを選択する
		/// </summary>
		public UnitIcon Select(long playerUnitId)
		{
			// Converts the id to the registration key and casts the base class's result back to
			// UnitIcon.
			return Select(playerUnitId.ToString()) as UnitIcon;
		}

		/// <summary>
		/// プレイヤーユニットIDでアイコンの選択を解除する
		/// </summary>
		public void Unselect(long playerUnitId)
		{
			// Same key conversion as Select, delegated to the base class.
			Unselect(playerUnitId.ToString());
		}

		/// <summary>
		/// 選択されているユニットのアイコンKEYを取得
		/// </summary>
		/// <returns></returns>
		public List<long> GetSelectedKeys()
		{
			// Selected keys are parsed back to longs because icons were registered under
			// PlayerUnitId strings.
			return _listBody.SelectedIconKeys.Select(key => long.Parse(key)).ToList();
		}

		/// <summary>
		/// フィルタの適用
		/// </summary>
		public void ApplyFilter(List<PlayerDataFilterType> filterTypes)
		{
			// Attributes and rarities are gathered first and turned into one condition each after
			// the loop, so several choices in the same group combine with OR.
			var battleAttributes = new List<BattleAttribute>();
			var rarities = new List<Rarity>();
			var unitIDs = new List<long>();
			// Every condition in this list must hold, so groups combine with AND: Fire + Water +
			// SSR keeps units that are Fire or Water and also SSR.
			var unitConditions = new List<System.Func<UnitEntity, bool>>();

			// 選択されているフィルタの条件
			foreach (var filterType in filterTypes)
			{
				switch (filterType)
				{
					case PlayerDataFilterType.Fire:
						{
							battleAttributes.Add(BattleAttribute.Fire);
						}
						break;
					case PlayerDataFilterType.Wind:
						{
							battleAttributes.Add(BattleAttribute.Wind);
						}
						break;
					case PlayerDataFilterType.Earth:
						{
							battleAttributes.Add(BattleAttribute.Earth);
						}
						break;
					case PlayerDataFilterType.Water:
						{
							battleAttributes.Add(BattleAttribute.Water);
						}
						break;
					case PlayerDataFilterType.Light:
						{
							battleAttributes.Add(BattleAttribute.Light);
						}
						break;
					case PlayerDataFilterType.Dark:
						{
							battleAttributes.Add(BattleAttribute.Dark);
						}
						break;
					case PlayerDataFilterType.UR:
						{
							rarities.Add(Rarity.UR);
						}
						break;
					case PlayerDataFilterType.SSR:
						{
							rarities.Add(Rarity.SSR);
						}
						break;
					case PlayerDataFilterType.SR:
						{
							rarities.Add(Rarity.SR);
						}
						break;
					case PlayerDataFilterType.R:
						{
							rarities.Add(Rarity.R);
						}
						break;
					case PlayerDataFilterType.MaxFriendship:
						{
							// This and NotMaxFriendship are opposites, so choosing both leaves no
							// unit.
							unitConditions.Add((unit)=>unit.Friendship >= unit.MaxFriendship);
						}
						break;
					case PlayerDataFilterType.NotMaxFriendship:
						{
							unitConditions.Add((unit) => unit.Friendship < unit.MaxFriendship);
						}
						break;
					case PlayerDataFilterType.HasAccessory:
						{
							// A unit counts as having accessories only when every slot is filled:
							// with SlotCount 3 and 2 accessories it fails here and passes
							// HasNotAccessory.
							unitConditions.Add(unit => unit.Accessories.Count >= unit.SlotCount);
						}
						break;
					case PlayerDataFilterType.HasNotAccessory:
						{
							unitConditions.Add(unit => unit.Accessories.Count < unit.SlotCount);
						}
						break;
					case PlayerDataFilterType.Locked:
						{
							unitConditions.Add(unit => unit.IsLock);
						}
						break;
					case PlayerDataFilterType.NotLocked:
						{
							unitConditions.Add(unit => !unit.IsLock);
						}
						break;
					case PlayerDataFilterType.ExploringTreasureBox:
						{
							unitConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.HasTreasureBox));
						}
						break;
					case PlayerDataFilterType.ExploringTreasureMine:
						{
							unitConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.HasMine));
						}
						break;
					case PlayerDataFilterType.ExploringTreasureTake:
						{
							unitConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.HasTake));
						}
						break;
					case PlayerDataFilterType.ExploringTreasureFruit:
						{
							unitConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.HasFruit));
						}
						break;
					case PlayerDataFilterType.ExploringTreasureExtract:
						{
							unitConditions.Add(unit => unit.HasTreasureAbility(BattleMapTreasureType.HasExtract));
						}
						break;
					case PlayerDataFilterType.ExploringFly:
						{
							unitConditions.Add(unit => unit.HasBlockadeAbility(BattleMapBlockadeType.HasFly));
						}
						break;
					case PlayerDataFilterType.ExploringDamage:
						{
							unitConditions.Add(unit => unit.HasBlockadeAbility(BattleMapBlockadeType.HasDamage));
						}
						break;
					case PlayerDataFilterType.ExpeditionBonus:
						{
							// 編成中の遠征ボーナス対象外ユニットを除く
							var noBonusUnitList = ExpeditionService.Instance.GetAllExpditionSquad().Where(unit => !unit.IsBonus && !ExpeditionService.Instance.IsDailyBonusUnit(unit)).Select(x => x.UnitId).ToList();
							// Takes every unit id known to the server model and then, below,
							// removes the ids that appear in an expedition squad entry that is
							// neither a bonus nor a daily-bonus unit.
							var unitlist = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits().Select(x => (long)x.UnitId).ToList();
							unitlist.AddRange(unitlist);
							unitlist.Distinct();
							unitlist.RemoveAll((unitId) => noBonusUnitList.Contains(unitId));
							unitIDs.AddRange(unitlist);
							// Matches on UnitId, the unit type, not PlayerUnitId, so every owned
							// copy of a qualifying unit passes.
							unitConditions.Add((unit) => unitIDs.Contains(unit.UnitId));
						}
						break;
					// These filter types add no condition, so choosing only them leaves every unit
					// visible.
					case PlayerDataFilterType.Neckless:
						break;
					case PlayerDataFilterType.Earrings:
						break;
					case PlayerDataFilterType.Bracelet:
						break;
					case PlayerDataFilterType.FingerRing:
						break;
					case PlayerDataFilterType.HairOrnament:
						break;
					case PlayerDataFilterType.Weapon:
						break;
					case PlayerDataFilterType.FriendshipPoint150:
						break;
					case PlayerDataFilterType.FriendshipPoint100:
						break;
					case PlayerDataFilterType.FriendshipLimit150:
						break;
					case PlayerDataFilterType.Organized:
						break;
					case PlayerDataFilterType.NotOrganized:
						break;
					case PlayerDataFilterType.Enhanced:
						break;
					case PlayerDataFilterType.NotEnhanced:
						break;
					case PlayerDataFilterType.Equiped:
						break;
					case PlayerDataFilterType.NotEquiped:
						break;
					case PlayerDataFilterType.HasUnit:
						break;
					case PlayerDataFilterType.NotHasUnit:
						break;
				}
			}

			// Added only when at least one attribute was chosen; an empty list would otherwise
			// match no unit.
			if (0 < battleAttributes.Count)
			{
				unitConditions.Add((unit)=>battleAttributes.Contains(unit.BattleAttribute));
			}

			// Same rule as attributes: no chosen rarity means rarity does not restrict.
			if (0 < rarities.Count)
			{
				unitConditions.Add((unit) => rarities.Contains(unit.Rarity));
			}


			// Filtering always starts from the full unit list, so a new filter replaces the
			// previous one instead of narrowing it.
			IEnumerable<UnitEntity> unitToFilter = _units;
			if(0 < unitConditions.Count)
            {
				foreach(var condition in unitConditions)
                {
					// Where is deferred, so the chain holds one predicate per condition and runs
					// only when the result is enumerated below.
					unitToFilter = unitToFilter.Where(condition);
                }
			}

			// With no conditions this is a new list holding every unit in its current order.
			var filtered = unitToFilter.ToList();
			// _currentUnits gets its own list, so it is no longer the same object as _units.
			_currentUnits = unitToFilter.ToList();

			// アイコンを一度非表示にし、選択できるものだけを再度表示する
			_listBody.FilterIcons(() =>
			{
				// The callback returns how many icons it made visible, counting the remove icon as
				// well.
				var activeIconCount = 0;

				// 解除アイコンは常に表示する
				if (_removeIcon != null)
				{
					// The remove icon stays visible whatever the filter, so the player can always
					// clear the selection.
					_listBody.Find(removeKey)?.gameObject.SetActive(true);
					++activeIconCount;
				}

				foreach (var unit in filtered)
				{
					// Icons are found through the PlayerUnitId key registered in AddIcon.
					FindIcon(unit.PlayerUnitId).gameObject.SetActive(true);
					++activeIconCount;
				}

				// メインのアイコンの数
				return activeIconCount;
			});
		}

		/// <summary>
		/// ソートの適用
		/// </summary>
		public async Task ApplySort(PlayerDataSortType sortType)
		{
			// Both the full and the current list are reordered with the same key. OrderBy is
			// stable, so ties keep the order from the previous sort; a sort type not listed here
			// leaves both lists unchanged, but the icons are still reordered below.
			switch (sortType)
			{
				case PlayerDataSortType.LevelAsc:
					{
						_units = _units.OrderBy(unit => unit.Level).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.Level).ToList();
					}
					break;
				case PlayerDataSortType.LevelDesc:
					{
						_units = _units.OrderByDescending(unit => unit.Level).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.Level).ToList();
					}
					break;
				case PlayerDataSortType.DateAsc:
					{
						_units = _units.OrderBy(unit => unit.CreatedAt).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.CreatedAt).ToList();
					}
					break;
				case PlayerDataSortType.DateDesc:
					{
						_units = _units.OrderByDescending(unit => unit.CreatedAt).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.CreatedAt).ToList();
					}
					break;
				case PlayerDataSortType.UncapCountAsc:
					{
						_units = _units.OrderBy(unit => unit.UncapCount).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.UncapCount).ToList();
					}
					break;
				case PlayerDataSortType.UncapCountDesc:
					{
						_units = _units.OrderByDescending(unit => unit.UncapCount).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.UncapCount).ToList();
					}
					break;
				case PlayerDataSortType.TotalPowerAsc:
					{
						_units = _units.OrderBy(unit => unit.TotalPower()).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.TotalPower()).ToList();
					}
					break;
				case PlayerDataSortType.TotalPowerDesc:
					{
						_units = _units.OrderByDescending(unit => unit.TotalPower()).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.TotalPower()).ToList();
					}
					break;
				case PlayerDataSortType.HpAsc:
					{
						_units = _units.OrderBy(unit => unit.HitPoint).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.HitPoint).ToList();
					}
					break;
				case PlayerDataSortType.HpDesc:
					{
						_units = _units.OrderByDescending(unit => unit.HitPoint).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.HitPoint).ToList();
					}
					break;
				case PlayerDataSortType.AttackAsc:
					{
						_units = _units.OrderBy(unit => unit.Attack).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.Attack).ToList();
					}
					break;
				case PlayerDataSortType.AttackDesc:
					{
						_units = _units.OrderByDescending(unit => unit.Attack).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.Attack).ToList();
					}
					break;
				case PlayerDataSortType.DefenceAsc:
					{
						_units = _units.OrderBy(unit => unit.Defense).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.Defense).ToList();
					}
					break;
				case PlayerDataSortType.DefenceDesc:
					{
						_units = _units.OrderByDescending(unit => unit.Defense).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.Defense).ToList();
					}
					break;
				case PlayerDataSortType.ActivityAsc:
					{
						_units = _units.OrderBy(unit => unit.Activity).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.Activity).ToList();
					}
					break;
				case PlayerDataSortType.ActivityDesc:
					{
						_units = _units.OrderByDescending(unit => unit.Activity).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.Activity).ToList();
					}
					break;
				case PlayerDataSortType.NameAsc:
					{
						// Only an ascending name order is handled; there is no descending name
						// case.
						_units = _units.OrderBy(unit => unit.UnitName).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.UnitName).ToList();
					}
					break;
				case PlayerDataSortType.RarityAsc:
					{
						_units = _units.OrderBy(unit => unit.Rarity).ToList();
						_currentUnits = _currentUnits.OrderBy(unit => unit.Rarity).ToList();
					}
					break;
				case PlayerDataSortType.RarityDesc:
					{
						_units = _units.OrderByDescending(unit => unit.Rarity).ToList();
						_currentUnits = _currentUnits.OrderByDescending(unit => unit.Rarity).ToList();
					}
					break;
			}

			// キー情報を変わわせる
			var keys = _units.Select(unit => unit.PrimaryKey).ToList();
			// The order sent to the list body comes from the full unit list, so hidden icons are
			// also placed in sorted order and keep it when a later filter shows them.
			if (_removeIcon != null)
			{
				// Putting the remove key first keeps the remove icon at the head of the list after
				// every sort.
				keys.Insert(0, removeKey);
			}

			// Awaited so that callers continue only after the list body has finished applying the
			// new order.
			await _listBody.SortByNewKeys(keys);
		}

		public UnitEntity GetFirstUnit()
        {
			// Returns null on an empty or missing current list instead of throwing.
			if(_currentUnits == null || _currentUnits.Count == 0)
            {
				return null;
            }

			// Gives the first unit of the latest filtered or sorted set, e.g. the highest-level
			// visible unit after LevelDesc.
			return _currentUnits[0];
        }

	}
}
