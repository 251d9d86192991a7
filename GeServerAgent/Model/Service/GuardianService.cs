using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's guardians and the guardian master (guardian_id, name, rarity, attribute, hp,
    /// attack, defense, activity, max_plus_value, burst_medal_id, description). Player sections:
    /// guardians (player_guardian_id, guardian_id, plus_value, is_lock, created_at); the guardian a
    /// squad takes is player_guardian_id of sections squads and guest_squads. Each plus value adds a tenth of the base status.
    /// </summary>
    public partial class GuardianService
    {
        public static GuardianService Instance { get; } = new GuardianService();

        static PlayerDataService Player => PlayerDataService.Instance;

        public List<GuardianEntity> GetAllGuardians()
        {
            return Player.GetSection("guardians").Select(MakePlayerGuardian).Where(g => g != null).ToList();
        }

        public GuardianEntity GetGuardian(long playerGuardianId)
        {
            var row = Player.GetSection("guardians").FirstOrDefault(r => r.GetLong("player_guardian_id") == playerGuardianId);
            return row == null ? null : MakePlayerGuardian(row);
        }

        /// <summary>The master guardian of the player's guardian; 0 when the player has none of that id.</summary>
        public long GetGuarianId(long playerGuardianId)
        {
            return Player.GetSection("guardians").Where(r => r.GetLong("player_guardian_id") == playerGuardianId).Select(r => r.GetLong("guardian_id")).FirstOrDefault();
        }

        /// <summary>Every guardian of the master, as the picture book shows them.</summary>
        public List<GuardianEntity> GetGuardiansForPictureBook()
        {
            return MasterData.GetRows("guardian").Select(r => MakeGuestGuardianEntity(r.GetLong("guardian_id"))).ToList();
        }

        /// <summary>A guardian of the master at a plus value, not the player's own (its player id is the one given).</summary>
        public GuardianEntity MakeGuestGuardianEntity(long guardianId, long playerGuardianId = 0, int plusValue = 0)
        {
            var master = MasterData.GetRows("guardian").FirstOrDefault(r => r.GetLong("guardian_id") == guardianId);
            if (master == null)
            {
                return null;
            }
            var guardian = new GuardianEntity
            {
                GuardianId = guardianId,
                PlayerGuardianId = playerGuardianId,
                GuardianName = master.GetString("name"),
                Description = master.GetString("description"),
                IconResourceId = guardianId.ToString(),
                SpineResourceId = guardianId.ToString(),
                Rarity = master.GetEnum<Rarity>("rarity"),
                BattleAttribute = master.GetEnum<BattleAttribute>("attribute"),
                MaxPlusValue = master.GetInt("max_plus_value"),
                BurstMedal = MedalService.Instance.GetBurstMedal(master.GetLong("burst_medal_id"), 1),
            };
            SetPlusValue(guardian, plusValue);
            return guardian;
        }

        public GuardianEntity MakeEmptyGuardianEntity(long guardianId)
        {
            return MakeGuestGuardianEntity(guardianId);
        }

        /// <summary>Sets the plus value and the status it gives: the master's base, a tenth more for each plus.</summary>
        internal static void SetPlusValue(GuardianEntity guardian, int plusValue)
        {
            var master = MasterData.GetRows("guardian").First(r => r.GetLong("guardian_id") == guardian.GuardianId);
            guardian.PlusValue = plusValue;
            guardian.HitPoint = master.GetInt("hp") * (10 + plusValue) / 10;
            guardian.Attack = master.GetInt("attack") * (10 + plusValue) / 10;
            guardian.Defense = master.GetInt("defense") * (10 + plusValue) / 10;
            guardian.Activity = master.GetInt("activity") * (10 + plusValue) / 10;
        }

        GuardianEntity MakePlayerGuardian(DataRecord row)
        {
            var guardian = MakeGuestGuardianEntity(row.GetLong("guardian_id"), row.GetLong("player_guardian_id"), row.GetInt("plus_value"));
            if (guardian != null)
            {
                guardian.IsLock = row.GetBool("is_lock");
                guardian.CreatedAt = row.GetDate("created_at") ?? DateTime.MinValue;
            }
            return guardian;
        }

        /// <summary>Whether a squad of one of the player's parties takes the guardian.</summary>
        public bool IsOrganizedGardianInSquad(long playerGuardianId)
        {
            return Player.GetSection("squads").Any(r => r.GetLong("player_guardian_id") == playerGuardianId);
        }

        /// <summary>Whether one of the player's guest squads takes the guardian.</summary>
        public bool IsOrganizedGardianInGuestSquad(long playerGuardianId)
        {
            return Player.GetSection("guest_squads").Any(r => r.GetLong("player_guardian_id") == playerGuardianId);
        }

        /// <summary>Gives a squad of a party the guardian (none when null).</summary>
        public async Task SetGuardian(int partyNumber, int squadNumber, long? playerGuardianId)
        {
            await ApiClient.Post("guardian/set", new Dictionary<string, string>
            {
                ["party_number"] = partyNumber.ToString(),
                ["squad_number"] = squadNumber.ToString(),
                ["player_guardian_id"] = playerGuardianId?.ToString() ?? string.Empty,
            });
        }

        /// <summary>Enhances the guardian with the material guardians (used up); returns the guardian after.</summary>
        public async Task<IEnhanceableEntity> EnhanceGuardian(long playerGuardianId, List<long> materialPlayerGuardianIds)
        {
            await ApiClient.Post("guardian/enhance", new Dictionary<string, string>
            {
                ["player_guardian_id"] = playerGuardianId.ToString(),
                ["material_ids"] = string.Join(";", materialPlayerGuardianIds),
            });
            return GetGuardian(playerGuardianId);
        }
    }
}
