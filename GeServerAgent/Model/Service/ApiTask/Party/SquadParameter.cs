using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service.ApiTask.Party
{
    /// <summary>
    /// Squads as the party requests send them and the player's data holds them: a record of
    /// party_number, squad_number, player_squad_id, name, leader_player_unit_id,
    /// player_guardian_id, battle_formation_id and player_unit_ids (the player unit of each slot
    /// in slot order, ";" between slots, an empty slot left empty).
    /// </summary>
    public static class SquadParameter
    {
        /// <summary>Slots of a squad.</summary>
        public const int SlotCount = 6;

        /// <summary>The squads as the JSON text of the "squads" parameter.</summary>
        public static string ToJson(IEnumerable<SquadEntity> squads)
        {
            var list = new JArray();
            foreach (var squad in squads)
            {
                list.Add(new JObject
                {
                    ["party_number"] = squad.PartyNumber,
                    ["squad_number"] = squad.SquadNumber,
                    ["leader_player_unit_id"] = squad.LeaderPlayerUnitId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                    ["player_guardian_id"] = squad.PlayerGuardianId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                    ["battle_formation_id"] = squad.BattleFormationId,
                    ["player_unit_ids"] = JoinSlots(squad.SquadPlayerUnitIds),
                });
            }
            return list.ToString(Formatting.None);
        }

        /// <summary>A squad from its record; the slots the record leaves out are empty.</summary>
        public static SquadEntity ToSquad(DataRecord record, bool isGuestSquad)
        {
            var squad = new SquadEntity
            {
                PlayerSquadId = record.Has("player_squad_id") ? record.GetLong("player_squad_id") : (long?)null,
                PartyNumber = record.GetInt("party_number"),
                SquadNumber = record.GetInt("squad_number"),
                IsGuestSquad = isGuestSquad,
                Name = record.GetString("name"),
                LeaderPlayerUnitId = record.Has("leader_player_unit_id") ? record.GetLong("leader_player_unit_id") : (long?)null,
                PlayerGuardianId = record.Has("player_guardian_id") ? record.GetLong("player_guardian_id") : (long?)null,
                BattleFormationId = record.GetLong("battle_formation_id"),
            };
            var slots = (record.GetString("player_unit_ids") ?? string.Empty).Split(';');
            for (var slot = 1; slot <= SlotCount; slot++)
            {
                var text = slot <= slots.Length ? slots[slot - 1] : string.Empty;
                squad.SquadPlayerUnitIds[slot] = text.Length > 0 ? long.Parse(text, CultureInfo.InvariantCulture) : (long?)null;
            }
            return squad;
        }

        static string JoinSlots(Dictionary<int, long?> slots)
        {
            return string.Join(";", Enumerable.Range(1, SlotCount).Select(slot =>
            {
                long? id;
                return slots.TryGetValue(slot, out id) && id.HasValue ? id.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            }));
        }
    }
}
