using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service.ApiTask.Party;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The squads the player lends to other players as guests (player data "guest_squads", the
    /// fields of SquadParameter without a party), and the one shown on the player's profile
    /// (guest_squad_number of the player data "profile").
    /// </summary>
    public partial class GuestSquadService
    {
        public static GuestSquadService Instance { get; } = new GuestSquadService();

        /// <summary>The guest squads in squad order, each a new copy.</summary>
        public List<SquadEntity> GetGuestSquads()
        {
            return PlayerDataService.Instance.GetSection("guest_squads")
                .Select(r => SquadParameter.ToSquad(r, true))
                .OrderBy(s => s.SquadNumber)
                .ToList();
        }

        /// <summary>The guest squad of that number; null when there is none.</summary>
        public SquadEntity GetGuestSquad(int squadNumber)
        {
            return GetGuestSquads().FirstOrDefault(s => s.SquadNumber == squadNumber);
        }

        /// <summary>The number part of a guest squad's heading, as "部隊{n}".</summary>
        public string GetSquadNumberText(int squadNumber)
        {
            return $"部隊{squadNumber}";
        }

        /// <summary>The squad id of the guest squad the player's profile shows; 0 when none is chosen.</summary>
        public long GetSelectedGuestSquadId()
        {
            var number = PlayerDataService.Instance.GetSection("profile").Select(r => r.GetInt("guest_squad_number")).FirstOrDefault();
            return GetGuestSquad(number)?.PlayerSquadId ?? 0;
        }

        /// <summary>
        /// A copy of a guest squad filled with the player's best units by the attribute, one of
        /// each unit. Nothing is saved.
        /// </summary>
        public SquadEntity AutoOrganizeWithoutSave(SquadEntity squad, OrganizationAttributeType attribute, OrganizationOptionStatusType option)
        {
            var organized = squad.DeepClone();
            PartyService.Fill(organized, PartyService.ChooseUnits(new HashSet<long>(), new HashSet<long>(), attribute));
            return organized;
        }

        /// <summary>Fills each of the guest squads with the player's best units and saves them.</summary>
        public async Task AutoOrganize(List<SquadEntity> squads, OrganizationAttributeType attribute, OrganizationOptionStatusType option)
        {
            await SaveGuestSquads(squads.Select(s => AutoOrganizeWithoutSave(s, attribute, option)).ToList());
        }

        public async Task SaveGuestSquad(SquadEntity squad)
        {
            await SaveGuestSquads(new List<SquadEntity> { squad });
        }

        /// <summary>Saves guest squads ("guest_squad/save").</summary>
        public async Task SaveGuestSquads(List<SquadEntity> squads)
        {
            await ApiClient.Post("guest_squad/save", new Dictionary<string, string>
            {
                ["squads"] = SquadParameter.ToJson(squads),
            });
        }

        /// <summary>Sets or, with null, takes away a guest squad's guardian ("guest_squad/save_guardian").</summary>
        public async Task SaveSquadGuardian(int squadNumber, long? playerGuardianId)
        {
            await ApiClient.Post("guest_squad/save_guardian", new Dictionary<string, string>
            {
                ["squad_number"] = squadNumber.ToString(CultureInfo.InvariantCulture),
                ["player_guardian_id"] = playerGuardianId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            });
        }

        /// <summary>Empties guest squads ("guest_squad/breakup").</summary>
        public async Task BreakupSquads(List<int> squadNumbers)
        {
            await ApiClient.Post("guest_squad/breakup", new Dictionary<string, string>
            {
                ["squad_numbers"] = string.Join(";", squadNumbers),
            });
        }
    }
}
