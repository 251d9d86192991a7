using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.Party;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's parties, each of squads numbered from 1, and the support units of each party.
    ///
    /// Player data: "parties" (party_number, name), "squads" (SquadParameter's fields) and
    /// "support_units" (party_number, player_unit_id, in slot order). Masters: "squad"
    /// (squad_number, required_level) and "support_unit_capacity" (capacity,
    /// required_temple_level); the player's temple level is the core field temple_level.
    /// </summary>
    public partial class PartyService
    {
        public static PartyService Instance { get; } = new PartyService();

        IReadOnlyList<DataRecord> _heldRecords;
        DataRecord _heldCore;
        List<SquadEntity> _heldSquads = new List<SquadEntity>();

        /// <summary>The party the party and quest screens show.</summary>
        public int ActivePartyNumber { get; set; } = 1;

        public bool Initialized { get; private set; }

        /// <summary>Makes the player's first party the active one.</summary>
        public void Initialize()
        {
            ActivePartyNumber = GetPartyRecords().Select(r => r.GetInt("party_number")).DefaultIfEmpty(1).Min();
            Initialized = true;
        }

        public PartyEntity GetParty()
        {
            return GetParty(ActivePartyNumber);
        }

        /// <summary>The party of that number; null when the player has none.</summary>
        public PartyEntity GetParty(int partyNumber)
        {
            var record = GetPartyRecords().FirstOrDefault(r => r.GetInt("party_number") == partyNumber);
            return record == null ? null : new PartyEntity { PartyNumber = partyNumber, Name = record.GetString("name") };
        }

        public int GetMaxPartyNumber()
        {
            return GetPartyRecords().Select(r => r.GetInt("party_number")).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The squads of a party in squad order. With clone the squads are copies the caller may
        /// change freely; without, they are the squads held until the server sends new ones.
        /// </summary>
        public List<SquadEntity> GetSquads(int partyNumber, bool clone = false)
        {
            var squads = GetHeldSquads().Where(s => s.PartyNumber == partyNumber);
            return (clone ? squads.Select(s => s.DeepClone()) : squads).ToList();
        }

        /// <summary>The squads of every party.</summary>
        public List<SquadEntity> GetAllSquads()
        {
            return GetHeldSquads().ToList();
        }

        public IEnumerable<SquadEntity> GetAllSquadValues()
        {
            return GetHeldSquads();
        }

        /// <summary>The name of a squad of the active party, or of a guest squad.</summary>
        public string GetSquadName(int squadNumber, bool isGuest)
        {
            var squad = isGuest
                ? GuestSquadService.Instance.GetGuestSquad(squadNumber)
                : GetSquads(ActivePartyNumber).FirstOrDefault(s => s.SquadNumber == squadNumber);
            return squad?.GetName();
        }

        /// <summary>The units a squad's leader can be chosen from: its members in slot order.</summary>
        public List<UnitEntity> GetSquadMemberUnits(SquadEntity squad)
        {
            return squad.GetAllUnits();
        }

        /// <summary>The support units of a party in slot order.</summary>
        public List<UnitEntity> GetSupportUnits(int partyNumber)
        {
            return PlayerDataService.Instance.GetSection("support_units")
                .Where(r => r.GetInt("party_number") == partyNumber)
                .Select(r => SquadEntity.UnitLookup?.Invoke(r.GetLong("player_unit_id")))
                .Where(unit => unit != null)
                .ToList();
        }

        /// <summary>The player units that support any party.</summary>
        public List<long> GetAllSupportMemberIds()
        {
            return PlayerDataService.Instance.GetSection("support_units").Select(r => r.GetLong("player_unit_id")).Distinct().ToList();
        }

        /// <summary>How many support units a party may have at the player's temple level.</summary>
        public int GetSupportUnitCapacity()
        {
            var templeLevel = GetTempleLevel();
            return MasterData.GetRows("support_unit_capacity")
                .Where(r => r.GetInt("required_temple_level") <= templeLevel)
                .Select(r => r.GetInt("capacity"))
                .DefaultIfEmpty(0)
                .Max();
        }

        /// <summary>The temple level at which a party may have that many support units; 0 when no level gives it.</summary>
        public int GetRequiredTempleLevelForSupportUnitCapacity(int capacity)
        {
            var row = MasterData.GetRows("support_unit_capacity").FirstOrDefault(r => r.GetInt("capacity") == capacity);
            return row?.GetInt("required_temple_level") ?? 0;
        }

        /// <summary>Whether the next support slot opens at the very next temple level.</summary>
        public bool IsUnlockableSupportUnitCapacity()
        {
            var required = GetRequiredTempleLevelForSupportUnitCapacity(GetSupportUnitCapacity() + 1);
            return required > 0 && required == GetTempleLevel() + 1;
        }

        /// <summary>The highest total power of a party, all its squads counted.</summary>
        public int GetMaxTotalPowerInAllSquads()
        {
            return GetMaxTotalPowerInSpecifiedSquads(int.MaxValue);
        }

        /// <summary>The highest total power of a party, counting only its first squads.</summary>
        public int GetMaxTotalPowerInSpecifiedSquads(int squadCount)
        {
            return GetHeldSquads()
                .GroupBy(s => s.PartyNumber)
                .Select(party => party.OrderBy(s => s.SquadNumber).Take(squadCount).Sum(s => s.GetTotalPower()))
                .DefaultIfEmpty(0)
                .Max();
        }

        /// <summary>
        /// Swaps the units of two slots, in one squad or between two, on copies of the squads, and
        /// returns the copies changed. A squad whose leader left it is led by its first unit. The
        /// result is empty when the swap would leave the first squad of the first party empty.
        /// </summary>
        public List<SquadEntity> ExchangeSquadViewUnits(SquadEntity sourceSquad, int sourceSlotNumber, SquadEntity dropToSquad, int dropToSlotNumber)
        {
            var source = sourceSquad.DeepClone();
            var dropTo = dropToSquad.Key == sourceSquad.Key ? source : dropToSquad.DeepClone();
            long? sourceId;
            long? dropToId;
            source.SquadPlayerUnitIds.TryGetValue(sourceSlotNumber, out sourceId);
            dropTo.SquadPlayerUnitIds.TryGetValue(dropToSlotNumber, out dropToId);
            source.SquadPlayerUnitIds[sourceSlotNumber] = dropToId;
            dropTo.SquadPlayerUnitIds[dropToSlotNumber] = sourceId;

            var squads = source == dropTo ? new List<SquadEntity> { source } : new List<SquadEntity> { source, dropTo };
            foreach (var squad in squads)
            {
                FixLeader(squad);
                if (!squad.IsGuestSquad && squad.PartyNumber == 1 && squad.SquadNumber == 1 && !squad.LeaderPlayerUnitId.HasValue)
                {
                    return new List<SquadEntity>();
                }
            }
            return squads;
        }

        /// <summary>
        /// Fills one squad of the map with the player's best units by the attribute, leaving
        /// out units of the party's other squads and its support units, one of each unit at most.
        /// Nothing is saved.
        /// </summary>
        public void AutoOrganizeSquad(Dictionary<string, SquadEntity> squads, string squadKey, OrganizationAttributeType attribute)
        {
            var squad = squads[squadKey];
            var others = squads.Values.Where(s => s.Key != squadKey && s.PartyNumber == squad.PartyNumber).SelectMany(s => s.GetAllUnits()).ToList();
            var supportIds = PlayerDataService.Instance.GetSection("support_units")
                .Where(r => r.GetInt("party_number") == squad.PartyNumber)
                .Select(r => r.GetLong("player_unit_id"));
            var takenIds = new HashSet<long>(others.Select(u => u.PlayerUnitId.Value).Concat(supportIds));
            var takenUnits = new HashSet<long>(others.Select(u => u.UnitId.Value));

            Fill(squad, ChooseUnits(takenIds, takenUnits, attribute));
        }

        /// <summary>Saves the squads of a party ("party/save_squads").</summary>
        public async Task SaveSquads(int partyNumber, Dictionary<string, SquadEntity> squads)
        {
            await ApiClient.Post("party/save_squads", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(CultureInfo.InvariantCulture),
                ["squads"] = SquadParameter.ToJson(squads.Values),
            });
        }

        /// <summary>
        /// Has the server fill every squad of a party with the player's units: the first squad
        /// by the first attribute, the others by the second ("party/auto_organize").
        /// </summary>
        public async Task AutoOrganize(int partyNumber, OrganizationAttributeType first, OrganizationAttributeType others, OrganizationConditionType condition)
        {
            await ApiClient.Post("party/auto_organize", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(CultureInfo.InvariantCulture),
                ["first_attribute"] = first.ToString(),
                ["other_attribute"] = others.ToString(),
                ["condition"] = condition.ToString(),
            });
        }

        /// <summary>Has the server fill a party's support slots with units of no squad ("party/auto_support").</summary>
        public async Task AutoSupportTeam(int partyNumber, OrganizationAttributeType attribute = OrganizationAttributeType.Speed)
        {
            await ApiClient.Post("party/auto_support", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(CultureInfo.InvariantCulture),
                ["attribute"] = attribute.ToString(),
            });
        }

        /// <summary>Empties squads of the active party; the first squad of the first party keeps its leader ("party/breakup").</summary>
        public async Task BreakupSquads(List<int> squadNumbers)
        {
            await ApiClient.Post("party/breakup", new Dictionary<string, string>
            {
                ["party_number"] = ActivePartyNumber.ToString(CultureInfo.InvariantCulture),
                ["squad_numbers"] = string.Join(";", squadNumbers),
            });
        }

        /// <summary>Renames a party ("party/change_name"); whether the server took the name.</summary>
        public async Task<bool> ChangePartyName(int partyNumber, string name)
        {
            var data = await ApiClient.Post("party/change_name", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(CultureInfo.InvariantCulture),
                ["name"] = name,
            });
            return data.Value<bool>("changed");
        }

        /// <summary>Copies the squads and support units of a party onto other parties ("party/copy").</summary>
        public async Task CopyParties(int sourcePartyNumber, List<int> destinationPartyNumbers)
        {
            await ApiClient.Post("party/copy", new Dictionary<string, string>
            {
                ["party_number"] = sourcePartyNumber.ToString(CultureInfo.InvariantCulture),
                ["destination_party_numbers"] = string.Join(";", destinationPartyNumbers),
            });
        }

        IReadOnlyList<DataRecord> GetPartyRecords()
        {
            return PlayerDataService.Instance.GetSection("parties");
        }

        static int GetTempleLevel()
        {
            return PlayerDataService.Instance.Core.GetInt("temple_level");
        }

        /// <summary>The squads built from the player's data, built again when the server sent new data.</summary>
        List<SquadEntity> GetHeldSquads()
        {
            var records = PlayerDataService.Instance.GetSection("squads");
            var core = PlayerDataService.Instance.Core;
            if (records != _heldRecords || core != _heldCore)
            {
                var requiredLevels = MasterData.GetRows("squad").ToDictionary(r => r.GetInt("squad_number"), r => r.GetInt("required_level"));
                _heldSquads = records
                    .Select(r => SquadParameter.ToSquad(r, false))
                    .OrderBy(s => s.PartyNumber).ThenBy(s => s.SquadNumber)
                    .ToList();
                foreach (var squad in _heldSquads)
                {
                    int requiredLevel;
                    squad.RequiredLevel = requiredLevels.TryGetValue(squad.SquadNumber, out requiredLevel) ? requiredLevel : 0;
                    squad.PlayerLevel = core.GetInt("level");
                }
                _heldRecords = records;
                _heldCore = core;
            }
            return _heldSquads;
        }

        /// <summary>The player's best units by the attribute, one of each unit, leaving out the player units and units taken.</summary>
        internal static List<UnitEntity> ChooseUnits(HashSet<long> takenPlayerUnitIds, HashSet<long> takenUnitIds, OrganizationAttributeType attribute)
        {
            return PlayerDataService.Instance.GetSection("units")
                .Select(r => SquadEntity.UnitLookup?.Invoke(r.GetLong("player_unit_id")))
                .Where(unit => unit != null && !takenPlayerUnitIds.Contains(unit.PlayerUnitId.Value) && !takenUnitIds.Contains(unit.UnitId.Value))
                .OrderByDescending(unit => Score(unit, attribute))
                .GroupBy(unit => unit.UnitId.Value)
                .Select(group => group.First())
                .Take(SquadParameter.SlotCount)
                .ToList();
        }

        /// <summary>Puts the units into the squad's slots in order; the first leads.</summary>
        internal static void Fill(SquadEntity squad, List<UnitEntity> units)
        {
            for (var slot = 1; slot <= SquadParameter.SlotCount; slot++)
            {
                squad.SquadPlayerUnitIds[slot] = slot <= units.Count ? units[slot - 1].PlayerUnitId.Value : (long?)null;
            }
            squad.LeaderPlayerUnitId = units.Count > 0 ? units[0].PlayerUnitId.Value : (long?)null;
        }

        /// <summary>A squad whose leader is no longer in it is led by its first unit, or by none when empty.</summary>
        internal static void FixLeader(SquadEntity squad)
        {
            if (squad.LeaderPlayerUnitId.HasValue && squad.SquadPlayerUnitIds.Values.Contains(squad.LeaderPlayerUnitId))
            {
                return;
            }
            squad.LeaderPlayerUnitId = squad.SquadPlayerUnitIds.OrderBy(kv => kv.Key).Select(kv => kv.Value).FirstOrDefault(id => id.HasValue);
        }

        /// <summary>How good a unit is for the attribute the player chose to organize by.</summary>
        internal static int Score(UnitEntity unit, OrganizationAttributeType attribute)
        {
            switch (attribute)
            {
                case OrganizationAttributeType.Speed:
                    return unit.Activity;
                default:
                    return unit.TotalPower();
            }
        }
    }
}
