// The game server stand-in's answers to the party area: parties, squads, guest squads and support
// units, battle formations, friends and profiles.
//
// Besides the player's data it reads data/other_players.csv: the other players the player can
// find, befriend and borrow squads from (player_id, name, level, total_power, leader_unit_id,
// leader_player_unit_id, leader_burst_level, guardian_id, battle_formation_id, the slots'
// unit_ids, player_unit_ids, unit_levels and burst_levels, login_at, and their profile: theme_id,
// plate_id, first_word_id, second_word_id, third_word_id, color_type, stamp_id,
// self_introduction, favorite_unit_id, favorite_unit_friendship). The player's "friends" section
// names only friend_player_id, state and created_at on disk; it is sent with the other player's
// fields added.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        partial void RegisterPartyApis()
        {
            PartyRequests.Register(this);
        }

        /// <summary>The party area's requests, apart from the other areas' helpers.</summary>
        sealed class PartyRequests
        {
            const int SlotCount = 6;

            readonly LocalGameServer _server;
            readonly Dictionary<string, JObject> _otherPlayers = new Dictionary<string, JObject>();

            PartyRequests(LocalGameServer server)
            {
                _server = server;
            }

            public static void Register(LocalGameServer server)
            {
                new PartyRequests(server).Register();
            }

            void Register()
            {
                var path = Path.Combine(AppContext.BaseDirectory, "data", "other_players.csv");
                if (File.Exists(path))
                {
                    foreach (JObject player in ReadSection(File.ReadAllText(path, Encoding.UTF8)))
                    {
                        _otherPlayers[(string)player["player_id"]] = player;
                    }
                }
                if (_server.PlayerData.ContainsKey("friends"))
                {
                    _server.PlayerData["friends"] = new JArray(_server.PlayerData["friends"].Children<JObject>()
                        .Where(f => _otherPlayers.ContainsKey((string)f["friend_player_id"]))
                        .Select(f => FriendRecord(_otherPlayers[(string)f["friend_player_id"]], (string)f["state"], (string)f["created_at"])));
                }

                _server.SetApi("party/save_squads", SaveSquads);
                _server.SetApi("party/auto_organize", AutoOrganize);
                _server.SetApi("party/auto_support", AutoSupport);
                _server.SetApi("party/breakup", request => BreakupSquads(Section("squads").Cast<JObject>().Where(s => Text(s, "party_number") == Text(request, "party_number")), request, Text(request, "party_number") == "1", "squads"));
                _server.SetApi("party/change_name", ChangePartyName);
                _server.SetApi("party/copy", CopyParties);
                _server.SetApi("guest_squad/save", SaveGuestSquads);
                _server.SetApi("guest_squad/save_guardian", SaveGuestSquadGuardian);
                _server.SetApi("guest_squad/breakup", request => BreakupSquads(Section("guest_squads").Cast<JObject>(), request, false, "guest_squads"));
                _server.SetApi("battle_formation/list", _ => _server.WithPlayer(_server.Answer(new JObject()), new[] { "battle_formations" }));
                _server.SetApi("battle_formation/purchase", PurchaseBattleFormation);
                _server.SetApi("friend/social_status", _ => _server.WithPlayer(_server.Answer(new JObject()), new string[0]));
                _server.SetApi("friend/list", _ => _server.WithPlayer(_server.Answer(new JObject()), new[] { "friends" }));
                _server.SetApi("friend/checked", request =>
                {
                    _server.Player[Text(request, "field")] = Now();
                    return _server.WithPlayer(_server.Answer(new JObject()), new string[0]);
                });
                _server.SetApi("friend/search", SearchPlayer);
                _server.SetApi("friend/search_random", _ => _server.Answer(new JObject
                {
                    ["players"] = new JArray(_otherPlayers.Values.Where(p => FindFriend((string)p["player_id"]) == null)
                        .OrderBy(_ => Guid.NewGuid()).Take(10).Select(p => FriendRecord(p, "None", string.Empty))),
                }));
                _server.SetApi("friend/request", RequestFriend);
                _server.SetApi("friend/accept", AcceptFriend);
                _server.SetApi("friend/remove_request", request => RemoveFriend(request, "Pending", "Application"));
                _server.SetApi("friend/remove", request => RemoveFriend(request, "Approve"));
                _server.SetApi("friend/squads", _ => _server.Answer(new JObject
                {
                    ["squads"] = new JArray(_otherPlayers.Values.Select(p => GuestSquad(p, FindFriend((string)p["player_id"])?["state"]?.ToString() == "Approve"))),
                }));
                _server.SetApi("friend/player_unit", FindPlayerUnit);
                _server.SetApi("profile/my", _ => _server.WithPlayer(_server.Answer(new JObject()), new[] { "profile", "profile_items" }));
                _server.SetApi("profile/items", _ => _server.WithPlayer(_server.Answer(new JObject()), new[] { "profile_items" }));
                _server.SetApi("profile/guest", GuestProfile);
                _server.SetApi("profile/save", SaveProfile);
            }

            JArray Section(string name)
            {
                return _server.Section(name);
            }

            static string[] List(string value)
            {
                return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            static string Now()
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            JObject MasterRow(string master, string field, string value)
            {
                return _server.Masters.ContainsKey(master) ? ReadSection(_server.Masters[master]).Children<JObject>().FirstOrDefault(r => Text(r, field) == value) : null;
            }

            // ---- squads -------------------------------------------------------------------------

            /// <summary>The player unit ids of a squad record's slots, empty text for an empty slot.</summary>
            static string[] Slots(JObject squad)
            {
                var slots = Text(squad, "player_unit_ids").Split(';');
                return Enumerable.Range(0, SlotCount).Select(i => i < slots.Length ? slots[i] : string.Empty).ToArray();
            }

            /// <summary>Why the squads cannot be held as sent; null when they can.</summary>
            string CheckSquads(IEnumerable<JObject> squads, bool oneUnitPerParty)
            {
                var owned = new HashSet<string>(Section("units").Select(u => Text((JObject)u, "player_unit_id")));
                var unitIdOf = Section("units").Cast<JObject>().ToDictionary(u => Text(u, "player_unit_id"), u => Text(u, "unit_id"));
                var used = new HashSet<string>();
                foreach (var squad in squads)
                {
                    var ids = Slots(squad).Where(id => id.Length > 0).ToList();
                    if (ids.Any(id => !owned.Contains(id)))
                    {
                        return "a unit of squad " + Text(squad, "squad_number") + " is not the player's";
                    }
                    var units = ids.Select(id => unitIdOf[id]).ToList();
                    if (units.Distinct().Count() != units.Count || (oneUnitPerParty && units.Any(u => !used.Add(u))))
                    {
                        return "a unit stands twice in the party";
                    }
                }
                return null;
            }

            JObject SaveSquads(JObject request)
            {
                var party = Text(request, "party_number");
                var squads = Section("squads").Cast<JObject>().Where(s => Text(s, "party_number") == party).ToList();
                var changed = squads.Select(s => (JObject)s.DeepClone()).ToList();
                foreach (JObject sent in JArray.Parse(Text(request, "squads")))
                {
                    var squad = changed.FirstOrDefault(s => Text(s, "squad_number") == (string)sent["squad_number"]);
                    if (squad == null || (string)sent["party_number"] != party)
                    {
                        return Refuse(CodeApiApplicationError, "no squad " + sent["squad_number"] + " in party " + party);
                    }
                    foreach (var field in new[] { "leader_player_unit_id", "player_guardian_id", "battle_formation_id", "player_unit_ids" })
                    {
                        squad[field] = (string)sent[field];
                    }
                }
                var error = CheckSquads(changed, true);
                if (error == null && party == "1" && Slots(changed.First(s => Text(s, "squad_number") == "1")).All(id => id.Length == 0))
                {
                    error = "the first squad of the first party must keep a unit";
                }
                if (error != null)
                {
                    return Refuse(CodeApiApplicationError, error);
                }
                for (var i = 0; i < squads.Count; i++)
                {
                    squads[i].Replace(changed[i]);
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "squads" });
            }

            /// <summary>How good a unit is for an attribute to organize by, from the unit master.</summary>
            int Score(JObject playerUnit, string attribute)
            {
                var unit = MasterRow("unit", "unit_id", Text(playerUnit, "unit_id"));
                Func<string, int> stat = field => unit == null ? 0 : int.Parse(Text(unit, field), CultureInfo.InvariantCulture);
                return attribute == "Speed" ? stat("speed") : stat("hp") + stat("attack") + stat("defense") + stat("speed");
            }

            /// <summary>The player's units by score, best first, one of each unit, leaving out the player units and units taken.</summary>
            List<JObject> ChooseUnits(string attribute, HashSet<string> takenPlayerUnitIds, HashSet<string> takenUnitIds)
            {
                return Section("units").Cast<JObject>()
                    .Where(u => !takenPlayerUnitIds.Contains(Text(u, "player_unit_id")) && !takenUnitIds.Contains(Text(u, "unit_id")))
                    .OrderByDescending(u => Score(u, attribute))
                    .GroupBy(u => Text(u, "unit_id")).Select(g => g.First())
                    .ToList();
            }

            static void Fill(JObject squad, List<JObject> units)
            {
                var ids = units.Take(SlotCount).Select(u => Text(u, "player_unit_id")).ToList();
                squad["player_unit_ids"] = string.Join(";", Enumerable.Range(0, SlotCount).Select(i => i < ids.Count ? ids[i] : string.Empty));
                squad["leader_player_unit_id"] = ids.FirstOrDefault() ?? string.Empty;
            }

            JObject AutoOrganize(JObject request)
            {
                var party = Text(request, "party_number");
                var squads = Section("squads").Cast<JObject>().Where(s => Text(s, "party_number") == party).OrderBy(s => int.Parse(Text(s, "squad_number"))).ToList();
                var takenIds = new HashSet<string>(Section("support_units").Cast<JObject>().Where(s => Text(s, "party_number") == party).Select(s => Text(s, "player_unit_id")));
                var takenUnits = new HashSet<string>();
                foreach (var squad in squads)
                {
                    var chosen = ChooseUnits(squad == squads[0] ? Text(request, "first_attribute") : Text(request, "other_attribute"), takenIds, takenUnits).Take(SlotCount).ToList();
                    Fill(squad, chosen);
                    takenIds.UnionWith(chosen.Select(u => Text(u, "player_unit_id")));
                    takenUnits.UnionWith(chosen.Select(u => Text(u, "unit_id")));
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "squads" });
            }

            JObject AutoSupport(JObject request)
            {
                var party = Text(request, "party_number");
                var temples = new HashSet<string>(_server.MasterRows("hq_facility").Where(f => Text(f, "facility_type") == "Temple").Select(f => Text(f, "facility_id")));
                var templeLevel = Section("head_quarter_places").Cast<JObject>()
                    .Where(p => Text(p, "state") == "Opened" && temples.Contains(Text(p, "facility_id")))
                    .Select(p => int.Parse(Text(p, "facility_level"), CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max();
                var capacity = _server.Masters.ContainsKey("support_unit_capacity")
                    ? ReadSection(_server.Masters["support_unit_capacity"]).Children<JObject>()
                        .Where(r => int.Parse(Text(r, "required_temple_level")) <= templeLevel).Select(r => int.Parse(Text(r, "capacity"))).DefaultIfEmpty(0).Max()
                    : 0;
                var inSquads = Section("squads").Cast<JObject>().Where(s => Text(s, "party_number") == party).SelectMany(Slots).Where(id => id.Length > 0).ToList();
                var unitIdOf = Section("units").Cast<JObject>().ToDictionary(u => Text(u, "player_unit_id"), u => Text(u, "unit_id"));
                var chosen = ChooseUnits(Text(request, "attribute"), new HashSet<string>(inSquads), new HashSet<string>(inSquads.Where(unitIdOf.ContainsKey).Select(id => unitIdOf[id]))).Take(capacity).ToList();

                var supports = Section("support_units");
                foreach (var old in supports.Cast<JObject>().Where(s => Text(s, "party_number") == party).ToList())
                {
                    old.Remove();
                }
                foreach (var unit in chosen)
                {
                    supports.Add(new JObject { ["party_number"] = party, ["player_unit_id"] = Text(unit, "player_unit_id") });
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "support_units" });
            }

            /// <summary>Empties the squads named; with keepFirstLeader the first squad keeps its leader in its slot.</summary>
            JObject BreakupSquads(IEnumerable<JObject> squads, JObject request, bool keepFirstLeader, string section)
            {
                var numbers = new HashSet<string>(List(Text(request, "squad_numbers")));
                foreach (var squad in squads.Where(s => numbers.Contains(Text(s, "squad_number"))))
                {
                    var leader = Text(squad, "leader_player_unit_id");
                    if (keepFirstLeader && Text(squad, "squad_number") == "1")
                    {
                        var slots = Slots(squad);
                        if (leader.Length == 0)
                        {
                            leader = slots.FirstOrDefault(id => id.Length > 0) ?? string.Empty;
                        }
                        squad["player_unit_ids"] = string.Join(";", slots.Select(id => id == leader ? id : string.Empty));
                        squad["leader_player_unit_id"] = leader;
                    }
                    else
                    {
                        squad["player_unit_ids"] = string.Join(";", new string[SlotCount]);
                        squad["leader_player_unit_id"] = string.Empty;
                        squad["player_guardian_id"] = string.Empty;
                    }
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { section });
            }

            JObject ChangePartyName(JObject request)
            {
                var party = Section("parties").Cast<JObject>().FirstOrDefault(p => Text(p, "party_number") == Text(request, "party_number"));
                if (party == null)
                {
                    return Refuse(CodeApiApplicationError, "no party " + Text(request, "party_number"));
                }
                var name = Text(request, "name").Trim();
                var changed = name.Length > 0 && name != Text(party, "name");
                if (changed)
                {
                    party["name"] = name;
                }
                return _server.WithPlayer(_server.Answer(new JObject { ["changed"] = changed }), new[] { "parties" });
            }

            JObject CopyParties(JObject request)
            {
                var source = Text(request, "party_number");
                var squads = Section("squads").Cast<JObject>().ToList();
                var supports = Section("support_units");
                foreach (var destination in List(Text(request, "destination_party_numbers")).Where(d => d != source))
                {
                    foreach (var squad in squads.Where(s => Text(s, "party_number") == destination))
                    {
                        var from = squads.FirstOrDefault(s => Text(s, "party_number") == source && Text(s, "squad_number") == Text(squad, "squad_number"));
                        foreach (var field in new[] { "leader_player_unit_id", "player_guardian_id", "battle_formation_id", "player_unit_ids" })
                        {
                            squad[field] = from == null ? string.Empty : Text(from, field);
                        }
                    }
                    foreach (var old in supports.Cast<JObject>().Where(s => Text(s, "party_number") == destination).ToList())
                    {
                        old.Remove();
                    }
                    foreach (var support in supports.Cast<JObject>().Where(s => Text(s, "party_number") == source).ToList())
                    {
                        var copy = (JObject)support.DeepClone();
                        copy["party_number"] = destination;
                        supports.Add(copy);
                    }
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "squads", "support_units" });
            }

            JObject SaveGuestSquads(JObject request)
            {
                var guests = Section("guest_squads").Cast<JObject>().ToList();
                var changed = guests.Select(s => (JObject)s.DeepClone()).ToList();
                foreach (JObject sent in JArray.Parse(Text(request, "squads")))
                {
                    var squad = changed.FirstOrDefault(s => Text(s, "squad_number") == (string)sent["squad_number"]);
                    if (squad == null)
                    {
                        return Refuse(CodeApiApplicationError, "no guest squad " + sent["squad_number"]);
                    }
                    foreach (var field in new[] { "leader_player_unit_id", "player_guardian_id", "battle_formation_id", "player_unit_ids" })
                    {
                        squad[field] = (string)sent[field];
                    }
                }
                var error = CheckSquads(changed, false);
                if (error != null)
                {
                    return Refuse(CodeApiApplicationError, error);
                }
                for (var i = 0; i < guests.Count; i++)
                {
                    guests[i].Replace(changed[i]);
                }
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "guest_squads" });
            }

            JObject SaveGuestSquadGuardian(JObject request)
            {
                var squad = Section("guest_squads").Cast<JObject>().FirstOrDefault(s => Text(s, "squad_number") == Text(request, "squad_number"));
                var guardian = Text(request, "player_guardian_id");
                if (squad == null || (guardian.Length > 0 && !Section("guardians").Cast<JObject>().Any(g => Text(g, "player_guardian_id") == guardian)))
                {
                    return Refuse(CodeApiApplicationError, "no such guest squad or guardian");
                }
                squad["player_guardian_id"] = guardian;
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "guest_squads" });
            }

            // ---- battle formations --------------------------------------------------------------

            JObject PurchaseBattleFormation(JObject request)
            {
                var id = Text(request, "battle_formation_id");
                var formation = MasterRow("battle_formation", "battle_formation_id", id);
                if (formation == null || Section("battle_formations").Cast<JObject>().Any(f => Text(f, "battle_formation_id") == id))
                {
                    return Refuse(CodeApiApplicationError, "formation " + id + " is unknown or owned");
                }
                var price = long.Parse(Text(formation, "price"), CultureInfo.InvariantCulture);
                var gold = _server.Player.Value<long>("gold");
                if (gold < price)
                {
                    return _server.Answer(new JObject { ["purchased"] = false });
                }
                _server.Player["gold"] = gold - price;
                Section("battle_formations").Add(new JObject { ["battle_formation_id"] = id, ["level"] = Text(formation, "level") });
                return _server.WithPlayer(_server.Answer(new JObject { ["purchased"] = true }), new[] { "battle_formations" });
            }

            // ---- friends ------------------------------------------------------------------------

            static JObject FriendRecord(JObject player, string state, string createdAt)
            {
                var record = new JObject { ["friend_player_id"] = player["player_id"], ["state"] = state, ["created_at"] = createdAt };
                foreach (var field in new[] { "name", "level", "total_power", "leader_unit_id", "leader_player_unit_id", "leader_burst_level", "guardian_id", "battle_formation_id", "unit_ids", "burst_levels", "login_at" })
                {
                    record[field] = player[field];
                }
                return record;
            }

            JObject FindFriend(string playerId)
            {
                return Section("friends").Cast<JObject>().FirstOrDefault(f => Text(f, "friend_player_id") == playerId);
            }

            int FriendCountLimit()
            {
                var row = MasterRow("game_config", "key", "friend_count_limit");
                return row == null ? 0 : int.Parse(Text(row, "value"), CultureInfo.InvariantCulture);
            }

            bool FriendsAreFull()
            {
                return Section("friends").Cast<JObject>().Count(f => Text(f, "state") == "Approve") >= FriendCountLimit();
            }

            JObject SearchPlayer(JObject request)
            {
                JObject player;
                if (!_otherPlayers.TryGetValue(Text(request, "friend_id"), out player))
                {
                    return _server.Answer(new JObject { ["player"] = null });
                }
                var friend = FindFriend(Text(request, "friend_id"));
                return _server.Answer(new JObject { ["player"] = FriendRecord(player, friend == null ? "None" : Text(friend, "state"), friend == null ? string.Empty : Text(friend, "created_at")) });
            }

            JObject RequestFriend(JObject request)
            {
                JObject player;
                string error = null;
                if (!_otherPlayers.TryGetValue(Text(request, "friend_id"), out player))
                {
                    error = "No player has that id.";
                }
                else if (FindFriend(Text(request, "friend_id")) != null)
                {
                    error = "That player is already a friend or has a request open.";
                }
                else if (FriendsAreFull())
                {
                    error = "The friend list is full.";
                }
                if (error != null)
                {
                    return _server.Answer(new JObject { ["error"] = error });
                }
                Section("friends").Add(FriendRecord(player, "Application", Now()));
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "friends" });
            }

            JObject AcceptFriend(JObject request)
            {
                var friend = FindFriend(Text(request, "friend_id"));
                if (friend == null || Text(friend, "state") != "Pending")
                {
                    return _server.Answer(new JObject { ["error"] = "That player has no request open." });
                }
                if (FriendsAreFull())
                {
                    return _server.Answer(new JObject { ["error"] = "The friend list is full." });
                }
                friend["state"] = "Approve";
                friend["created_at"] = Now();
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "friends" });
            }

            JObject RemoveFriend(JObject request, params string[] states)
            {
                var friend = FindFriend(Text(request, "friend_id"));
                if (friend == null || !states.Contains(Text(friend, "state")))
                {
                    return _server.Answer(new JObject { ["error"] = "No such friend or request." });
                }
                friend.Remove();
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "friends" });
            }

            /// <summary>The squad another player lends: a friend's as FriendLeader, a stranger's as OtherFriend.</summary>
            static JObject GuestSquad(JObject player, bool isFriend)
            {
                var squad = new JObject
                {
                    ["key"] = "player_" + player["player_id"],
                    ["squad_number"] = "1",
                    ["guest_squad_type"] = isFriend ? "FriendLeader" : "OtherFriend",
                    ["friend_id"] = player["player_id"],
                    ["total_power"] = player["total_power"],
                };
                foreach (var field in new[] { "name", "level", "leader_unit_id", "guardian_id", "battle_formation_id", "unit_ids", "player_unit_ids", "unit_levels" })
                {
                    squad[field] = player[field];
                }
                return squad;
            }

            JObject FindPlayerUnit(JObject request)
            {
                var id = Text(request, "player_unit_id");
                foreach (var player in _otherPlayers.Values)
                {
                    var index = Array.IndexOf(Text(player, "player_unit_ids").Split(';'), id);
                    if (index >= 0)
                    {
                        return _server.Answer(new JObject
                        {
                            ["unit"] = new JObject
                            {
                                ["unit_id"] = Text(player, "unit_ids").Split(';')[index],
                                ["player_unit_id"] = id,
                                ["level"] = Text(player, "unit_levels").Split(';')[index],
                            },
                        });
                    }
                }
                return _server.Answer(new JObject { ["unit"] = null });
            }

            // ---- profiles -----------------------------------------------------------------------

            JObject GuestProfile(JObject request)
            {
                JObject player;
                if (!_otherPlayers.TryGetValue(Text(request, "friend_id"), out player))
                {
                    return Refuse(CodeApiApplicationError, "no player " + Text(request, "friend_id"));
                }
                return _server.Answer(new JObject
                {
                    ["profile"] = player.DeepClone(),
                    ["squad"] = GuestSquad(player, FindFriend(Text(request, "friend_id"))?["state"]?.ToString() == "Approve"),
                });
            }

            JObject SaveProfile(JObject request)
            {
                var owned = new HashSet<string>(Section("profile_items").Select(i => Text((JObject)i, "item_id")));
                var items = new[] { "theme_id", "plate_id", "first_word_id", "second_word_id", "third_word_id", "stamp_id" };
                if (items.Select(f => Text(request, f)).Any(id => id.Length > 0 && id != "0" && !owned.Contains(id)))
                {
                    return Refuse(CodeApiApplicationError, "a profile item is not the player's");
                }
                if (!Section("guest_squads").Any(s => Text((JObject)s, "squad_number") == Text(request, "guest_squad_number")))
                {
                    return Refuse(CodeApiApplicationError, "no guest squad " + Text(request, "guest_squad_number"));
                }
                var profile = Section("profile").Cast<JObject>().FirstOrDefault();
                if (profile == null)
                {
                    profile = new JObject();
                    Section("profile").Add(profile);
                }
                foreach (var field in items.Concat(new[] { "color_type", "self_introduction", "guest_squad_number" }))
                {
                    profile[field] = Text(request, field);
                }
                _server.Player["favorite_unit_id"] = Text(request, "favorite_unit_id");
                _server.Player["favorite_variation_number"] = Text(request, "favorite_variation_no");
                return _server.WithPlayer(_server.Answer(new JObject()), new[] { "profile" });
            }
        }
    }
}
