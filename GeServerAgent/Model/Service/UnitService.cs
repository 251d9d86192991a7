using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.Unit;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's units and the unit masters.
    ///
    /// Masters: unit (unit_id, name, rarity, attribute, hp, attack, defense, speed, exp_table_type,
    /// good_activity_type, good_medal_type, favorite_gift_item_type, two_for_one, is_event),
    /// unit_exp (exp_table_type, level, exp at which the level begins), unit_uncap (rarity,
    /// uncap_count, max_level, slot_count, variation_number, gold, item_id, item_quantity),
    /// unit_material (rarity, exp, money, sell_price), friendship_bonus, hq_facility and
    /// hq_facility_spec (the temples' bonus), unit_profile,
    /// unit_voice, unit_body_touch, monster; a gift is an item whose master names a gift_type.
    /// Player sections: units (player_unit_id, unit_id, level, exp, uncap_count,
    /// burst_medal_level, is_lock, is_unevolution_sd_display, hp_plus, attack_plus, defense_plus,
    /// activity_plus, created_at), friendships (unit_id, point), support_units (party_number,
    /// player_unit_id), squads and guest_squads (player_unit_ids), expedition_units (player_unit_id,
    /// unit_id); the player's favorite_unit_id,
    /// favorite_variation_number.
    /// </summary>
    public partial class UnitService
    {
        public static UnitService Instance { get; } = new UnitService();

        /// <summary>Friendship a unit reaches before its limit is opened, and after.</summary>
        public const int FriendshipPointLimit = 10000;
        public const int OpenedFriendshipPointLimit = 15000;

        /// <summary>The uncap count from which a unit counts as evolved.</summary>
        public const int EvolutionUncapCount = 4;

        /// <summary>A unit of the picture book and when the player first had it.</summary>
        public class UnitDataForJudgeIsNew
        {
            public long UnitId { get; set; }
            public DateTime CreatedAt { get; set; }
        }

        static PlayerDataService Player => PlayerDataService.Instance;

        internal static DataRecord FindMasterUnit(long unitId)
        {
            return MasterData.GetRows("unit").FirstOrDefault(r => r.GetLong("unit_id") == unitId);
        }

        static DataRecord FindPlayerUnit(long playerUnitId)
        {
            return Player.GetSection("units").FirstOrDefault(r => r.GetLong("player_unit_id") == playerUnitId);
        }

        /// <summary>The unit_uncap row of a rarity at an uncap count; null past the last one.</summary>
        internal static DataRecord FindUncap(Rarity rarity, int uncapCount)
        {
            return MasterData.GetRows("unit_uncap").FirstOrDefault(r => r.GetEnum<Rarity>("rarity") == rarity && r.GetInt("uncap_count") == uncapCount);
        }

        /// <summary>The status of a unit at a level: the master's base, 5% more for each level past the first.</summary>
        internal static int StatusAtLevel(int baseValue, int level)
        {
            return baseValue * (100 + 5 * (Math.Max(level, 1) - 1)) / 100;
        }

        public UnitEntity GetUnit(long playerUnitId)
        {
            var row = FindPlayerUnit(playerUnitId);
            return row == null ? null : MakePlayerUnit(row);
        }

        public List<UnitEntity> GetAllUnits()
        {
            return Player.GetSection("units").Select(MakePlayerUnit).Where(u => u != null).ToList();
        }

        public List<UnitEntity> GetUnitsByUnitId(long unitId)
        {
            return GetAllUnits().Where(u => u.UnitId == unitId).ToList();
        }

        /// <summary>
        /// A unit as the master gives it, at level 1 and not the player's: unitRank names the look
        /// (variation; 0 for the first), memoryRank the burst medal level.
        /// </summary>
        public UnitEntity CreateEmptyUnitEntity(long unitId, int unitRank = 0, int memoryRank = 1)
        {
            var unit = MakeUnit(unitId, 1, 0, 0);
            if (unit == null)
            {
                return null;
            }
            unit.Owner = UnitConfig.UnitOwner.Guest;
            if (unitRank > 0)
            {
                unit.VariationNumber = unitRank;
            }
            unit.BurstMedalLevel = memoryRank;
            return unit;
        }

        public IEnumerable<UnitEntity> CreateEmptyUnitListForWrapUnitList(IEnumerable<long> unitIds)
        {
            return unitIds.Select(id => CreateEmptyUnitEntity(id)).Where(u => u != null).ToList();
        }

        /// <summary>The same unit at another level (its status and experience span follow the level).</summary>
        public UnitEntity MakeUnitEntity(UnitEntity from, int level)
        {
            var unit = MakeUnit(from.UnitId, level, from.UncapCount, 0);
            unit.PlayerUnitId = from.PlayerUnitId.Value;
            unit.Owner = from.Owner;
            unit.Exp = Math.Max(from.Exp, unit.CurrentLevelInitialExp);
            unit.BurstMedalLevel = from.BurstMedalLevel.Value;
            unit.statusRaising = from.statusRaising;
            unit.HitPoint += from.statusRaising.HitPointPlus;
            unit.Attack += from.statusRaising.AttackPlus;
            unit.Defense += from.statusRaising.DefensePlus;
            unit.Activity += from.statusRaising.ActivityPlus;
            unit.Accessories = from.Accessories;
            unit.IsLock = from.IsLock;
            unit.CreatedAt = from.CreatedAt;
            return unit;
        }

        UnitEntity MakeUnit(long unitId, int level, int uncapCount, long exp)
        {
            var master = FindMasterUnit(unitId);
            if (master == null)
            {
                return null;
            }
            var unit = new UnitEntity
            {
                UnitId = unitId,
                Owner = UnitConfig.UnitOwner.Own,
                UnitName = master.GetString("name"),
                Rarity = master.GetEnum<Rarity>("rarity"),
                BattleAttribute = master.GetEnum<BattleAttribute>("attribute"),
                GoodActivityType = master.GetEnum<UnitActivityType>("good_activity_type"),
                GoodMedalType = master.GetEnum<BattleMedalType>("good_medal_type"),
                FavoliteGiftItemType = master.GetEnum<UnitGiftItemType>("favorite_gift_item_type"),
                ExpTableType = master.GetInt("exp_table_type"),
                IsTwoForOne = master.GetBool("two_for_one"),
                Level = level,
                Exp = exp,
                UncapCount = uncapCount,
                HitPoint = StatusAtLevel(master.GetInt("hp"), level),
                Attack = StatusAtLevel(master.GetInt("attack"), level),
                Defense = StatusAtLevel(master.GetInt("defense"), level),
                Activity = StatusAtLevel(master.GetInt("speed"), level),
            };
            var uncap = FindUncap(unit.Rarity, uncapCount);
            unit.MaxLevel = uncap?.GetInt("max_level") ?? level;
            unit.SlotCount = uncap?.GetInt("slot_count") ?? 0;
            unit.VariationNumber = uncap?.GetInt("variation_number") ?? 1;
            unit.CurrentLevelInitialExp = EnhanceUnitService.Instance.GetNecessaryExp(level, unit.ExpTableType);
            unit.NextLevelInitialExp = EnhanceUnitService.Instance.GetNecessaryExp(level + 1, unit.ExpTableType);
            unit.Friendship = GetFriendshipPoint(unitId);
            unit.MaxFriendship = GetFriendshipPointLimit(unitId);
            unit.UsableSkillMedals = MedalService.Instance.GetSkillMedalsByUnitId(unitId);
            return unit;
        }

        UnitEntity MakePlayerUnit(DataRecord row)
        {
            var unit = MakeUnit(row.GetLong("unit_id"), row.GetInt("level"), row.GetInt("uncap_count"), row.GetLong("exp"));
            if (unit == null)
            {
                return null;
            }
            unit.PlayerUnitId = row.GetLong("player_unit_id");
            unit.PlayerId = Player.Core.GetLong("player_id");
            unit.BurstMedalLevel = row.GetInt("burst_medal_level");
            unit.IsLock = row.GetBool("is_lock");
            unit.IsUnevolutionSDDisplay = row.GetBool("is_unevolution_sd_display");
            unit.CreatedAt = row.GetDate("created_at") ?? DateTime.MinValue;
            var expedition = Player.GetSection("expedition_units");
            unit.isExpeditionForPlayerUnit = expedition.Any(r => r.GetLong("player_unit_id") == unit.PlayerUnitId.Value);
            unit.existExpeditionForUnit = expedition.Any(r => r.GetLong("unit_id") == unit.UnitId.Value);
            unit.statusRaising = new UnitEntity.StatusRaisingEntity
            {
                HitPointPlus = row.GetInt("hp_plus"),
                AttackPlus = row.GetInt("attack_plus"),
                DefensePlus = row.GetInt("defense_plus"),
                ActivityPlus = row.GetInt("activity_plus"),
            };
            unit.HitPoint += unit.statusRaising.HitPointPlus;
            unit.Attack += unit.statusRaising.AttackPlus;
            unit.Defense += unit.statusRaising.DefensePlus;
            unit.Activity += unit.statusRaising.ActivityPlus;
            SetUnitAbilities(unit);
            return ReloadAccessories(unit);
        }

        /// <summary>
        /// The accessories the player unit has equipped, as the player's data now holds them, and
        /// the status they and the rest of GetUnitPlusValue add.
        /// </summary>
        public UnitEntity ReloadAccessories(UnitEntity unit)
        {
            unit.Accessories = AccessoryService.Instance.GetEquippedAccessories(unit.PlayerUnitId.Value);
            unit.PlusValue = GetUnitPlusValue(unit);
            return unit;
        }

        /// <summary>
        /// The unit's abilities that its uncap count has opened (master unit_ability), and the
        /// treasures and blockades their battle map effects (ability_spec treasure_type,
        /// blockade_type) let it handle.
        /// </summary>
        public void SetUnitAbilities(UnitEntity unit)
        {
            unit.UsableAbilities = MasterData.GetRows("unit_ability")
                .Where(r => r.GetLong("unit_id") == unit.UnitId && r.GetInt("uncap_count") <= unit.UncapCount)
                .Select(r => AbilityService.Instance.GetAbility(r.GetLong("ability_id")))
                .Where(a => a != null)
                .ToList();
            var abilityIds = unit.UsableAbilities.Select(a => a.AbilityId).ToList();
            var specs = MasterData.GetRows("ability_spec").Where(r => abilityIds.Contains(r.GetLong("ability_id"))).ToList();
            unit.TreasureAbilities = specs.Where(r => r.Has("treasure_type")).Select(r => r.GetEnum<BattleMapTreasureType>("treasure_type")).ToList();
            unit.BlockadeAbilities = specs.Where(r => r.Has("blockade_type")).Select(r => r.GetEnum<BattleMapBlockadeType>("blockade_type")).ToList();
        }

        public bool IsTwoForOneUnit(long? unitId)
        {
            var master = unitId.HasValue ? FindMasterUnit(unitId.Value) : null;
            return master != null && master.GetBool("two_for_one");
        }

        /// <summary>The master unit whose icon stands for the id, or null when the master lacks it.</summary>
        public UnitEntity FindIconResouce(long unitId)
        {
            return CreateEmptyUnitEntity(unitId);
        }

        /// <summary>Where a monster's image is anchored (master monster); centred when not listed.</summary>
        public ResourcePositionType GetMonsterResourcePositionType(long monsterId)
        {
            var row = MasterData.GetRows("monster").FirstOrDefault(r => r.GetLong("monster_id") == monsterId);
            return row == null ? ResourcePositionType.Center : row.GetEnum<ResourcePositionType>("resource_position_type");
        }

        /// <summary>The player's favorite unit (the highest copy of favorite_unit_id) in the look chosen for it.</summary>
        public UnitEntity GetFavoriteUnit()
        {
            var unitId = Player.Core.GetLong("favorite_unit_id");
            var unit = GetUnitsByUnitId(unitId).OrderByDescending(u => (int)u.UncapCount).ThenByDescending(u => (int)u.Level).FirstOrDefault()
                ?? CreateEmptyUnitEntity(unitId);
            if (unit != null && Player.Core.Has("favorite_variation_number"))
            {
                unit.VariationNumber = Player.Core.GetInt("favorite_variation_number");
            }
            return unit;
        }

        /// <summary>One unit for each kind the player owns (the copy with the highest uncap count), to choose a favorite from.</summary>
        public List<UnitEntity> GetSimpleUnitsForFavorite()
        {
            return GetAllUnits()
                .GroupBy(u => u.UnitId.Value)
                .Select(g => g.OrderByDescending(u => (int)u.UncapCount).ThenByDescending(u => (int)u.Level).First())
                .ToList();
        }

        public async Task ChangeFavorite(long unitId, int variationNumber, long homeUnitId)
        {
            await ApiClient.Post("unit/favorite", new Dictionary<string, string>
            {
                ["unit_id"] = unitId.ToString(),
                ["variation_number"] = variationNumber.ToString(),
                ["home_unit_id"] = homeUnitId.ToString(),
            });
        }

        public async Task LockUnit(long playerUnitId)
        {
            await PostLock(playerUnitId, true);
        }

        public async Task UnlockUnit(long playerUnitId)
        {
            await PostLock(playerUnitId, false);
        }

        static async Task PostLock(long playerUnitId, bool isLock)
        {
            await ApiClient.Post("unit/lock", new Dictionary<string, string>
            {
                ["player_unit_id"] = playerUnitId.ToString(),
                ["is_lock"] = isLock ? "1" : "0",
            });
        }

        /// <summary>Shows the unit's figure before its evolution (true) or as evolved (false).</summary>
        public async Task ChangeEvolutionSDDisplay(UnitEntity unit, bool isUnevolutionSDDisplay)
        {
            await ApiClient.Post("unit/sd_display", new Dictionary<string, string>
            {
                ["player_unit_id"] = unit.PlayerUnitId.Value.ToString(),
                ["is_unevolution_sd_display"] = isUnevolutionSDDisplay ? "1" : "0",
            });
            unit.IsUnevolutionSDDisplay = isUnevolutionSDDisplay;
        }

        public int GetFriendshipPoint(long unitId)
        {
            return Player.GetSection("friendships").Where(r => r.GetLong("unit_id") == unitId).Select(r => r.GetInt("point")).FirstOrDefault();
        }

        /// <summary>Friendship stops at 100% (10000), or at 150% once a copy of the unit is evolved and at its level cap.</summary>
        public int GetFriendshipPointLimit(long unitId)
        {
            return IsEvolutionAndLevelMaxUnit(unitId) ? OpenedFriendshipPointLimit : FriendshipPointLimit;
        }

        /// <summary>Whether the player owns a copy of the unit that is evolved and at its level cap.</summary>
        public bool IsEvolutionAndLevelMaxUnit(long unitId)
        {
            var master = FindMasterUnit(unitId);
            var rarity = master?.GetEnum<Rarity>("rarity") ?? Rarity.none;
            return Player.GetSection("units").Any(r => r.GetLong("unit_id") == unitId
                && r.GetInt("uncap_count") >= EvolutionUncapCount
                && r.GetInt("level") >= (FindUncap(rarity, r.GetInt("uncap_count"))?.GetInt("max_level") ?? int.MaxValue));
        }

        /// <summary>Whether the unit's friendship limit can still be opened to 150%: its rarity evolves and no copy has done it yet.</summary>
        public bool CanIncreaseFriendship150Pct(long unitId)
        {
            var master = FindMasterUnit(unitId);
            return master != null
                && FindUncap(master.GetEnum<Rarity>("rarity"), EvolutionUncapCount) != null
                && !IsEvolutionAndLevelMaxUnit(unitId);
        }

        /// <summary>Whether the item is a gift the player holds and the unit's friendship is below its limit.</summary>
        public bool CanGiftItem(long unitId, long itemId)
        {
            return MasterData.GetRows("item").Any(r => r.GetLong("item_id") == itemId && r.Has("gift_type"))
                && Player.GetSection("items").Any(r => r.GetLong("item_id") == itemId && r.GetInt("count") > 0)
                && GetFriendshipPoint(unitId) < GetFriendshipPointLimit(unitId);
        }

        public Task<UseFriendShipItemResultEntity> GiftItem(long unitId, long itemId, int quantity)
        {
            return PostGift("unit/gift", unitId, itemId, quantity);
        }

        /// <summary>The tutorial's gift: the same as GiftItem, counted as the tutorial's step.</summary>
        public Task<UseFriendShipItemResultEntity> GiftItemForTutorial(long unitId, long itemId, int quantity)
        {
            return PostGift("unit/gift_tutorial", unitId, itemId, quantity);
        }

        static async Task<UseFriendShipItemResultEntity> PostGift(string api, long unitId, long itemId, int quantity)
        {
            var data = await ApiClient.Post(api, new Dictionary<string, string>
            {
                ["unit_id"] = unitId.ToString(),
                ["item_id"] = itemId.ToString(),
                ["quantity"] = quantity.ToString(),
            });
            return new UseFriendShipItemResultEntity
            {
                ItemUsageState = (ItemUsageState)Enum.Parse(typeof(ItemUsageState), data.Value<string>("item_usage_state")),
                UseItemQuantity = data.Value<int>("use_item_quantity"),
                FreeGems = data.Value<int?>("free_gems"),
            };
        }

        /// <summary>What the player's own unit gains on top of its status: temples, friendship and equipped accessories.</summary>
        public UnitPlusValueEntity GetUnitPlusValue(UnitEntity unit)
        {
            var plus = GetUnitPlusValueFromFacility(unit.UnitId);
            plus.Add(GetUnitPlusValueFromFriendship(unit.UnitId));
            foreach (var accessory in unit.Accessories)
            {
                plus.Add(accessory.HitPoint, accessory.Attack, accessory.Defense, accessory.Activity);
            }
            return plus;
        }

        /// <summary>The bonus of the player's opened temples (player section head_quarter_places) to the unit.</summary>
        public UnitPlusValueEntity GetUnitPlusValueFromFacility(long unitId)
        {
            var places = Player.GetSection("head_quarter_places").Where(r => r.GetString("state") == "Opened").Select(r => new HeadQuarterPlaceEntity
            {
                FacilityId = r.Has("facility_id") ? r.GetLong("facility_id") : (long?)null,
                FacilityLevel = r.GetInt("facility_level"),
            });
            return GetUnitPlusValueFromTempleList(unitId, places);
        }

        /// <summary>
        /// The bonus that temples (facilities of type Temple in master hq_facility) give every
        /// unit at their levels: hp_bonus, attack_bonus, defence_bonus, activity_bonus of master
        /// hq_facility_spec.
        /// </summary>
        public UnitPlusValueEntity GetUnitPlusValueFromTempleList(long unitId, IEnumerable<HeadQuarterPlaceEntity> temples)
        {
            var plus = new UnitPlusValueEntity();
            foreach (var temple in temples.Where(t => t.FacilityId.HasValue))
            {
                var isTemple = MasterData.GetRows("hq_facility").Any(r => r.GetLong("facility_id") == temple.FacilityId.Value
                    && r.GetEnum<HeadQuarterFacilityType>("facility_type") == HeadQuarterFacilityType.Temple);
                var spec = MasterData.GetRows("hq_facility_spec").FirstOrDefault(r => r.GetLong("facility_id") == temple.FacilityId.Value && r.GetInt("level") == temple.FacilityLevel);
                if (isTemple && spec != null)
                {
                    plus.Add(spec.GetInt("hp_bonus"), spec.GetInt("attack_bonus"), spec.GetInt("defence_bonus"), spec.GetInt("activity_bonus"));
                }
            }
            return plus;
        }

        public UnitPlusValueEntity GetUnitPlusValueFromFriendship(long unitId)
        {
            return GetUnitPlusValueFromFriendship(unitId, GetFriendshipPoint(unitId));
        }

        /// <summary>The bonus of the highest friendship_bonus step the friendship has reached.</summary>
        public UnitPlusValueEntity GetUnitPlusValueFromFriendship(long unitId, int friendship)
        {
            var plus = new UnitPlusValueEntity();
            var row = MasterData.GetRows("friendship_bonus").Where(r => r.GetInt("point") <= friendship).OrderBy(r => r.GetInt("point")).LastOrDefault();
            if (row != null)
            {
                plus.Add(row.GetInt("hp"), row.GetInt("attack"), row.GetInt("defense"), row.GetInt("activity"));
            }
            return plus;
        }

        public UnitProfileEntity GetUnitProfile(long unitId)
        {
            var row = MasterData.GetRows("unit_profile").FirstOrDefault(r => r.GetLong("unit_id") == unitId);
            return row == null ? null : new UnitProfileEntity
            {
                UnitId = unitId,
                SelfIntroductionFirst = row.GetString("self_introduction"),
                Descriptions = (row.GetString("description") ?? string.Empty).Split('|').ToList(),
                Illustrator = row.GetString("illustrator"),
                VoiceActor = row.GetString("voice_actor"),
                VoiceActorR18 = row.GetString("voice_actor_r18"),
            };
        }

        /// <summary>The voice lines of the picture book (master unit_voice), in order.</summary>
        public List<UnitVoiceEntity> GetAllUnitVoices()
        {
            return MasterData.GetRows("unit_voice").Select(r => new UnitVoiceEntity
            {
                Id = r.GetLong("voice_id"),
                UnitId = r.GetLong("unit_id"),
                VoiceType = r.GetEnum<VoiceType>("voice_type"),
                FriendshipPoint = r.GetInt("friendship_point"),
            }).ToList();
        }

        /// <summary>The touch areas of the unit on the home screen, for the animated figure (1) or the still one (0).</summary>
        public List<UnitBodyTouchEntity> GetBodyTouchArea(long unitId, int isEmote)
        {
            return MasterData.GetRows("unit_body_touch")
                .Where(r => r.GetLong("unit_id") == unitId && r.GetInt("is_emote") == isEmote)
                .Select(r => new UnitBodyTouchEntity
                {
                    UnitId = unitId,
                    VoiceResourceId = r.GetString("voice_resource_id"),
                    EmoteFace = r.GetInt("emote_face"),
                    X = r.GetInt("x"),
                    Y = r.GetInt("y"),
                    W = r.GetInt("w"),
                    H = r.GetInt("h"),
                }).ToList();
        }

        /// <summary>The furthest uncap stage the player's copies of the unit have reached.</summary>
        public UnitUncapEntity GetAlbum(long unitId)
        {
            var best = GetUnitsByUnitId(unitId).OrderByDescending(u => (int)u.UncapCount).FirstOrDefault();
            return new UnitUncapEntity
            {
                UnitId = unitId,
                UncapCount = best?.UncapCount ?? 0,
                VariationNumber = best?.VariationNumber ?? 1,
            };
        }

        /// <summary>Each kind of unit the player owns and when the first copy came.</summary>
        public IEnumerable<UnitDataForJudgeIsNew> GetUnitAlbumDataForJudgeIsNew()
        {
            return Player.GetSection("units")
                .GroupBy(r => r.GetLong("unit_id"))
                .Select(g => new UnitDataForJudgeIsNew { UnitId = g.Key, CreatedAt = g.Min(r => r.GetDate("created_at") ?? DateTime.MinValue) })
                .ToList();
        }

        /// <summary>Every unit of the master for the picture book, each with its friendship.</summary>
        public List<UnitEntity> GetSimpleUnitsForPictureBook()
        {
            return MasterData.GetRows("unit").Select(r => CreateEmptyUnitEntity(r.GetLong("unit_id"))).ToList();
        }

        /// <summary>Every unit of the master: the player's furthest copy where one is owned, else the master's.</summary>
        public List<UnitEntity> GetUnitsForPictureBook()
        {
            var owned = GetSimpleUnitsForFavorite().ToDictionary(u => u.UnitId.Value);
            return MasterData.GetRows("unit").Select(r =>
            {
                UnitEntity unit;
                return owned.TryGetValue(r.GetLong("unit_id"), out unit) ? unit : CreateEmptyUnitEntity(r.GetLong("unit_id"));
            }).ToList();
        }

        /// <summary>Brings the unit's friendship and limit up to the player's data.</summary>
        public void UpdUnitFriendship(UnitEntity unit)
        {
            unit.Friendship = GetFriendshipPoint(unit.UnitId);
            unit.MaxFriendship = GetFriendshipPointLimit(unit.UnitId);
        }

        public List<UnitEntity> GetSupportUnits(int partyNumber)
        {
            return Player.GetSection("support_units")
                .Where(r => r.GetInt("party_number") == partyNumber)
                .Select(r => GetUnit(r.GetLong("player_unit_id")))
                .Where(u => u != null)
                .ToList();
        }

        /// <summary>The support units of the party the player has chosen (PartyService.ActivePartyNumber).</summary>
        public List<UnitEntity> GetActiveSupportUnits()
        {
            return GetSupportUnits(PartyService.Instance.ActivePartyNumber);
        }

        public async Task SaveSupportUnits(int partyNumber, HashSet<long> playerUnitIds)
        {
            await ApiClient.Post("unit/support/save", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(),
                ["player_unit_ids"] = string.Join(";", playerUnitIds),
            });
        }

        /// <summary>The parties with a squad (section squads) whose members include the player unit.</summary>
        public List<int> GetUnitBelongsPartyNumbers(long playerUnitId)
        {
            return Player.GetSection("squads")
                .Where(r => r.GetIds("player_unit_ids").Contains(playerUnitId))
                .Select(r => r.GetInt("party_number"))
                .Distinct()
                .ToList();
        }

        /// <summary>Whether the player owns another copy of the unit besides this one.</summary>
        public bool IsHavingUnit(long unitId, long playerUnitId)
        {
            return Player.GetSection("units").Any(r => r.GetLong("unit_id") == unitId && r.GetLong("player_unit_id") != playerUnitId);
        }

        /// <summary>
        /// A unit may be sold or used up as a material unless it is locked, the favorite, on an
        /// expedition, in a squad of a party or a guest squad, or a support unit.
        /// </summary>
        public bool IsSellableUnit(UnitEntity unit)
        {
            var playerUnitId = unit.PlayerUnitId.Value;
            return unit.IsPlayerOwnUnit
                && !unit.IsLock
                && !unit.isExpeditionForPlayerUnit
                && !IsFavoriteCopy(unit)
                && !GetUnitBelongsPartyNumbers(playerUnitId).Any()
                && !Player.GetSection("guest_squads").Any(r => r.GetIds("player_unit_ids").Contains(playerUnitId))
                && !Player.GetSection("support_units").Any(r => r.GetLong("player_unit_id") == playerUnitId);
        }

        /// <summary>Whether the unit is the copy GetFavoriteUnit shows: of the favorite's kind, the highest uncap count, then level.</summary>
        bool IsFavoriteCopy(UnitEntity unit)
        {
            var favorite = Player.GetSection("units")
                .Where(r => r.GetLong("unit_id") == Player.Core.GetLong("favorite_unit_id"))
                .OrderByDescending(r => r.GetInt("uncap_count")).ThenByDescending(r => r.GetInt("level"))
                .FirstOrDefault();
            return favorite != null && favorite.GetLong("player_unit_id") == unit.PlayerUnitId.Value;
        }

        /// <summary>The units that may be sold; those of SR and above only when asked for.</summary>
        public IEnumerable<UnitEntity> GetSellableUnits(bool includeHighRarity)
        {
            return GetAllUnits().Where(u => IsSellableUnit(u) && (includeHighRarity || u.Rarity < Rarity.SR)).ToList();
        }

        /// <summary>What selling the units would bring (master unit_material) and what the player should be warned of.</summary>
        public UnitSales EstimateUnits(List<long> playerUnitIds)
        {
            var sales = new UnitSales();
            foreach (var unit in playerUnitIds.Select(GetUnit).Where(u => u != null))
            {
                var material = MasterData.GetRows("unit_material").FirstOrDefault(r => r.GetEnum<Rarity>("rarity") == unit.Rarity);
                sales.sellPrice += material?.GetLong("sell_price") ?? 0;
                sales.goldCoin += unit.Rarity == Rarity.SSR ? 1 : 0;
                sales.silverCoin += unit.Rarity == Rarity.SR ? 1 : 0;
                sales.hasHighRarity |= unit.Rarity >= Rarity.SR;
                sales.hasEventUnit |= FindMasterUnit(unit.UnitId).GetBool("is_event");
                sales.hasStatusRaisingUnit |= unit.statusRaising.HitPointPlus + unit.statusRaising.AttackPlus + unit.statusRaising.DefensePlus + unit.statusRaising.ActivityPlus > 0;
            }
            return sales;
        }

        /// <summary>Sells the units; true when the server sold them all.</summary>
        public async Task<bool> SellUnits(List<long> playerUnitIds)
        {
            var data = await ApiClient.Post("unit/sell", new Dictionary<string, string>
            {
                ["player_unit_ids"] = string.Join(";", playerUnitIds),
            });
            return data.Value<int>("sold_count") == playerUnitIds.Count;
        }
    }
}
