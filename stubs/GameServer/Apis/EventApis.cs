// Stand-in for the game server's handling of events, raids, raid events and votes (see GameServer.cs
// for the protocol). Masters: event, raid, raid_quest, raid_reward, raid_event,
// raid_event_reward (with reward), vote_event, vote_event_section, vote_event_content. The player's sections:
// raid_quests, raid_joins, raid_events, raid_event_rewards, votes, and items for
// what is spent and handed out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        /// <summary>
        /// Binds each raid, raid event and vote endpoint name to its handler. Handlers that change
        /// the player's data wrap their answer in WithPlayer, naming the player sections involved.
        /// </summary>
        partial void RegisterEventApis()
        {
            // Changes nothing; the empty answer only carries the player's raid_quests.
            SetApi("raid/load", _ => WithPlayer(Answer(new JObject()), new[] { "raid_quests" }));
            SetApi("raid/joins", request =>
            {
                var playerRaidId = request.Value<string>("player_raid_id");
                // Filters raid_joins by player_raid_id, compared as strings. An unknown or missing
                // id gives an empty members array, not a refusal.
                return Answer(new JObject { ["members"] = new JArray(PlayerData["raid_joins"].Where(j => j.Value<string>("player_raid_id") == playerRaidId)) });
            });
            SetApi("raid/start", StartRaidBattle);
            SetApi("raid/end", EndRaidBattle);
            SetApi("raid/withdraw", request =>
            {
                var raid = FindPlayerRaid(request);
                // Only a boss that is in battle can be left. Withdrawing puts it back to Call, the
                // same state a survived battle ends in, and leaves dealt_damage and the spent raid
                // points as they are.
                if (raid == null || raid.Value<string>("state") != "Challenging")
                {
                    return Refuse(CodeApiApplicationError, "no raid battle in progress");
                }
                raid["state"] = "Call";
                return WithPlayer(Answer(new JObject()), new[] { "raid_quests" });
            });
            SetApi("raid/relief", request =>
            {
                var raid = FindPlayerRaid(request);
                if (raid == null)
                {
                    return Refuse(CodeApiApplicationError, "no such raid boss");
                }
                // Stored as the string "1", like is_own. The request is only recorded here.
                raid["is_relief_requested"] = "1";
                return WithPlayer(Answer(new JObject()), new[] { "raid_quests" });
            });
            SetApi("raid_event/load", _ => WithPlayer(Answer(new JObject()), new[] { "raid_events", "raid_quests", "raid_event_rewards", "items" }));
            SetApi("raid_event/open", OpenRaidEventQuest);
            SetApi("raid_event/receive", ReceiveRaidEventRewards);
            SetApi("vote/load", LoadVotes);
            SetApi("vote/vote", Vote);
        }

        /// <summary>The player's boss named by player_raid_id.</summary>
        JObject FindPlayerRaid(JObject request)
        {
            // Compares ids as strings and gives null when no boss matches. A request without
            // player_raid_id matches a boss that also has none.
            return PlayerData["raid_quests"].Children<JObject>().FirstOrDefault(r => r.Value<string>("player_raid_id") == request.Value<string>("player_raid_id"));
        }

        JObject FindMasterRow(string master, string field, string value)
        {
            return MasterRows(master).FirstOrDefault(r => r.Value<string>(field) == value);
        }

        static DateTime ReadEventTime(JObject row, string field)
        {
            var text = row.Value<string>(field);
            // A missing or empty time counts as DateTime.MaxValue, so such a boss never expires
            // and such an event or section never ends. A non-empty value must match TimeFormat
            // exactly, or ParseExact throws.
            return string.IsNullOrEmpty(text) ? DateTime.MaxValue : DateTime.ParseExact(text, TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Starts a battle with a boss: refused outright when the boss is unknown or the raid points
        /// fall short; answered Defeated or Expired when the boss is beyond fighting.
        /// </summary>
        JObject StartRaidBattle(JObject request)
        {
            var raid = FindPlayerRaid(request);
            if (raid == null)
            {
                return Refuse(CodeApiApplicationError, "no such raid boss");
            }
            var master = FindMasterRow("raid_quest", "raid_quest_id", raid.Value<string>("raid_quest_id"));
            // This test runs before the expiry test. A boss whose dealt damage has reached its max
            // HP (e.g. 1000 of 1000), or whose state is Win, answers Defeated even when its time
            // is up. Defeated and Expired are plain answers, not refusals, and change nothing.
            if (Long(raid, "dealt_damage") >= Long(master, "enemy_max_hp") || raid.Value<string>("state") == "Win")
            {
                return Answer(new JObject { ["state"] = "Defeated" });
            }
            // A finished_at equal to the current time already counts as expired.
            if (ReadEventTime(raid, "finished_at") <= DateTime.Now)
            {
                return Answer(new JObject { ["state"] = "Expired" });
            }
            // A boss whose master row has less_use_point "1" costs one point less, so use_point 3
            // spends 2. A missing use_point makes long.Parse throw.
            var usePoint = long.Parse(request.Value<string>("use_point"), CultureInfo.InvariantCulture) - (master.Value<string>("less_use_point") == "1" ? 1 : 0);
            // The points are checked before the dish is spent, so a refusal here spends nothing.
            if (Player.Value<long>("raid_point") < usePoint)
            {
                return Refuse(CodeApiApplicationError, "raid points short");
            }
            var mealItemId = request.Value<string>("meal_item_id");
            // The dish is optional. When one is named, one Dish of that id is spent, and the
            // battle is refused if Spend reports failure.
            if (mealItemId != null)
            {
                if (!Spend("Dish", long.Parse(mealItemId, CultureInfo.InvariantCulture), 1))
                {
                    return Refuse(CodeApiApplicationError, "no such dish held");
                }
            }
            // Raid points and state change only after every check has passed.
            Player["raid_point"] = Player.Value<long>("raid_point") - usePoint;
            raid["state"] = "Challenging";
            // The party's first squad fights the boss, at the hit points it has left.
            var squad = PartySquads(Long(request, "party_number")).Children<JObject>().FirstOrDefault() ?? new JObject { ["units"] = new JArray() };
            // The boss starts with the hit points it has left: max 1000 with 400 dealt starts at
            // 600.
            var boss = new JObject
            {
                ["enemy_id"] = Long(master, "boss_id"),
                ["name"] = master.Value<string>("boss_name"),
                ["unit_type"] = master.Value<string>("boss_unit_type"),
                ["hit_point"] = Long(master, "enemy_max_hp") - Long(raid, "dealt_damage"),
                ["max_hit_point"] = Long(master, "enemy_max_hp"),
                ["attack"] = Long(master, "boss_attack"),
                ["defense"] = Long(master, "boss_defense"),
                ["is_boss"] = true,
            };
            // _quest and _battle hold the running battle; EndRaidBattle clears both.
            _quest = new JObject { ["quest_type"] = "Raid", ["squads"] = new JArray(squad), ["battle_gold"] = 0 };
            _battle = new JObject { ["squad"] = squad, ["enemies"] = new JArray(boss), ["player_raid_id"] = raid.Value<string>("player_raid_id") };
            // The answer carries deep clones, so its squad and boss tokens are separate from the
            // ones kept in _quest and _battle.
            return WithPlayer(Answer(new JObject
            {
                ["state"] = "Started",
                ["squad"] = squad.DeepClone(),
                ["battle"] = new JObject { ["enemy_type"] = "BigBoss", ["enemies"] = new JArray(boss.DeepClone()) },
            }), new[] { "raid_quests", "items" });
        }

        /// <summary>
        /// Ends a raid battle. A boss whose damage reached its hit points is won: its rewards
        /// (master raid_reward) are handed out, the finder's reward only to its finder, and the
        /// raid event's scores count the defeat. Otherwise the boss waits for another battle.
        /// </summary>
        JObject EndRaidBattle(JObject request)
        {
            var raid = FindPlayerRaid(request);
            // Only a boss in Challenging can be ended, so a second end call after Win or Call is
            // refused.
            if (raid == null || raid.Value<string>("state") != "Challenging")
            {
                return Refuse(CodeApiApplicationError, "no raid battle in progress");
            }
            var master = FindMasterRow("raid_quest", "raid_quest_id", raid.Value<string>("raid_quest_id"));
            _quest = null;
            _battle = null;
            var rewards = new JArray();
            // The outcome is read from dealt_damage alone, which this method reads but never adds
            // to.
            if (Long(raid, "dealt_damage") < Long(master, "enemy_max_hp"))
            {
                raid["state"] = "Call";
            }
            else
            {
                raid["state"] = "Win";
                // Passing true counts the player who ended the battle as the last attacker, so
                // LastAttack rewards are given.
                rewards = GiveRaidRewards(raid, true);
                // Finds the score row of the boss's raid event. A boss with no raid_event_id
                // matches no row, so its defeat adds to no score.
                var scores = PlayerData["raid_events"].Children<JObject>().FirstOrDefault(e => e.Value<string>("raid_event_id") == raid.Value<string>("raid_event_id") && !string.IsNullOrEmpty(e.Value<string>("raid_event_id")));
                if (scores != null)
                {
                    // Each win adds one to both the private and the public score, stored back as
                    // strings.
                    scores["private_score"] = (Long(scores, "private_score") + 1).ToString(CultureInfo.InvariantCulture);
                    scores["public_score"] = (Long(scores, "public_score") + 1).ToString(CultureInfo.InvariantCulture);
                }
            }
            // item_receive_state is always Receiving here; rewards is empty when the boss
            // survived.
            return WithPlayer(Answer(new JObject
            {
                ["boss_name"] = master.Value<string>("boss_name"),
                ["player_name"] = Player.Value<string>("name"),
                ["item_receive_state"] = "Receiving",
                ["rewards"] = rewards,
            }), new[] { "raid_quests", "raid_events", "items" });
        }

        /// <summary>
        /// Hands out a won boss's rewards (master raid_reward): the finder's reward only to its
        /// finder, the last attack's only to the one who dealt it.
        /// </summary>
        JArray GiveRaidRewards(JObject raid, bool lastAttack)
        {
            var rewards = new JArray();
            // Gives every raid_reward row of the boss's raid_quest_id, except Find rows when the
            // player did not summon the boss (is_own not "1") and LastAttack rows when lastAttack
            // is false. Every other reward type is always given.
            foreach (var reward in MasterRows("raid_reward").Where(r => r.Value<string>("raid_quest_id") == raid.Value<string>("raid_quest_id")))
            {
                if ((reward.Value<string>("reward_type") == "Find" && raid.Value<string>("is_own") != "1") || (reward.Value<string>("reward_type") == "LastAttack" && !lastAttack))
                {
                    continue;
                }
                Give(reward.Value<string>("item_type"), Long(reward, "item_id"), Long(reward, "quantity"));
                rewards.Add(reward);
            }
            return rewards;
        }

        /// <summary>Summons the boss of a raid event for the event's open items; refused when the player holds too few.</summary>
        JObject OpenRaidEventQuest(JObject request)
        {
            var raidEvent = FindMasterRow("raid_event", "raid_event_id", request.Value<string>("raid_event_id"));
            if (raidEvent == null)
            {
                return Refuse(CodeApiApplicationError, "no such raid event");
            }
            var itemId = raidEvent.Value<string>("quest_open_item_id");
            var required = Long(raidEvent, "open_required_quantity");
            // The open items are spent before the boss's quest row is looked up. The item id comes
            // from the event's master row.
            if (!Spend("Gatherable", long.Parse(itemId, CultureInfo.InvariantCulture), required))
            {
                return Refuse(CodeApiApplicationError, "open items short");
            }
            var quest = FindMasterRow("raid_quest", "raid_quest_id", raidEvent.Value<string>("raid_quest_id"));
            var raids = PlayerData["raid_quests"];
            // The new boss gets the next id after the highest held: with 1, 2 and 5 held it gets
            // 6, and with none it gets 1. It starts in Call, with no damage, owned by the player,
            // and ends time_limit_minutes from now.
            raids.Add(new JObject
            {
                ["player_raid_id"] = (raids.Children<JObject>().Select(r => Long(r, "player_raid_id")).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture),
                ["raid_quest_id"] = quest.Value<string>("raid_quest_id"),
                ["state"] = "Call",
                ["dealt_damage"] = "0",
                ["finished_at"] = DateTime.Now.AddMinutes(Long(quest, "time_limit_minutes")).ToString(TimeFormat, CultureInfo.InvariantCulture),
                ["is_own"] = "1",
                ["raid_event_id"] = raidEvent.Value<string>("raid_event_id"),
            });
            return WithPlayer(Answer(new JObject()), new[] { "raid_quests", "items" });
        }

        /// <summary>
        /// Hands out the reward tiers asked for that the player has reached and not received yet:
        /// personal tiers by the player's score, public ones by everyone's once the player dealt the
        /// least damage asked for. Past the event's end nothing is handed out (Expired).
        /// </summary>
        JObject ReceiveRaidEventRewards(JObject request)
        {
            var raidEventId = request.Value<string>("raid_event_id");
            var raidEvent = FindMasterRow("raid_event", "raid_event_id", raidEventId);
            if (raidEvent == null)
            {
                return Refuse(CodeApiApplicationError, "no such raid event");
            }
            var items = new JArray();
            var state = "Receiving";
            var heldEvent = FindMasterRow("event", "event_id", raidEvent.Value<string>("event_id"));
            // Expired only when the event row exists and its end_at has passed. With no event row
            // or no end time, rewards stay receivable.
            if (heldEvent != null && ReadEventTime(heldEvent, "end_at") < DateTime.Now)
            {
                state = "Expired";
            }
            else
            {
                // A player with no score row for this event uses an empty object instead.
                var scores = PlayerData["raid_events"].Children<JObject>().FirstOrDefault(e => e.Value<string>("raid_event_id") == raidEventId) ?? new JObject();
                var received = PlayerData["raid_event_rewards"];
                // Tiers of these types are public. They go by public_score and also need the
                // player's total_damage to reach the event's minimal_damage.
                var publicTypes = new[] { "BATTLE_PUBLIC_REWARD", "BOSS_STAGE_REWARD", "PublicAreaReward", "PublicBossReward" };
                // event_reward_ids is separated by ';'. For example, "11;12;;13" asks for 11, 12
                // and 13, empty entries drop out, and a missing list asks for none.
                foreach (var id in (request.Value<string>("event_reward_ids") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var tier = FindMasterRow("raid_event_reward", "event_reward_id", id);
                    // Unknown ids, tiers of another event and tiers already received are skipped
                    // silently. An id repeated in one request is given at most once, because its
                    // receipt is recorded before the next entry is checked.
                    if (tier == null || tier.Value<string>("raid_event_id") != raidEventId || received.Any(r => r.Value<string>("event_reward_id") == id))
                    {
                        continue;
                    }
                    var isPublic = publicTypes.Contains(tier.Value<string>("reward_type"));
                    var score = Long(scores, isPublic ? "public_score" : "private_score");
                    // A tier needing required_score 5 is skipped at a score of 4. A public tier is
                    // also skipped, whatever its score, while total_damage is below
                    // minimal_damage.
                    if (score < Long(tier, "required_score") || (isPublic && Long(scores, "total_damage") < Long(raidEvent, "minimal_damage")))
                    {
                        continue;
                    }
                    // A tier's items are all reward rows with its reward_id. The answer lists each
                    // one with the values exactly as the master stores them.
                    foreach (var item in MasterRows("reward").Where(r => r.Value<string>("reward_id") == tier.Value<string>("reward_id")))
                    {
                        Give(item.Value<string>("item_type"), Long(item, "item_id"), Long(item, "quantity"));
                        items.Add(new JObject { ["item_type"] = item.Value<string>("item_type"), ["item_id"] = item.Value<string>("item_id"), ["quantity"] = item.Value<string>("quantity") });
                    }
                    // The tier is recorded as received even when no reward row matched it.
                    received.Add(new JObject { ["event_reward_id"] = id });
                }
            }
            // The raid_event_rewards and items sections come back in both states.
            return WithPlayer(Answer(new JObject { ["item_receive_state"] = state, ["reward_items"] = items }), new[] { "raid_event_rewards", "items" });
        }
    
        /// <summary>Everyone's votes for each content of a vote event: the others' (other_votes) and the player's.</summary>
        JObject LoadVotes(JObject request)
        {
            // Takes the ids of the requested event's sections; contents of other events drop out
            // below.
            var sections = MasterRows("vote_event_section")
                .Where(s => s.Value<string>("vote_event_id") == request.Value<string>("vote_event_id"))
                .Select(s => s.Value<string>("section_id"))
                .ToList();
            // A content's count is its master other_votes plus all of the player's vote rows for
            // it, highest first. For example, 120 plus the player's 3 and 2 ranks as 125.
            // OrderByDescending is stable, so ties keep master order.
            var ranking = MasterRows("vote_event_content")
                .Where(c => sections.Contains(c.Value<string>("section_id")))
                .Select(c => new JObject
                {
                    ["content_id"] = c.Value<string>("content_id"),
                    ["quantity"] = Long(c, "other_votes") + PlayerData["votes"].Children<JObject>()
                        .Where(v => v.Value<string>("content_id") == c.Value<string>("content_id"))
                        .Sum(v => Long(v, "quantity")),
                })
                .OrderByDescending(c => c.Value<long>("quantity"));
            return WithPlayer(Answer(new JObject { ["ranking"] = new JArray(ranking) }), new[] { "votes", "items" });
        }

        /// <summary>
        /// Spends the section's tickets on votes for one of its contents; refused when the section's
        /// voting has ended, the ticket or content is not the section's, or the tickets fall short.
        /// </summary>
        JObject Vote(JObject request)
        {
            var sectionId = request.Value<string>("section_id");
            var section = FindMasterRow("vote_event_section", "section_id", sectionId);
            // Refuses an unknown section or one whose end_at has passed; a section with an empty
            // end_at never ends.
            if (section == null || ReadEventTime(section, "end_at") < DateTime.Now)
            {
                return Refuse(CodeApiApplicationError, "voting has ended");
            }
            var content = FindMasterRow("vote_event_content", "content_id", request.Value<string>("content_id"));
            var ticketId = request.Value<string>("ticket_item_id");
            // quantity is parsed before the other checks, so a missing value makes long.Parse
            // throw instead of being refused. A value below 1 is refused next.
            var quantity = long.Parse(request.Value<string>("quantity"), CultureInfo.InvariantCulture);
            // The content must belong to this section, and the request must name exactly the
            // section's ticket_item_id.
            if (content == null || content.Value<string>("section_id") != sectionId || section.Value<string>("ticket_item_id") != ticketId || quantity < 1)
            {
                return Refuse(CodeApiApplicationError, "no such vote");
            }
            // Tickets are spent only after every check has passed.
            if (!Spend("Ticket", long.Parse(ticketId, CultureInfo.InvariantCulture), quantity))
            {
                return Refuse(CodeApiApplicationError, "tickets short");
            }
            // There is one vote row per section and content, and repeated votes add up: voting 3
            // then 2 leaves quantity 5.
            var voted = PlayerData["votes"].Children<JObject>().FirstOrDefault(v => v.Value<string>("section_id") == sectionId && v.Value<string>("content_id") == content.Value<string>("content_id"));
            if (voted == null)
            {
                voted = new JObject { ["section_id"] = sectionId, ["content_id"] = content.Value<string>("content_id"), ["quantity"] = "0" };
                PlayerData["votes"].Add(voted);
            }
            voted["quantity"] = (Long(voted, "quantity") + quantity).ToString(CultureInfo.InvariantCulture);
            return WithPlayer(Answer(new JObject()), new[] { "votes", "items" });
        }
    }
}
