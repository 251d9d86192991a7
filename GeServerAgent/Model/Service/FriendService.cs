using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Friends, friend requests and the squads other players lend for quests.
    ///
    /// Player data "friends": one record per other player the player is related to, with
    /// friend_player_id, name, level, total_power, leader_unit_id, leader_player_unit_id,
    /// leader_burst_level, guardian_id, unit_ids and burst_levels (";" between), login_at,
    /// created_at and state (a FriendRequestStatusType name: Approve a friend, Pending a request
    /// to the player, Application the player's request). The player's core fields player_id
    /// (the id others find the player by), friend_point and {state}_checked_at (when the player
    /// last looked at the friends of that state).
    /// </summary>
    public partial class FriendService
    {
        public static FriendService Instance { get; } = new FriendService();

        /// <summary>The squads of other players offered for quests, as last read.</summary>
        public List<GuestSquadEntity> FriendSquads { get; private set; } = new List<GuestSquadEntity>();

        /// <summary>The guest squad chosen for the quest being played; null when none.</summary>
        public GuestSquadEntity CurrentGuestSquad { get; private set; }

        public void SetCurrentGuestSquad(GuestSquadEntity guestSquad)
        {
            CurrentGuestSquad = guestSquad;
        }

        /// <summary>The player's friend id and friend points; null until the player's data is read.</summary>
        public FriendSocialStatusEntity GetSocialStatus()
        {
            var core = PlayerDataService.Instance.Core;
            if (!core.Has("player_id"))
            {
                return null;
            }
            return new FriendSocialStatusEntity { FriendId = core.GetLong("player_id"), FriendPoint = core.GetLong("friend_point") };
        }

        /// <summary>Reads the player's friend standing ("friend/social_status").</summary>
        public async Task InitializeFriend()
        {
            await ApiClient.Post("friend/social_status");
        }

        /// <summary>
        /// Reads the related players again ("friend/list") and returns those of the state; None
        /// returns all, close (requests settled) the friends.
        /// </summary>
        public async Task<List<FriendEntity>> GetFriends(FriendRequestStatusType status = FriendRequestStatusType.None)
        {
            await ApiClient.Post("friend/list");
            var wanted = status == FriendRequestStatusType.close ? FriendRequestStatusType.Approve : status;
            return PlayerDataService.Instance.GetSection("friends")
                .Select(ToFriend)
                .Where(f => wanted == FriendRequestStatusType.None || f.FriendRequestStatus == wanted)
                .ToList();
        }

        /// <summary>Whether one of the players of that state came after the player last looked at them.</summary>
        public bool IsExistsUncheckedFriend(IEnumerable<FriendEntity> friends, FriendRequestStatusType status)
        {
            var checkedAt = ParseTime(PlayerDataService.Instance.Core.GetString(CheckedAtField(status)));
            return friends.Any(f => f.FriendRequestStatus == status && f.CreatedAt > checkedAt);
        }

        /// <summary>Marks the players of that state as looked at now ("friend/checked").</summary>
        public async Task UpdateFriendCheckedAt(FriendRequestStatusType status)
        {
            await ApiClient.Post("friend/checked", new Dictionary<string, string> { ["field"] = CheckedAtField(status) });
        }

        /// <summary>The player of that friend id ("friend/search"); null when there is none.</summary>
        public async Task<FriendEntity> Search(ulong friendId)
        {
            var data = await ApiClient.Post("friend/search", new Dictionary<string, string> { ["friend_id"] = friendId.ToString(CultureInfo.InvariantCulture) });
            var found = data["player"] as JObject;
            return found == null ? null : ToFriend(ToRecord(found));
        }

        /// <summary>Players the player is not yet related to, picked by the server ("friend/search_random").</summary>
        public async Task<List<FriendEntity>> SearchAtRandom()
        {
            var data = await ApiClient.Post("friend/search_random");
            return data["players"].Children<JObject>().Select(p => ToFriend(ToRecord(p))).ToList();
        }

        /// <summary>Asks a player to be friends ("friend/request"); empty on success, else why the server refused.</summary>
        public async Task<string> Request(long friendId)
        {
            return await PostFriend("friend/request", friendId);
        }

        /// <summary>Accepts a player's request ("friend/accept"); empty on success, else why the server refused.</summary>
        public async Task<string> Accept(long friendId)
        {
            return await PostFriend("friend/accept", friendId);
        }

        /// <summary>Turns down a request to the player or takes back the player's own ("friend/remove_request").</summary>
        public async Task<bool> RemoveRequest(long friendId)
        {
            return string.IsNullOrEmpty(await PostFriend("friend/remove_request", friendId));
        }

        /// <summary>Ends a friendship ("friend/remove").</summary>
        public async Task<bool> RemoveFriend(long friendId)
        {
            return string.IsNullOrEmpty(await PostFriend("friend/remove", friendId));
        }

        /// <summary>Reads the squads offered for quests ("friend/squads") when asked to or when none are held.</summary>
        public async Task RefreshFriendSquads(bool force)
        {
            if (!force && FriendSquads.Any())
            {
                return;
            }
            var data = await ApiClient.Post("friend/squads");
            FriendSquads = data["squads"].Children<JObject>().Select(ToGuestSquad).ToList();
        }

        /// <summary>Drops a squad from those offered, so that it is not offered again until the next read.</summary>
        public void RemoveFriendSquads(GuestSquadEntity guestSquad)
        {
            if (guestSquad != null)
            {
                FriendSquads.RemoveAll(s => s.Key == guestSquad.Key);
            }
        }

        /// <summary>Another player's unit ("friend/player_unit"); a unit of id 0 when the server knows none.</summary>
        public async Task<UnitEntity> GetPlayerUnit(long playerUnitId)
        {
            var data = await ApiClient.Post("friend/player_unit", new Dictionary<string, string> { ["player_unit_id"] = playerUnitId.ToString(CultureInfo.InvariantCulture) });
            var unit = data["unit"] as JObject;
            return unit == null
                ? new UnitEntity { Owner = UnitConfig.UnitOwner.Friend }
                : ToOtherPlayersUnit(unit.Value<long>("unit_id"), unit.Value<long>("player_unit_id"), unit.Value<int>("level"), UnitConfig.UnitOwner.Friend);
        }

        async Task<string> PostFriend(string api, long friendId)
        {
            var data = await ApiClient.Post(api, new Dictionary<string, string> { ["friend_id"] = friendId.ToString(CultureInfo.InvariantCulture) });
            return data.Value<string>("error") ?? string.Empty;
        }

        static string CheckedAtField(FriendRequestStatusType status)
        {
            return status.ToString().ToLowerInvariant() + "_checked_at";
        }

        static FriendEntity ToFriend(DataRecord record)
        {
            FriendRequestStatusType state;
            return new FriendEntity
            {
                FriendId = record.GetLong("friend_player_id"),
                Name = record.GetString("name"),
                Level = record.GetInt("level"),
                TotalPow = record.GetLong("total_power"),
                LoginTime = ParseTime(record.GetString("login_at")),
                CreatedAt = ParseTime(record.GetString("created_at")),
                FriendRequestStatus = Enum.TryParse(record.GetString("state"), out state) ? state : FriendRequestStatusType.None,
                LeaderUnitId = record.Has("leader_unit_id") ? record.GetLong("leader_unit_id") : (long?)null,
                LeaderPlayerUnitId = record.Has("leader_player_unit_id") ? record.GetLong("leader_player_unit_id") : (long?)null,
                LeaderBurstLevel = record.GetInt("leader_burst_level"),
                GuardianId = record.Has("guardian_id") ? record.GetLong("guardian_id") : (long?)null,
                UnitIds = SplitList(record.GetString("unit_ids")).Select(long.Parse).ToList(),
                BurstLevels = SplitList(record.GetString("burst_levels")).Select(int.Parse).ToList(),
            };
        }

        /// <summary>
        /// A squad another player lends: key, guest_squad_type, friend_id, name, level,
        /// leader_unit_id, guardian_id, battle_formation_id, total_power and the slots' unit_ids,
        /// player_unit_ids and unit_levels (";" between).
        /// </summary>
        internal static GuestSquadEntity ToGuestSquad(JObject squad)
        {
            var record = ToRecord(squad);
            GuestSquadType type;
            var owner = Enum.TryParse(record.GetString("guest_squad_type"), out type) && type == GuestSquadType.EpisodeGuest ? UnitConfig.UnitOwner.Guest : UnitConfig.UnitOwner.Friend;
            var unitIds = SplitList(record.GetString("unit_ids"));
            var playerUnitIds = SplitList(record.GetString("player_unit_ids"));
            var levels = SplitList(record.GetString("unit_levels"));
            var guest = new GuestSquadEntity
            {
                Key = record.GetString("key"),
                SquadNumber = record.GetInt("squad_number"),
                GuestSquadType = type,
                FriendId = record.GetLong("friend_id"),
                GuestName = record.GetString("name"),
                GuestLevel = record.GetInt("level"),
                LeaderUnitId = record.GetLong("leader_unit_id"),
                GuardianId = record.Has("guardian_id") ? record.GetLong("guardian_id") : (long?)null,
                BattleFormationId = record.GetLong("battle_formation_id"),
                TotalPowerOnServer = record.GetLong("total_power"),
            };
            for (var i = 0; i < unitIds.Length; i++)
            {
                var unitId = long.Parse(unitIds[i], CultureInfo.InvariantCulture);
                var playerUnitId = i < playerUnitIds.Length ? long.Parse(playerUnitIds[i], CultureInfo.InvariantCulture) : 0;
                var level = i < levels.Length ? int.Parse(levels[i], CultureInfo.InvariantCulture) : 1;
                guest.Units.Add(new GuestSquadUnitEntity
                {
                    SlotNumber = i + 1,
                    UnitId = unitId,
                    UnitEntity = ToOtherPlayersUnit(unitId, playerUnitId, level, owner),
                });
            }
            return guest;
        }

        /// <summary>Another player's unit as far as the unit master and the answer tell it.</summary>
        static UnitEntity ToOtherPlayersUnit(long unitId, long playerUnitId, int level, UnitConfig.UnitOwner owner)
        {
            var master = MasterData.GetRows("unit").FirstOrDefault(r => r.GetLong("unit_id") == unitId);
            return new UnitEntity
            {
                UnitId = unitId,
                PlayerUnitId = playerUnitId,
                Level = level,
                Owner = owner,
                UnitName = master?.GetString("name"),
            };
        }

        internal static DataRecord ToRecord(JObject item)
        {
            return new DataRecord(item.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? null : p.Value.ToString()));
        }

        internal static string[] SplitList(string value)
        {
            return (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static DateTime ParseTime(string value)
        {
            DateTime time;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : DateTime.MinValue;
        }
    }
}
